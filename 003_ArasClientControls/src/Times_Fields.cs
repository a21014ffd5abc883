/*
 * Five int-backed units, DAY=0 through YEAR=4, which is the type ITaskComIncoming.GetDelta
 * returns.
 */
namespace Aras.Client.Controls
{
    public enum Times_Fields: int
    {
        DAY, WEEK, MONTH, QUARTER,YEAR
    }
}

/*
 * A table that lists, adds and clears IComparableRow rows.
 */
namespace Aras.Client.Controls
{
	internal interface IComparableTable
	{
		IComparableRow[] GetRowsArray();
		void AddRow(IComparableRow row);
		void Clear();
	}
}

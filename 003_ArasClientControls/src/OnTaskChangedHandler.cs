/*
 * Public callback that takes a Task, while the COM-side OnTaskChanged event passes
 * ITaskComIncoming.
 */
namespace Aras.Client.Controls
{
    public delegate void OnTaskChangedHandler(Task t);
}

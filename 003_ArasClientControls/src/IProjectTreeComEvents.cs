using System.Runtime.InteropServices;

namespace Aras.Client.Controls
{
    /// <summary>
    /// Defines events of the ProjectTree. 
    /// </summary>
    [ComVisible(true)]
    [GuidAttribute("1D7853A5-769E-4a80-B2F6-1C81CE7ECB35")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IProjectTreeComEvents
    {
        /// <summary>
        /// Fires when ProjectTree object is ready to use as a parent.
        /// </summary>
        [DispId(1610743808)]
        void OnStart();

        /// <summary>
        /// Fires when task is changed
        /// </summary>
        /// <param name="t">a task interface</param>
        [DispId(1610743809)]
        void OnTaskChanged(ITaskComIncoming t);

        /// <summary>
        /// Fires on grid cell click.
        /// </summary>
        /// <param name="rowID">row ID</param>
        /// <param name="column">column index</param>
        [DispId(1610743810)]
        void GridClick(string rowID, int column);
        /// <summary>
        /// DispIds run in sequence from the first event. A late-bound host dispatches events by
        /// these numbers, so renumbering or reordering them breaks existing handlers. The returned
        /// object goes back to the control.
        /// </summary>
        [DispId(1610743811)]
        object GridEditCell(int type, string rowID, int column);
        /// <summary>
        /// Fires when an item in a grid context menu is chosen. It receives the item and the row
        /// and column where the menu was opened.
        /// </summary>
        [DispId(1610743812)]
        void GridMenuClick(string menuItem, string menuRowID, int menuColumnPosition);
        /// <summary>
        /// Fires before a grid context menu is shown, with the position passed in p.
        /// </summary>
        [DispId(1610743813)]
        bool GridMenuInit(string menuRowID, int menuColumnPosition,IPointWrapperComIncoming p);
    }
}

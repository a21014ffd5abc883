using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Aras.Client.Controls
{
  /// <summary>
  /// Contains the data that you pass as an argument to the PerformDragDrop Method. This class cannot be inherited.
  /// </summary>
  [ComVisible(true)]
  [Guid("343F52B3-0715-4f36-B2D0-E72FC7F34372")]
  [ClassInterface(ClassInterfaceType.None)]
  public class DataObjectWrapper : DataObject, IDataObjectWrapperComIncoming
  {
    #region Private Fields
    private StructureContainer structureContainer;
    private Point screenPoint;
    /// <summary>
    /// Point.Empty marks "not yet converted"; the screen point is mapped to client coordinates
    /// once, on first access.
    /// </summary>
    private Point clientPoint = Point.Empty;
    #endregion

    #region Constructors
    /// <summary>
    /// Constructor for DataObject.
    /// </summary>
    /// <param name="drgevent">DragEventArgs object inherited from StructureContainer.</param>
    public DataObjectWrapper(DragEventArgs drgevent)
      : base(drgevent.Data)
    {
    }
    /// <summary>
    /// Constructor for DataObject.
    /// </summary>
    /// <param name="drgevent">DragEventArgs object inherited from StructureContainer.</param>
    /// <param name="structureContainer">Structure Container object.</param>
    public DataObjectWrapper(DragEventArgs drgevent, StructureContainer structureContainer)
      : base(drgevent.Data)
    {
      // Only this constructor sets structureContainer and screenPoint; NodeId needs both.
      this.structureContainer = structureContainer;
      screenPoint = new Point(drgevent.X, drgevent.Y);
    }
    #endregion
    #region Public Fields
    /// <summary>
    /// ID of the dragging node
    /// </summary>
    public string NodeId
    {
      get
      {
        if (clientPoint.IsEmpty)
        {
          clientPoint = structureContainer.PointToClient(screenPoint);
        }

        // Subtracting AutoScrollPosition, which is zero or negative, turns the client point into
        // content coordinates so the node found is correct when the view is scrolled.
        StructureItem item = structureContainer.GetNodeAt(new Point(clientPoint.X - structureContainer.structure.AutoScrollPosition.X,
          clientPoint.Y - structureContainer.structure.AutoScrollPosition.Y));

        return item == null ? null : item.GetId();
      }
    }
    #endregion
  }
}

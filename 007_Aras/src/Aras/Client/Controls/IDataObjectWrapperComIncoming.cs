using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Aras.Client.Controls
{
	/// <summary>
	/// COM-incoming interface for DataObject.
	/// </summary>
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("87CB1D45-867D-4fc5-A28C-01F6EFC350CC")]
	public interface IDataObjectWrapperComIncoming
	{
		/// <summary>
		/// ID of the dragging node
		/// </summary>
		string NodeId
		{ 
			// Exposed to COM clients through the dual interface; the GUID must stay fixed for
			// existing callers.
			get;
		}

	}
}

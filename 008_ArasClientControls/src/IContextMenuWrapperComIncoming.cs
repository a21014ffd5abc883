/*
 * Repeats the members of IContextMenuBaseWrapperComIncoming, redeclared rather than inherited, and
 * adds Show.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Aras.Client.Controls
{
	[ComVisible(true)]
	[Guid("3519B20C-C9D7-478f-B709-FB031156F74A"),
	InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IContextMenuWrapperComIncoming
	{
		ToolStripMenuItemWrapper Add(string cmdId, string label, [Optional] object image, [Optional] object isEnabled, [Optional] object isChecked);
		ToolStripMenuItemWrapper AddSeparator();

		void RemoveAll();
		
		int GetItemCount();

		ToolStripMenuItemWrapper GetItemById(string key);
		
		/// <summary>
		/// x and y are optional object arguments, so a caller may pass either, both or neither.
		/// </summary>
		void Show([Optional] object x, [Optional] object y);
	}
}

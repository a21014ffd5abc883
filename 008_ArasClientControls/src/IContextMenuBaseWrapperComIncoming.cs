/*
 * Menu-building members for COM clients: Add takes a command id and label with optional image,
 * enabled and checked values, and each item comes back as ToolStripMenuItemWrapper, which can also
 * be found by key.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Aras.Client.Controls
{
	[ComVisible(true)]
	[Guid("8CC46EF5-E036-4a77-9CDF-343B9B37FD21"),
	InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IContextMenuBaseWrapperComIncoming
	{
		ToolStripMenuItemWrapper Add(string cmdId, string label, [Optional] object image, [Optional] object isEnabled, [Optional] object isChecked);
		ToolStripMenuItemWrapper AddSeparator();

		void RemoveAll();

		int GetItemCount();

		ToolStripMenuItemWrapper GetItemById(string key);
	}
}

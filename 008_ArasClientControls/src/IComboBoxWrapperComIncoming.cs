/*
 * Lets COM clients read or set a combo box's selected index, read the selected item as a string,
 * and call RemoveAll.
 */
using System;

using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Aras.Client.Controls
{
	[ComVisible(true)]
	[Guid("53BD815C-EC58-4a26-B37D-B0D736D09181"),
	InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IComboBoxWrapperComIncoming
	{
		int SelectedIndex { get; set; }
		string GetSelectedItem();
		void RemoveAll();
	}
}

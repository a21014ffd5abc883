/*
 * Exposes a key event to COM callers; the key code, Shift and Control are each available both as a
 * property and as a method.
 */
using System;

using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Aras.Client.Controls
{
	[ComVisible(true)]
	[Guid("F8B03CAA-B9AF-405d-8AC6-B7F8D6755FFF"),
	InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IKeyEventArgsWrapperComIncoming
	{
		int keyCode { get; }
		bool Control { get; }
		bool Shift { get; }
		int getKeyCode();
		bool isShiftDown();
		bool isControlDown();
	}
}

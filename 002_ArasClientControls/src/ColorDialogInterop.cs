/*
 * Declares the IDispatch interface COM clients bind to for GetColor, and the Win32 imports the
 * color dialog uses. The imports cover finding dialog items, reparenting windows, reading screen
 * rectangles and sampling a pixel through a device context.
 */
using System;
using System.Runtime.InteropServices;

namespace Aras.Client.Controls
{
    [ComVisible(true),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
    Guid("F0EEE48F-33AA-426b-ACF5-FC7ED23D8273")]
    public interface IColorDialogComIncoming
    {
        /// <summary>
        /// A late-bound caller may omit useCustomCombo; the implementation then treats it as false.
        /// </summary>
        string GetColor(string color, [Optional] object useCustomCombo);
    }

    #region p/invoke
	internal static class NativeMethods
	{
		internal const int WM_KEYDOWN = 0x0100;
		internal const int WM_SYSKEYDOWN = 0x0104;

		[DllImport("User32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		internal static extern IntPtr GetDlgItem(IntPtr hWndDlg, short Id);

		[DllImport("User32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		internal static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int ReleaseDC(IntPtr hWnd, IntPtr hdc);

		[DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		internal static extern int GetWindowRect(IntPtr hWnd, ref RECT rc);

		[DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		internal static extern int GetClientRect(IntPtr hWnd, ref RECT rc);

		[DllImport("gdi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		internal static extern int GetPixel(IntPtr hdc, int x, int y);
	}

    /// <summary>
    /// The field order matches the Win32 RECT layout, which the marshaler relies on for the ref
    /// parameters.
    /// </summary>
    internal struct RECT
	{
		public int left;
		public int top;
		public int right;
		public int bottom;
	}

    internal static class WindowMessage
	{
		public const ushort WM_INITDIALOG = 0x0110;
		public const ushort WM_KEYFIRST = 0x0100;
		public const ushort WM_KEYLAST = 0x0108;
		public const ushort WM_MOUSEFIRST = 0x0200;
		public const ushort WM_MOUSELAST = 0x020A;
		public const ushort WM_SETCURSOR = 0x0020;
		public const ushort WM_CTLCOLORMSGBOX = 0x0132;
		public const ushort WM_CTLCOLORSTATIC = 0x0138;
	}
	#endregion
}

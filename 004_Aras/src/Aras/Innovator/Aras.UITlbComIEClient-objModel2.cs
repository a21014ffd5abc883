/*
 * Declares the COM-visible dispatch interfaces that script can call. IIEClientComIncoming lets a
 * caller set the sync mode and the build version and then call Start. Start hands back
 * IInnovatorMainWindowComIncoming, which can close the browser window, set its size and position,
 * and switch its bars on or off.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace Aras.Innovator
{
	internal delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

	#region Instrumenting incoming interfaces
	
    [GuidAttribute("13FF3999-0199-4739-AD83-B162B8950459"),
	InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch),
	ComVisible(true)]
	public interface IIEClientComIncoming
	{
		/// <summary>
		/// IEClient implements this by starting with the URL of the page that hosts it, and returns
		/// the window wrapper it builds.
		/// </summary>
		IInnovatorMainWindowComIncoming Start();

        SyncMode5 RequiredSyncMode5 { get; set; }
        string CustomBuildVersion { get; set; }
	}

    [Guid("21E4C79D-F8FF-4edf-903A-1E8CD8673808"),
	InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
    ComVisible(true)]
    public interface IInnovatorMainWindowComIncoming
    {
        void Close();

        int Height
        {
            get;
            set;
        }
        int Left
        {
            get;
            set;
        }
        bool MenuBar
        {
            get;
            set;
        }
        bool NewProcessWasSpawn
        {
            get;
        }
        bool StatusBar
        {
            get;
            set;
        }
        bool ToolBar
        {
            get;
            set;
        }
        int Top
        {
            get;
            set;
        }
        int Width
        {
            get;
            set;
        }
    }
	#endregion
}

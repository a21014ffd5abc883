using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SHDocVW;
using MSHTML;

namespace Aras.Innovator
{
	/// <summary>Scripted class</summary>
	[Guid("BE1AD3EA-924F-4ae1-A6E2-1DE4C90B193C")]
	[ComVisible(true)]
	[SuppressMessage("Microsoft.Interoperability", "CA1409:ComVisibleTypesShouldBeCreatable")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComDefaultInterface(typeof(IInnovatorMainWindowComIncoming))]
	[SuppressMessage("Microsoft.Interoperability", "CA1405:ComVisibleTypeBaseTypesShouldBeComVisible")]
	public class InnovatorMainWindow: InnovatorWindow, IInnovatorMainWindowComIncoming
	{
		/// <summary>
		/// When a new process was spawned, events are not hooked here; with false, the base sink is
		/// attached at once.
		/// </summary>
		internal InnovatorMainWindow(IWebBrowser2 nativeInternetExplorer, bool newProcessWasSpawn)
			:base(nativeInternetExplorer)
		{
			if (!newProcessWasSpawn)
			{
				// Calls the base version so the plain event sink is used even if a subclass
				// overrides StartListeningIEEvents.
				base.StartListeningIEEvents();
			}
			this.newProcessWasSpawn = newProcessWasSpawn;
		}

		bool newProcessWasSpawn;

		#region IInnovatorMainWindowForScript Members
		/// <summary>Close window</summary>
		public void Close()
		{
			pIWebBrowser2.Quit();
		}

		/// <summary>Gets or sets the height of the proprietary Web browser</summary>
		public int Height
		{
			get
			{
				return pIWebBrowser2.Height;
			}
			set
			{
				pIWebBrowser2.Height = value;
			}
		}

		/// <summary>Gets or sets the distance from position 0 on the screen's x-axis to the closest edge of the proprietary Web browser</summary>
		public int Left
		{
			get
			{
				return pIWebBrowser2.Left;
			}
			set
			{
				pIWebBrowser2.Left = value;
			}
		}

		/// <summary>Gets or sets whether a proprietary Internet Explorer window should display its menu bar</summary>
		public bool MenuBar
		{
			get
			{
				return pIWebBrowser2.MenuBar;
			}
			set
			{
				pIWebBrowser2.MenuBar = value;
			}
		}


		/// <summary>New IE process spawned (true) or reused (false) for this active window instance</summary>
		public bool NewProcessWasSpawn
		{
			get
			{
				return newProcessWasSpawn;
			}
		}

		/// <summary>Gets or sets whether a proprietary Internet Explorer window should display its status bar</summary>
		public bool StatusBar
		{
			get
			{
				return pIWebBrowser2.StatusBar;
			}
			set
			{
				pIWebBrowser2.StatusBar = value;
			}
		}

		/// <summary>Gets or sets whether a proprietary Internet Explorer window should display its tool bar</summary>
		public bool ToolBar
		{
			get
			{
				// The browser reports the tool bar as an integer; any non-zero value counts as
				// shown.
				return 0 != pIWebBrowser2.ToolBar;
			}
			set
			{
				// Only 1 or 0 is written.
				pIWebBrowser2.ToolBar = value ? 1 : 0;
			}
		}

		/// <summary>Gets or sets the distance from position 0 on the screen's y-axis to the closest edge of the proprietary Web browser</summary>
		public int Top
		{
			get
			{
				return pIWebBrowser2.Top;
			}
			set
			{
				pIWebBrowser2.Top = value;
			}
		}

		/// <summary>Gets or sets the width of the proprietary Web browser</summary>
		public int Width
		{
			get
			{
				return pIWebBrowser2.Width;
			}
			set
			{
				pIWebBrowser2.Width = value;
			}
		}
		#endregion
	}
}

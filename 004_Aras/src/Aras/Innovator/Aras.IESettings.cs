/*
 * Detects the installed Internet Explorer major version and picks a settings object that
 * temporarily changes per-user registry values. Those values are SyncMode5 under Internet
 * Settings, AllowWindowReuse, and, from version 8, TabProcGrowth under Internet Explorer\Main. The
 * object also decides whether the browser must restart and pushes the cache mode into the current
 * process. The settings classes form the chain IE6, IE7, IE8, and each override calls its base
 * first. RequiredSyncMode5 must be set before BackupCurrent, and BackupCurrent must run before the
 * other instance methods, because they compare against the backed-up values.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Cache;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using SHDocVW;
using Microsoft.Win32;

namespace Aras.Innovator
{
	static class IESettingsFactory
	{
		/// <summary>
		/// Reads the Version string from the machine-wide Internet Explorer key and switches on its
		/// major number. Majors 6, 7 and 8 each get their own settings class, and any major above 8
		/// falls back to the IE8 settings: "9.0" gives Major 9 and so SpecialIE8Settings. Majors
		/// below 6 throw NotImplementedException. If the value is missing, sVersion is null and the
		/// Version constructor throws.
		/// </summary>
		internal static SpecialIE6Settings Create()
		{
			string sVersion;
			using (RegistryKey localKeySoftware = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Internet Explorer"))
			{
				sVersion = (string)localKeySoftware.GetValue("Version", null);
			}
			Version version = new Version(sVersion);
			switch (version.Major)
			{
			case 8:
				return new SpecialIE8Settings();
			case 7:
				return new SpecialIE7Settings();
			case 6:
				return new SpecialIE6Settings();
			default:
				if (6 > version.Major)
				{
					throw new NotImplementedException("IE 5 and prior are not supported");
				}
				return new SpecialIE8Settings();
			}
		}
	}

	internal class SpecialIE6Settings
	{
		static protected string GetWindowClass(IntPtr hwnd, StringBuilder buffer)
		{
			//reach at least upper level default system dialogs, according MSDN there are no changes in signatures between versions.
			uint cchLength = UnsafeNativeMethods.RealGetWindowClass(hwnd, buffer, (uint)buffer.Capacity);

			string value;
			// A zero length means the call failed. Error 87 is turned into an empty class name, so
			// the enumeration callbacks simply skip that window; any other error throws.
			if (0 == cchLength)
			{
				int lastErrCode = Marshal.GetLastWin32Error();
				const int ERROR_INVALID_INDEX = 87;
				switch (lastErrCode)
				{
				//it's happends quite often
				case ERROR_INVALID_INDEX:
					value = String.Empty;
					break;
				default:
					throw new NotImplementedException("Something wrong happend during RealGetWindowClass call (" + lastErrCode +")");
				}
			}
			else
			{
				// Only the first cchLength characters are valid, so the string is cut from the
				// reused buffer instead of taking all of it.
				value = buffer.ToString(0, (int)cchLength);
			}
			return value;
		}

		/// <summary>
		/// Defaults to EveryVisit. If it is set to LeaveAsIs, BackupCurrent replaces it with the
		/// backed-up value, which makes every later comparison with SyncMode5Bak equal and leaves
		/// SyncMode5 untouched.
		/// </summary>
		private SyncMode5 _syncMode5Required = SyncMode5.EveryVisit;
		private SyncMode5 SyncMode5Bak;
		private AllowWindowReuse AllowWindowReuseBak;
		internal SyncMode5 RequiredSyncMode5
		{
			set
			{
				_syncMode5Required = value;
			}
		}

		/// <summary>
		/// Records the current SyncMode5 and AllowWindowReuse, using IsAbsent when a value does not
		/// exist. These backups decide what ApplyRequired writes, what RestoreOriginal puts back,
		/// and whether ApplyToCurrentProcess notifies WinINet.
		/// </summary>
		internal virtual void BackupCurrent()
		{
			using (RegistryKey currentUserInternetSettings = Registry.CurrentUser.OpenSubKey(SyncMode5_RegistryPath, false))
			{
				SyncMode5Bak = (SyncMode5)currentUserInternetSettings.GetValue("SyncMode5", SyncMode5.IsAbsent);
			}
			if (SyncMode5.LeaveAsIs == _syncMode5Required)
			{
				_syncMode5Required = SyncMode5Bak;
			}

			using (RegistryKey currentUserInternetSettings = Registry.CurrentUser.OpenSubKey(AllowWindowReuse_RegistryPath, false))
			{
				AllowWindowReuseBak = (AllowWindowReuse)currentUserInternetSettings.GetValue(AllowWindowReuse_Name, AllowWindowReuse.IsAbsent);
			}
		}

		/// <summary>
		/// Writes SyncMode5 only when it differs from the backup. AllowWindowReuse is written as
		/// Deny whenever the backup is not already Deny, including when it was absent.
		/// </summary>
		internal virtual void ApplyRequired()
		{
			if (_syncMode5Required != SyncMode5Bak)
			{
				using (RegistryKey currentUserInternetSettings = Registry.CurrentUser.OpenSubKey(SyncMode5_RegistryPath, true))
				{
					currentUserInternetSettings.SetValue("SyncMode5", _syncMode5Required, RegistryValueKind.DWord);
				}
			}

			if (AllowWindowReuse.Deny != AllowWindowReuseBak)
			{
				using (RegistryKey currentUserInternetSettings = Registry.CurrentUser.OpenSubKey(AllowWindowReuse_RegistryPath, true))
				{
					currentUserInternetSettings.SetValue(AllowWindowReuse_Name, AllowWindowReuseRequired, RegistryValueKind.DWord);
				}
			}
		}

		/// <summary>
		/// Undoes only the SyncMode5 change. A value that did not exist before is deleted,
		/// otherwise the old number is written back; nothing happens when ApplyRequired had nothing
		/// to change.
		/// </summary>
		internal virtual void RestoreOriginal()
		{
			if (_syncMode5Required != SyncMode5Bak)
			{
				using (RegistryKey currentUserInternetSettings = Registry.CurrentUser.OpenSubKey(SyncMode5_RegistryPath, true))
				{
					if (SyncMode5.IsAbsent == SyncMode5Bak)
					{
						currentUserInternetSettings.DeleteValue("SyncMode5");
					}
					else
					{
						currentUserInternetSettings.SetValue("SyncMode5", SyncMode5Bak, RegistryValueKind.DWord);
					}
				}
			}
		}

		/// <summary>
		/// EnumWindows callback state. It counts top-level windows whose class is IEFrame and that
		/// belong to the given process, reusing one 512-character buffer for every class-name
		/// lookup.
		/// </summary>
		class IEFrameWindowHelper
		{
			private const int MAX_PATH = 512;
			private int matchedWindowsCount;
			private int processId;
			private StringBuilder buffer = new StringBuilder(MAX_PATH, MAX_PATH);

			internal IEFrameWindowHelper(int processId)
			{
				this.processId = processId;
			}

			[SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "Aras.Innovator.UnsafeNativeMethods.GetWindowThreadProcessId(System.IntPtr,System.Int32@)")]
			internal bool OnWindow(IntPtr hwnd, IntPtr lParam)
			{
				string resultString = GetWindowClass(hwnd, buffer);

				if ("IEFrame" != resultString)
				{
					return true;//continue enumeration
				}

				int procId;
				UnsafeNativeMethods.GetWindowThreadProcessId(hwnd, out procId);
				if (procId == processId)
				{
					matchedWindowsCount += 1;
				}

				if (1 < matchedWindowsCount)
				{
					// At least one copy of app is identified
					return false;
				}
				return true;//continue enumeration
			}

			internal bool ThereAreMultipleWindows
			{
				get
				{
					return 1 < matchedWindowsCount;
				}
			}
		}

		/// <summary>
		/// True when this process owns two or more IEFrame top-level windows. One frame gives a
		/// count of 1 and false; a second frame stops enumeration with a count of 2 and true.
		/// </summary>
		internal virtual bool RestartIsRequired()
		{
			IEFrameWindowHelper foundIEFrame = new IEFrameWindowHelper(Process.GetCurrentProcess().Id);
			UnsafeNativeMethods.EnumWindows(foundIEFrame.OnWindow, IntPtr.Zero);
			bool restartIsRequired = foundIEFrame.ThereAreMultipleWindows;
			return restartIsRequired;
		}
		/// <summary>
		/// When SyncMode5 changed, WinINet is told its settings changed so the new value applies
		/// inside this process. Unless the required mode is IsAbsent, the .NET default HTTP cache
		/// policy is also set from it.
		/// </summary>
		internal virtual void ApplyToCurrentProcess()
		{
			if (_syncMode5Required != SyncMode5Bak)
			{
				UnsafeNativeMethods.InternetSetOption(IntPtr.Zero, InternetOptionsToSetOrQuery.INTERNET_OPTION_SETTINGS_CHANGED, null, 0);
			}
			if (SyncMode5.IsAbsent != _syncMode5Required)
			{
				HttpRequestCachePolicy overriden = new HttpRequestCachePolicy(SyncMode5ToCacheLevel(_syncMode5Required));
				HttpWebRequest.DefaultCachePolicy = overriden;
			}
		}

		/// <summary>
		/// Maps the browser's page-check mode to a .NET cache level. Never uses cached copies when
		/// available, OnIEStart and EveryVisit both revalidate, and Automatically or any other
		/// value gets the default level.
		/// </summary>
		private static HttpRequestCacheLevel SyncMode5ToCacheLevel(SyncMode5 syncMode5)
		{
			switch (syncMode5)
			{
			case SyncMode5.Never:
				return HttpRequestCacheLevel.CacheIfAvailable;
			case SyncMode5.OnIEStart:
				return HttpRequestCacheLevel.Revalidate;
			case SyncMode5.EveryVisit:
				return HttpRequestCacheLevel.Revalidate;
			//The caching mechanism determines whether the response can be taken from
			//the cache based on the headers that accompanied the response and on any
			//cache headers added to the request.
			//The policy objects derive from RequestCachePolicy define the following caching levels:
			case SyncMode5.Automatically:
				return HttpRequestCacheLevel.Default;
			default:
				return HttpRequestCacheLevel.Default;
			}
		}

		private const string SyncMode5_RegistryPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings";

		internal enum AllowWindowReuse
		{
			Allow = 1,
			Deny = 0,
			IsAbsent = -1
		}

		private const string AllowWindowReuse_RegistryPath = "SOFTWARE\\Microsoft\\Internet Explorer\\Main";
		private const string AllowWindowReuse_Name = "AllowWindowReuse";
		private const AllowWindowReuse AllowWindowReuseRequired = AllowWindowReuse.Deny;

		/// <summary>
		/// Static access to the current user's AllowWindowReuse, returning IsAbsent when the value
		/// is missing. The setter reads first and writes a DWORD only when the value would actually
		/// change.
		/// </summary>
		internal static AllowWindowReuse WindowReuseSetting
		{
			get
			{
				using (RegistryKey currentUserKeyMain = Registry.CurrentUser.OpenSubKey(AllowWindowReuse_RegistryPath, false))
				{
					AllowWindowReuse value = (AllowWindowReuse)currentUserKeyMain.GetValue(AllowWindowReuse_Name, AllowWindowReuse.IsAbsent);
					return value;
				}
			}
			set
			{
				if (WindowReuseSetting != value)
				{
					using (RegistryKey currentUserKeyMain = Registry.CurrentUser.OpenSubKey(AllowWindowReuse_RegistryPath, true))
					{
						currentUserKeyMain.SetValue(AllowWindowReuse_Name, value, RegistryValueKind.DWord);
					}
				}
			}
		}
	}

	internal class SpecialIE7Settings : SpecialIE6Settings
	{
		/// <summary>
		/// EnumChildWindows callback state that counts child windows with class TabWindowClass and
		/// stops enumeration after the second one.
		/// </summary>
		class TabWindowClassHelper
		{
			private const int MAX_PATH = 512;
			private int tabsCount;
			private StringBuilder buffer = new StringBuilder(MAX_PATH, MAX_PATH);

			internal bool OnWindow(IntPtr hwnd, IntPtr lParam)
			{
				string resultString = GetWindowClass(hwnd, buffer);

				if ("TabWindowClass" != resultString)
				{
					return true;//continue enumeration
				}

				tabsCount += 1;
				if (1 < tabsCount)
				{
					// IE7 with multi tabs that maintains - report to user that only one instance available
					return false;
				}
				return true;//continue enumeration
			}

			internal bool HasMultipleTabs
			{
				get
				{
					return 1 < tabsCount;
				}
			}
		}

		/// <summary>
		/// Keeps the IE6 result when that already requires a restart. Otherwise it scans the
		/// children of this process's main window and requires a restart when two or more tabs
		/// exist.
		/// </summary>
		internal override bool RestartIsRequired()
		{
			bool restartIsRequired = base.RestartIsRequired();
			if (restartIsRequired)
			{
				return restartIsRequired;
			}

			IntPtr mainIEWindow = Process.GetCurrentProcess().MainWindowHandle;
			TabWindowClassHelper foundTabWindows = new TabWindowClassHelper();
			UnsafeNativeMethods.EnumChildWindows(mainIEWindow, foundTabWindows.OnWindow, IntPtr.Zero);
			restartIsRequired = foundTabWindows.HasMultipleTabs;
			return restartIsRequired;
		}
	}

	/// <summary>
	/// StartListeningIEEvents connects a new sink to DWebBrowserEvents2 and stores the cookie in
	/// SinkCookie, which StopListeningIEEvents later disconnects. The IE7 and IE8 subclasses differ
	/// only in the sink class they connect.
	/// </summary>
	class InnovatorIE6Window: InnovatorWindow
	{
		[ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
		internal class IE6WebBrowserEvent: WebBrowserEvent
		{
			public IE6WebBrowserEvent(InnovatorWindow innovatorWindow):
				base(innovatorWindow)
			{}

			public override void DocumentComplete(object pDisp, ref object urlObject)
			{}
			public override void DownloadBegin()
			{}
		}
		internal InnovatorIE6Window(IWebBrowser2 nativeInternetExplorer):
			base(nativeInternetExplorer)
		{}
		internal override void StartListeningIEEvents()
		{
			SinkCookie = new AxHost.ConnectionPointCookie(pIWebBrowser2, new IE6WebBrowserEvent(this), typeof(SHDocVW.DWebBrowserEvents2));
		}
	}

	class InnovatorIE7Window : InnovatorIE6Window
	{
		[ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
		internal class IE7WebBrowserEvent : IE6WebBrowserEvent
		{
			public IE7WebBrowserEvent(InnovatorWindow innovatorWindow) :
				base(innovatorWindow)
			{ }
		}
		internal InnovatorIE7Window(IWebBrowser2 nativeInternetExplorer):
			base(nativeInternetExplorer)
		{}
		internal override void StartListeningIEEvents()
		{
			SinkCookie = new AxHost.ConnectionPointCookie(pIWebBrowser2, new IE7WebBrowserEvent(this), typeof(SHDocVW.DWebBrowserEvents2));
		}
	}
	class InnovatorIE8Window: InnovatorIE7Window
	{
		[ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
		internal class IE8WebBrowserEvent : IE7WebBrowserEvent
		{
			public IE8WebBrowserEvent(InnovatorWindow innovatorWindow):
				base(innovatorWindow)
			{}
		}

		internal InnovatorIE8Window(IWebBrowser2 nativeInternetExplorer):
			base(nativeInternetExplorer)
		{}

		internal override void StartListeningIEEvents()
		{
			SinkCookie = new AxHost.ConnectionPointCookie(pIWebBrowser2, new IE8WebBrowserEvent(this), typeof(SHDocVW.DWebBrowserEvents2));
		}
	}

	static class IEFactory
	{
		/// <summary>
		/// Starts a browser through COM and keeps it only when its window belongs to the current
		/// process. Otherwise it quits that browser and returns null, and NewWindow2 then waits for
		/// the window through IEListener instead.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "Aras.Innovator.UnsafeNativeMethods.GetWindowThreadProcessId(System.IntPtr,System.Int32@)")]
		internal static IWebBrowser2 CreateInternetExplorer()
		{
			SHDocVW.InternetExplorerClass ie = new SHDocVW.InternetExplorerClass();
			int procId;
			UnsafeNativeMethods.GetWindowThreadProcessId((IntPtr)ie.HWND, out procId);
			if (procId == Process.GetCurrentProcess().Id)
			{
				return ie;
			}
			ie.Quit();
			return null;
		}
	}

	/// <summary>
	/// Adds TabProcGrowth to the IE7 behaviour, following the same backup, apply and restore
	/// pattern for that one value.
	/// </summary>
	class SpecialIE8Settings : SpecialIE7Settings
	{
		internal override void BackupCurrent()
		{
			base.BackupCurrent();
			using (RegistryKey currentUserInternetSettings = Registry.CurrentUser.OpenSubKey(TabProcGrowth_RegistryPath, false))
			{
				TabProcGrowthBak = (TabProcGrowth)currentUserInternetSettings.GetValue(TabProcGrowth_Name, TabProcGrowth.IsAbsent);
			}
		}
		internal override void ApplyRequired()
		{
			base.ApplyRequired();

			// Forces TabProcGrowth to Disabled whenever the backup is anything else, including
			// absent.
			if (TabProcGrowth.Disabled != TabProcGrowthBak)
			{
				using (RegistryKey currentUserInternetSettings = Registry.CurrentUser.OpenSubKey(TabProcGrowth_RegistryPath, true))
				{
					currentUserInternetSettings.SetValue(TabProcGrowth_Name, TabProcGrowthRequired, RegistryValueKind.DWord);
				}
			}
		}

		internal override bool RestartIsRequired()
		{
			bool restartIsRequired = base.RestartIsRequired();
			if (restartIsRequired)
			{
				return restartIsRequired;
			}
			// Even with one frame and one tab, a restart is required whenever TabProcGrowth was
			// not already Disabled, which is exactly when ApplyRequired writes it.
			restartIsRequired = !(TabProcGrowth.Disabled == TabProcGrowthBak);
			return restartIsRequired;
		}

		/// <summary>
		/// Only in the case where ApplyRequired changed TabProcGrowth: the value is deleted if it
		/// was absent before, or the old value is written back.
		/// </summary>
		internal override void RestoreOriginal()
		{
			base.RestoreOriginal();
			if (TabProcGrowth.Disabled != TabProcGrowthBak)
			{
				using (RegistryKey currentUserInternetSettings = Registry.CurrentUser.OpenSubKey(TabProcGrowth_RegistryPath, true))
				{
					if (TabProcGrowth.IsAbsent == TabProcGrowthBak)
					{
						currentUserInternetSettings.DeleteValue(TabProcGrowth_Name);
					}
					else
					{
						currentUserInternetSettings.SetValue(TabProcGrowth_Name, TabProcGrowthBak, RegistryValueKind.DWord);
					}
				}
			}
		}

		enum TabProcGrowth
		{
			Enabled = 1,
			Disabled = 0,
			IsAbsent = -1
		}

		private const string TabProcGrowth_RegistryPath = "SOFTWARE\\Microsoft\\Internet Explorer\\Main";
		private const string TabProcGrowth_Name = "TabProcGrowth";
		private const TabProcGrowth TabProcGrowthRequired = TabProcGrowth.Disabled;
		private TabProcGrowth TabProcGrowthBak;
	}
}

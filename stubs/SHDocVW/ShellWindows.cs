// Stand-in for the shell's window list (SHDocVW ShellWindows), which can't run here: it lists the stand-in browsers
// (InternetExplorer.cs) that this process made and has not quit, and raises WindowRegistered / WindowRevoked as they
// come and go. Only the members the program calls.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SHDocVW
{
	public delegate void DShellWindowsEventsWindowRegisteredEventHandler(int lCookie);
	public delegate void DShellWindowsEventsWindowRevokedEventHandler(int lCookie);

	/// <summary>The window list's event interface, as the program's sink helper implements it.</summary>
	[Guid("FE4106E0-399A-11D0-A48C-00A0C90A8F39")]
	public interface IDShellWindowsEvents
	{
		void WindowRegistered(int lCookie);
		void WindowRevoked(int lCookie);
	}

	public interface DShellWindowsEvents_Event
	{
		event DShellWindowsEventsWindowRegisteredEventHandler WindowRegistered;
		event DShellWindowsEventsWindowRevokedEventHandler WindowRevoked;
	}

	/// <summary>`new ShellWindows()` makes a ShellWindowsClass.</summary>
	[ComImport]
	[Guid("85CB6900-4D95-11CF-960C-0080C7F4EE85")]
	[CoClass(typeof(ShellWindowsClass))]
	public interface ShellWindows : IEnumerable, DShellWindowsEvents_Event
	{
	}

	/// <summary>Every instance shows the one list of this process, as every shell window object shows the shell's.</summary>
	public class ShellWindowsClass : ShellWindows
	{
		private static readonly List<InternetExplorerClass> windows = new List<InternetExplorerClass>();
		private static int lastCookie;
		private static DShellWindowsEventsWindowRegisteredEventHandler registered;
		private static DShellWindowsEventsWindowRevokedEventHandler revoked;

		internal static void Register(InternetExplorerClass browser)
		{
			DShellWindowsEventsWindowRegisteredEventHandler handler;
			lock (windows)
			{
				browser.Cookie = ++lastCookie;
				windows.Add(browser);
				handler = registered;
			}
			if (handler != null) handler(browser.Cookie);
		}

		internal static void Revoke(InternetExplorerClass browser)
		{
			DShellWindowsEventsWindowRevokedEventHandler handler;
			lock (windows)
			{
				if (!windows.Remove(browser)) return;
				handler = revoked;
			}
			if (handler != null) handler(browser.Cookie);
		}

		public IEnumerator GetEnumerator()
		{
			lock (windows) return windows.ToArray().GetEnumerator();
		}

		public event DShellWindowsEventsWindowRegisteredEventHandler WindowRegistered
		{
			add { lock (windows) registered += value; }
			remove { lock (windows) registered -= value; }
		}

		public event DShellWindowsEventsWindowRevokedEventHandler WindowRevoked
		{
			add { lock (windows) revoked += value; }
			remove { lock (windows) revoked -= value; }
		}
	}
}

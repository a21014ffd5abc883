// Stand-in for the browser's COM type library (SHDocVW), which can't run here: a plain managed browser object with
// no page and no window of its own. It keeps its properties, position, size, bars and location, raises PropertyChange
// when a property is put, and shows in the shell window list (ShellWindows.cs) from creation until Quit. Only the
// members the program calls; the event interfaces are there so that 004's own sink helpers and event providers compile.
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace SHDocVW
{
	public interface IWebBrowser2
	{
		object Application { get; }
		object GetProperty(string Property);
		void PutProperty(string Property, object vtValue);
		bool RegisterAsDropTarget { get; set; }
		void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers);
		string FullName { get; }
		int HWND { get; }
		void Quit();
		void Stop();
		string LocationURL { get; }
		int Height { get; set; }
		int Left { get; set; }
		int Top { get; set; }
		int Width { get; set; }
		bool MenuBar { get; set; }
		bool StatusBar { get; set; }
		int ToolBar { get; set; }
	}

	public delegate void DWebBrowserEvents2StatusTextChangeEventHandler(string Text);
	public delegate void DWebBrowserEvents2PropertyChangeEventHandler(string szProperty);

	public interface DWebBrowserEvents2_Event
	{
		event DWebBrowserEvents2StatusTextChangeEventHandler StatusTextChange;
		event DWebBrowserEvents2PropertyChangeEventHandler PropertyChange;
	}

	public interface InternetExplorer : IWebBrowser2, DWebBrowserEvents2_Event
	{
	}

	public class InternetExplorerClass : InternetExplorer
	{
		private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

		/// <summary>Shell window cookie, set when the browser is listed.</summary>
		internal int Cookie;

		public InternetExplorerClass()
		{
			MenuBar = true;
			StatusBar = true;
			ToolBar = 1;
			LocationURL = "";
			ShellWindowsClass.Register(this);
		}

		/// <summary>The top-level browser: this object itself.</summary>
		public object Application { get { return this; } }

		public object GetProperty(string Property)
		{
			object value;
			lock (properties) properties.TryGetValue(Property, out value);
			return value;
		}

		public void PutProperty(string Property, object vtValue)
		{
			lock (properties) properties[Property] = vtValue;
			DWebBrowserEvents2PropertyChangeEventHandler handler = PropertyChange;
			if (handler != null) handler(Property);
		}

		public bool RegisterAsDropTarget { get; set; }

		/// <summary>There is no page to load: the browser is at the URL at once.</summary>
		public void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
		{
			LocationURL = URL;
		}

		public string LocationURL { get; private set; }

		/// <summary>The program that hosts the browser: this process.</summary>
		public string FullName { get { return Process.GetCurrentProcess().MainModule.FileName; } }

		/// <summary>The frame: the main window of the program that hosts the browser (0 while it has none).</summary>
		public int HWND { get { return Process.GetCurrentProcess().MainWindowHandle.ToInt32(); } }

		public void Quit()
		{
			ShellWindowsClass.Revoke(this);
		}

		/// <summary>Navigation ends at once, so there is nothing to stop.</summary>
		public void Stop()
		{
		}

		public int Height { get; set; }
		public int Left { get; set; }
		public int Top { get; set; }
		public int Width { get; set; }
		public bool MenuBar { get; set; }
		public bool StatusBar { get; set; }
		public int ToolBar { get; set; }

		public event DWebBrowserEvents2StatusTextChangeEventHandler StatusTextChange;
		public event DWebBrowserEvents2PropertyChangeEventHandler PropertyChange;
	}

	/// <summary>The browser's event interface, as the program's sinks implement it.</summary>
	[Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D")]
	public interface DWebBrowserEvents2
	{
		void StatusTextChange(string text);
		void ProgressChange(int progress, int progressMax);
		void CommandStateChange(long command, bool enable);
		void DownloadBegin();
		void DownloadComplete();
		void TitleChange(string text);
		void PropertyChange(string szProperty);
		void BeforeNavigate2(object pDisp, ref object URL, ref object flags, ref object targetFrameName, ref object postData, ref object headers, ref bool cancel);
		void NewWindow2(ref object ppDisp, ref bool cancel);
		void NavigateComplete2(object pDisp, ref object URL);
		void DocumentComplete(object pDisp, ref object URL);
		void OnQuit();
		void OnVisible(bool visible);
		void OnToolBar(bool toolBar);
		void OnMenuBar(bool menuBar);
		void OnStatusBar(bool statusBar);
		void OnFullScreen(bool fullScreen);
		void OnTheaterMode(bool theaterMode);
		void WindowSetResizable(bool resizable);
		void WindowSetLeft(int left);
		void WindowSetTop(int top);
		void WindowSetWidth(int width);
		void WindowSetHeight(int height);
		void WindowClosing(bool isChildWindow, ref bool cancel);
		void ClientToHostWindow(ref long cx, ref long cy);
		void SetSecureLockIcon(int secureLockIcon);
		void FileDownload(ref bool cancel);
		void NavigateError(object pDisp, ref object URL, ref object frame, ref object statusCode, ref bool cancel);
		void PrintTemplateInstantiation(object pDisp);
		void PrintTemplateTeardown(object pDisp);
		void UpdatePageStatus(object pDisp, ref object nPage, ref object fDone);
		void PrivacyImpactedStateChange(bool bImpacted);
	}
}

using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using SHDocVW;
using MSHTML;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Aras.Innovator
{
	/// <summary>Wrapper over SHDocVW.WebBrowser</summary>
	public class InnovatorWindow
	{
		/// <summary>Classname for inner by this object used property for easy identification observed instances</summary>
		private const string specialFlagName = "good";
		/// <summary>Native browser instance</summary>
		internal IWebBrowser2 pIWebBrowser2;

		/// <summary>List of opened windows of any kind, alive till window is closed</summary>
		static private List<InnovatorWindow> allOpenedWindows = new List<InnovatorWindow>();//so .Net won't collect alive windows

		/// <summary>Value of SinkCookie property</summary>
		protected AxHost.ConnectionPointCookie SinkCookie{set;get;}

		/// <summary>
		/// Event sink for DWebBrowserEvents2; only NewWindow2 and OnQuit are forwarded, every other
		/// event is an empty virtual that subclasses may override.
		/// </summary>
		[ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
		internal class WebBrowserEvent : System.Runtime.InteropServices.StandardOleMarshalObject, DWebBrowserEvents2
			// 3 way to handle IE events:
				//* StandardOleMarshalObject
				//* AxHost (from System.Windows.Forms.dll)
				//*using (Microsoft.mshtml namespaces)
		{
			#region Fields
			protected InnovatorWindow innovatorWindow;
			#endregion

			#region Construction
			public WebBrowserEvent(InnovatorWindow innovatorWindow)
			{
				this.innovatorWindow = innovatorWindow;
			}
			#endregion

			#region DWebBrowserEvents2 Members
			public virtual void BeforeNavigate2(object pDisp, ref object urlObject,
				ref object flags, ref object targetFrameName, ref object postData, ref object headers, ref bool cancel)
			{
			}
			public virtual void ClientToHostWindow(ref long cX, ref long cY)
			{
			}
			public virtual void CommandStateChange(long command, bool enable)
			{
			}
			public virtual void DocumentComplete(object pDisp, ref object urlObject)
			{
			}
			public virtual void DownloadBegin()
			{
			}
			public virtual void DownloadComplete()
			{
			}
			public virtual void FileDownload(ref bool cancel)
			{
			}
			public virtual void NavigateComplete2(object pDisp, ref object urlObject)
			{
			}
			public virtual void NavigateError(object pDisp, ref object url, ref object frame, ref object statusCode, ref bool cancel)
			{
			}
			/// <summary>Create new IE execuntion context</summary>
			public virtual void NewWindow2(ref object ppDisp, ref bool cancel)
			{
				innovatorWindow.NewWindow2(ref ppDisp, ref cancel);
			}
			public virtual void OnFullScreen(bool fullScreen)
			{
			}
			public virtual void OnMenuBar(bool menuBar)
			{
			}
			/// <summary>Browser quits</summary>
			public virtual void OnQuit()
			{
				innovatorWindow.OnQuit();
			}
			public virtual void OnStatusBar(bool statusBar)
			{
			}
			public virtual void OnTheaterMode(bool theaterMode)
			{
			}
			public virtual void OnToolBar(bool toolBar)
			{
			}
			public virtual void OnVisible(bool visible)
			{
			}
			public virtual void PrintTemplateInstantiation(object pDisp)
			{
			}
			public virtual void PrintTemplateTeardown(object pDisp)
			{
			}
			public virtual void PrivacyImpactedStateChange(bool bImpacted)
			{
			}
			public virtual void ProgressChange(int progress, int progressMax)
			{
			}
			public virtual void PropertyChange(string szProperty)
			{
			}
			public virtual void SetSecureLockIcon(int secureLockIcon)
			{
			}
			public virtual void StatusTextChange(string text)
			{
			}
			public virtual void TitleChange(string text)
			{
			}
			public virtual void UpdatePageStatus(object pDisp, ref object nPage, ref object fDone)
			{
			}
			public virtual void WindowClosing(bool isChildWindow, ref bool cancel)
			{
			}
			public virtual void WindowSetHeight(int height)
			{
			}
			public virtual void WindowSetLeft(int left)
			{
			}
			public virtual void WindowSetResizable(bool resizable)
			{
			}
			public virtual void WindowSetTop(int top)
			{
			}
			public virtual void WindowSetWidth(int width)
			{
			}
			#endregion
		}

		#region Construction
		/// <summary>Constructor specific for IE</summary>
		internal InnovatorWindow(IWebBrowser2 nativeInternetExplorer)
		{
			// Runs before this instance is added to the list, so the main window's own constructor
			// cannot set the base URL; it is set by the first later window that finds a main
			// window already listed.
			InitializeBaseUrl();
			pIWebBrowser2 = nativeInternetExplorer;
			// The flag marks this browser as already wrapped, so IEListener skips it when looking
			// for a newly spawned window.
			pIWebBrowser2.PutProperty(specialFlagName, "1");
			// The static list keeps each wrapper reachable until OnQuit removes it; without it the
			// wrapper and its event sink could be garbage-collected while the window is open.
			allOpenedWindows.Add(this);
		}
		#endregion

		#region IE event handlers
		internal virtual void NewWindow2(ref object ppDisp, ref bool cancel)
		{
			// A browser created in this process is handed back through ppDisp so the page opens in
			// a window this class already watches.
			IWebBrowser2 webBrowser = IEFactory.CreateInternetExplorer();
			if (null != webBrowser)
			{
				webBrowser.RegisterAsDropTarget = false;
				InnovatorWindow newWindow = InnovatorWindowFactory.Create(webBrowser);
				newWindow.StartListeningIEEvents();
				// Assigning ppDisp makes the browser open the requested page in this instance
				// instead of creating its own window.
				ppDisp = webBrowser;
			}
			else
			{
				//capture the new window in our event handler then pass it back so the navigation continues in our control
				IEListener.StartListen(specialFlagName, delegate(IWebBrowser2 ie)
				{ OnIERegistered(ie); });
			}
		}

		private delegate void IERegisterHandler(IWebBrowser2 ie);
		/// <summary>
		/// Receives a browser found by IEListener; drag-and-drop is turned off and events are
		/// hooked, the same as for windows created directly.
		/// </summary>
		private static void OnIERegistered(IWebBrowser2 ie)
		{
			ie.RegisterAsDropTarget = false;
			InnovatorWindow newWindow = InnovatorWindowFactory.Create(ie);
			newWindow.StartListeningIEEvents();
		}

		/// <summary>Event IE is closed</summary>
		protected virtual void OnQuit()
		{
			// Disconnect comes first so no more events reach a wrapper that is being dropped from
			// the list.
			StopListeningIEEvents();
			allOpenedWindows.Remove(this);
		}
		#endregion
		#region Other Methods

		/// <summary>Register browser events</summary>
		internal virtual void StartListeningIEEvents()
		{
			SinkCookie = new AxHost.ConnectionPointCookie(pIWebBrowser2, new WebBrowserEvent(this), typeof(DWebBrowserEvents2));
		}
		internal void StopListeningIEEvents()
		{
			// Throws if the sink was never connected or is already disconnected, so each Start
			// must be matched by exactly one Stop.
			SinkCookie.Disconnect();
			SinkCookie = null;
		}

		[SuppressMessage("Microsoft.Performance", "CA1811")]
		[SuppressMessage("Microsoft.Design", "CA1054")]
		internal static bool IsNeedOpenLinkInDefaultBrowser(string url)
		{
			//urls differ from baseUrl:
			//* google links
			//* absolute or relative links to wiki external pages

			if (String.IsNullOrEmpty(url)) return false;
			// Case-insensitive prefix test; while baseUrl is still empty every non-empty url
			// starts with it, so nothing is sent to the default browser.
			return !url.StartsWith(baseUrl, StringComparison.OrdinalIgnoreCase);
		}

		[SuppressMessage("Microsoft.Design", "CA1054")]
		internal virtual void StopNavigationAndOpenUrlInDefaultBrowser(string url)
		{
			// Events are detached before Quit so the OnQuit that follows cannot run
			// StopListeningIEEvents a second time on a null cookie.
			StopListeningIEEvents();
			pIWebBrowser2.Stop();
			pIWebBrowser2.Quit();
			// Opening is asynchronous; the callback only completes the call.
			IEClient.BeginOpenUrlInDefaultBrowser(url, OpenUrlInDefaultBrowserComplete);
		}

		private void OpenUrlInDefaultBrowserComplete(IAsyncResult ar)
		{
			IEClient.EndOpenUrlInDefaultBrowser(ar);
		}
		#endregion

		#region baseUrl
		private static void InitializeBaseUrl()
		{
			if (!String.IsNullOrEmpty(baseUrl)) return;
			foreach (InnovatorWindow window in allOpenedWindows)
			{
				InnovatorMainWindow mainWindow = window as InnovatorMainWindow;
				if (null != mainWindow)
				{
					baseUrl = Regex.Replace(mainWindow.pIWebBrowser2.LocationURL, "scripts(.*)", "");
					return;
				}
			}
		}

		private static string baseUrl = String.Empty;

		#endregion

		/// <summary>
		/// Watches the shell window list for the next browser that belongs to this process and does
		/// not carry the flag, then hands it to the callback once.
		/// </summary>
		private class IEListener
		{
			/// <summary>Which process we expect to spawn IE</summary>
			private static int thisProcessId = System.Diagnostics.Process.GetCurrentProcess().Id;

			private static List<IEListener> allActiveListeneres = new List<IEListener>();
			private static System.Threading.ReaderWriterLock rwl = new System.Threading.ReaderWriterLock();
			/// <summary>
			/// Count 1 means only one found browser can be held between the WindowRegistered and
			/// PropertyChange steps at a time.
			/// </summary>
			private static System.Threading.Semaphore semaphore = new System.Threading.Semaphore(1, 1);

			private ShellWindows shellWindows;
			private string flagName;
			private Stack<SHDocVW.InternetExplorer> foundIes = new Stack<SHDocVW.InternetExplorer>();
			private DateTime listeningStarted;
			private InnovatorWindow.IERegisterHandler onRegister;

			/// <summary>Prevent creating class instances over than created via StartListen</summary>
			private IEListener()
			{}

			internal static void StartListen(string flagName, InnovatorWindow.IERegisterHandler onRegister)
			{
				IEListener thisObj = new IEListener();
				allActiveListeneres.Add(thisObj);
				thisObj.listeningStarted = DateTime.Now;
				thisObj.flagName = flagName;
				thisObj.onRegister = onRegister;
				thisObj.shellWindows = new ShellWindows();
				// The instance stays reachable only through allActiveListeneres until it finds a
				// browser or times out.
				thisObj.shellWindows.WindowRegistered += thisObj.shellWindows_WindowRegistered;
			}

			private void RemoveReferenceToThisListener()
			{
				rwl.AcquireWriterLock(-1);
				try
				{
					allActiveListeneres.Remove(this);
				}
				finally
				{
					rwl.ReleaseWriterLock();
				}
			}

			private void StopListen()
			{
				rwl.AcquireWriterLock(-1);
				try
				{
					if(null != shellWindows)
					{
						shellWindows.WindowRegistered -= shellWindows_WindowRegistered;
						shellWindows = null;
					}
				}
				finally
				{
					rwl.ReleaseWriterLock();
				}
			}

			[SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId="Aras.Innovator.UnsafeNativeMethods.GetWindowThreadProcessId(System.IntPtr,System.Int32@)")]
			private void shellWindows_WindowRegistered(int lCookie)
			{
				// The 10-second limit is checked only when another window registers; a listener
				// that never sees another registration stays in the list.
				if ((DateTime.Now - listeningStarted).TotalSeconds > 10)
				{
					//IE not spawn during too big time, maybe polistene listener instance
					StopListen();
					RemoveReferenceToThisListener();
					return;
				}
				if(foundIes.Count != 0)
				{
					//only one IE could be grabbed in the same time
					if (foundIes.Count > 1)
					{
						//too bad, serious problem
						System.Diagnostics.Debugger.Break();
					}
					return;
				}

				SHDocVW.InternetExplorer grabbedIe = null;
				rwl.AcquireReaderLock(-1);
				try
				{
					foreach (object swItem in shellWindows)
					{
						SHDocVW.InternetExplorer ie = swItem as SHDocVW.InternetExplorer;
						if (null != ie)
						{
							int procID;
							UnsafeNativeMethods.GetWindowThreadProcessId((IntPtr)ie.HWND, out procID);
							// Only a browser owned by this process and still without the flag is
							// taken; the flag then keeps other listeners from taking it too.
							if (procID == thisProcessId && 
								null == ie.GetProperty(flagName)
								)
							{
								ie.PutProperty(flagName, "handled");//temporary flag
								grabbedIe = ie;
								break;
							}
						}
					}
				}
				finally
				{
					rwl.ReleaseReaderLock();
				}
				if (null != grabbedIe)
				{
					// Blocks until the browser held by another listener has been
					// released in ourIE_PropertyChange.
					semaphore.WaitOne();
					foundIes.Push(grabbedIe);
				}

				if (foundIes.Count != 0)
				{
					//only one IE could be grabbed in the same time
					if (foundIes.Count > 1)
					{
						//too bad, serious problem
						System.Diagnostics.Debugger.Break();
					}
					StopListen();
					// Handler is attached before the flag is written again, so that write raises
					// the PropertyChange that finishes registration.
					foundIes.Peek().PropertyChange += ourIE_PropertyChange;
					foundIes.Peek().PutProperty(flagName, "handled");
				}
			}

			//every proper IE with resource fully loaded sends this event, but timemetrics1.aspx - not,
			//so we can't use next other events as waiting resource fully loaded ones:
			//* DocumentComplete, DownloadComlete, NavigateComplete2
			//BUT, we can use property change for own flag property to catch proper moment when browser full loaded
			private void ourIE_PropertyChange(string szProperty)
			{
				// Taking the write lock also makes this thread wait while another thread is
				// enumerating shell windows.
				rwl.AcquireWriterLock(-1);
				if (foundIes.Count == 0)
				{
					rwl.ReleaseWriterLock();
					return;
				}

				IWebBrowser2 ie;
				try
				{
					ie = foundIes.Pop();
					// Releases the slot taken by WaitOne so the next listener can claim a browser.
					semaphore.Release();
				}
				catch (Exception)
				{
					throw;
				}
				finally
				{
					rwl.ReleaseWriterLock();
				}
				((DWebBrowserEvents2_Event)ie).PropertyChange -= ourIE_PropertyChange;

				// Called outside the lock because the callback attaches COM event sinks.
				onRegister.Invoke(ie);
				RemoveReferenceToThisListener();
			}
		}
	}
}

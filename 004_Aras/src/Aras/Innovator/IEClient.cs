/*
 * Runs as a COM-visible control in a page inside IE and prepares that browser when Start is
 * called. If the assembly version or the custom build has changed, it first clears the WinInet
 * cache entries for the site. Then, under a named mutex shared across processes, it backs up the
 * IE settings and applies the required ones. Next it either applies them to this process or spawns
 * a new IE process, and finally it restores the originals. The chosen browser gets a marker
 * property and navigates to the start URL. A spawned process carries an environment flag, so its
 * own Start skips the setup. Static helpers open URLs in the default browser, either synchronously
 * or asynchronously, and fall back to a fresh IE process.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using SHDocVW;
using System.Diagnostics;
using System.Threading;
using System.Reflection;
using System.ComponentModel;
using System.Globalization;
using Microsoft.Win32;

namespace Aras.Innovator
{
    [ComVisible(true)]
    [Guid("2FDA13E9-20C6-4c27-8F20-A170109C6DB9")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IIEClientComIncoming))]
    public class IEClient : UserControl, IIEClientComIncoming
    {
        internal static class Hresults
        {
            internal const Int32 S_OK = 0;
        }

        /// <summary>
        /// Environment variable set to "1" on IE processes spawned by StartNewIEProcess; Start
        /// reads it to learn that it runs in such a child.
        /// </summary>
        private const string startedAsANewProcessFlagName = "StartedViaIEClient";
        /// <summary>
        /// Browser property set to "1" once Start has applied settings and navigated, so a repeated
        /// Start in the same browser skips the setup.
        /// </summary>
        private const string settinsAreAppliedAlreadyFlagName = "RequiredInnovatorSettingsWereSet";

        private SyncMode5 _requiredSyncMode5 = SyncMode5.LeaveAsIs;
        public SyncMode5 RequiredSyncMode5
        {
            get { return _requiredSyncMode5; }
            set
            {
                // Only values numerically from Off to CheckIfUpdatedAtMostDaysAgo inclusive are
                // accepted; Start copies the value into the IE settings object.
                if (value < SyncMode5.Off || value > SyncMode5.CheckIfUpdatedAtMostDaysAgo) throw new ArgumentOutOfRangeException("value");
                _requiredSyncMode5 = value;
            }
        }

        private string _customBuildVersion = "";
        public string CustomBuildVersion
        {
            get { return _customBuildVersion; }
            set
            {
                if (value == null) _customBuildVersion = "";
                else _customBuildVersion = value;
            }
        }

        public IEClient()
            : base()
        {}

        #region Cache Deleting

        /// <summary>
        /// Checks registry, where last launched IEClient version is saved.
        /// Required to delete temporary files when new IEClient started.</summary>
        /// <returns>true if only current version launched last,
        /// false if last launched another version or launched first time</returns>
        private bool CheckIfCacheMustBeDeleted()
        {
            // Any sync mode other than LeaveAsIs skips the check, so in that case Start never
            // clears the cache and nothing is written to the registry.
            if(RequiredSyncMode5 != SyncMode5.LeaveAsIs) return false;

            // The per-user key and its subkey are created when missing, and the finally blocks
            // close both on every path.
            RegistryKey arasKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Aras");
            try
            {
                if(null == arasKey) arasKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Aras");

                RegistryKey innovatorKey = arasKey.OpenSubKey("Innovator", RegistryKeyPermissionCheck.ReadWriteSubTree);
                try
                {
                    if(null == innovatorKey) innovatorKey = arasKey.CreateSubKey("Innovator", RegistryKeyPermissionCheck.ReadWriteSubTree);

                    Assembly currentAssembly = Assembly.GetExecutingAssembly();
					Version currentVersion = currentAssembly.GetName().Version;
					String fileLocation = currentAssembly.CodeBase;

					string versionKeyName = "IEClient version (" + fileLocation + ")";

                    string lastRunVersionText = (string) innovatorKey.GetValue(versionKeyName);

                    Version lastRunVersion;
                    // A missing or unparsable value becomes Version(), a two-part 0.0 that differs
                    // from the four-part assembly version, so a first run counts as changed.
                    if (null == lastRunVersionText) lastRunVersion = new Version();
                    else
                    {
                        try { lastRunVersion = new Version(lastRunVersionText); }
                            catch(ArgumentException) {lastRunVersion = new Version();}
                    }

                    // On a version change only the version value is written before returning true.
                    // The custom build value is compared and written on a later call, so a
                    // non-empty CustomBuildVersion makes the next call with the same version
                    // return true once more.
                    if (lastRunVersion != currentVersion)
					{
						innovatorKey.SetValue(versionKeyName, currentVersion.ToString(), RegistryValueKind.String);

                        return true;
                    }

                    string customBuildKeyName = "Custom build (" + fileLocation + ")";
                    string customBuildGuid = (string) innovatorKey.GetValue(customBuildKeyName);
                    if (customBuildGuid == null) customBuildGuid = "";
					// Example: the stored value is missing, so it becomes "", and
					// CustomBuildVersion is "A1". These differ, so "A1" is stored and true is
					// returned; the next call with "A1" falls through to false.
					if (customBuildGuid != CustomBuildVersion)
					{
						innovatorKey.SetValue(customBuildKeyName, CustomBuildVersion, RegistryValueKind.String);

                        return true;
                    }
                }
                finally
                {
                    if(null != innovatorKey) innovatorKey.Close();
                }
            }
            finally
            {
                if(null != arasKey) arasKey.Close();
            }
            return false;
        }

        /// <summary>Deletes temporary files saved by WinInet
        /// for the specified site.</summary>
        /// <param name="siteUrl">URL of site, for which temporary files shoud be deleted.</param>
        private static void DeleteWinInetCache(Uri siteUrl)
        {
            // This first call passes no buffer and size 0 only to learn how many bytes the first
            // entry needs. It must fail with ERROR_INSUFFICIENT_BUFFER, while ERROR_NO_MORE_ITEMS
            // means there is nothing to enumerate.
            int entryInfoSize = 0;
            IntPtr cachedEntry = UnsafeNativeMethods.FindFirstUrlCacheEntryEx(
                null, 0,
                WinInetCacheEntryType.NORMAL_CACHE_ENTRY,
                0, IntPtr.Zero, ref entryInfoSize,
                IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);

            int errorCode = Marshal.GetLastWin32Error();
            if(IntPtr.Zero != cachedEntry) throw new NotImplementedException("FindFirstUrlCacheEntryEx behaved abnormally");

            if(WinInetConstants.ERROR_NO_MORE_ITEMS == errorCode) return;// nothing to delete
            if(WinInetConstants.ERROR_INSUFFICIENT_BUFFER != errorCode)
            {
                throw new NotImplementedException("FindFirstUrlCacheEntryEx (1):" +
                    errorCode.ToString(CultureInfo.InvariantCulture));
            }

            // Each pass of this loop enumerates the whole cache with a buffer of entryInfoSize
            // bytes. A pass that had to grow the buffer sets stop to false, so a new pass starts
            // from the first entry. Example: the first call reports 600 bytes; an entry needing
            // 900 makes FindNext fail, the block grows to 900, and the next pass begins with 900
            // bytes.
            bool stop = false;
            while(!stop)
            {
                stop = true;

                IntPtr nativeMemoryForEntryInfo = Marshal.AllocHGlobal(entryInfoSize);
                try
                {
                    // loadedEntryInfoSize remembers the real size of the allocated block, because
                    // every FindFirst or FindNext call overwrites entryInfoSize with the size it
                    // used or needs.
                    int loadedEntryInfoSize = entryInfoSize;
                    cachedEntry = UnsafeNativeMethods.FindFirstUrlCacheEntryEx(
                        null, 0,
                        WinInetCacheEntryType.NORMAL_CACHE_ENTRY,
                        0, nativeMemoryForEntryInfo, ref entryInfoSize,
                        IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                    // A null handle with ERROR_NO_MORE_ITEMS ends all passes. The break leaves the
                    // while loop, and the outer finally still frees the buffer.
                    if(IntPtr.Zero == cachedEntry)
                    {
                        errorCode = Marshal.GetLastWin32Error();
                        if(WinInetConstants.ERROR_NO_MORE_ITEMS == errorCode)
                        {
                            break;// nothing to delete
                        }

                        throw new NotImplementedException("FindFirstUrlCacheEntryEx (2): " +
                            errorCode.ToString(CultureInfo.InvariantCulture));
                    }

                    try
                    {
                        // Matching is an ordinal, case-insensitive prefix test against the site's
                        // absolute URI, so every cached URL that begins with it is deleted,
                        // whatever path or query follows.
                        string siteUrlText = siteUrl.AbsoluteUri;
                        for( ; ; )
                        {
                            INTERNET_CACHE_ENTRY_INFO entryInfo = (INTERNET_CACHE_ENTRY_INFO) Marshal.PtrToStructure(
                                nativeMemoryForEntryInfo, 
                                typeof(INTERNET_CACHE_ENTRY_INFO));

                            // Resetting the size before FindNext passes the full capacity of the
                            // block, not the size the last entry reported.
                            entryInfoSize = loadedEntryInfoSize; // allow memory reallocation

                            string cachedUrl = Marshal.PtrToStringUni(entryInfo.lpszSourceUrlName);
                            if(cachedUrl.StartsWith(siteUrlText, StringComparison.OrdinalIgnoreCase))
                            {
                                UnsafeNativeMethods.DeleteUrlCacheEntry(entryInfo.lpszSourceUrlName);
                            }

                            // next
                            bool findNextResult = UnsafeNativeMethods.FindNextUrlCacheEntryEx(
                                cachedEntry,
                                nativeMemoryForEntryInfo,
                                ref entryInfoSize,
                                IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                            if(!findNextResult)
                            {
                                errorCode = Marshal.GetLastWin32Error();

                                if(WinInetConstants.ERROR_NO_MORE_ITEMS == errorCode) break; // nothing more to search
                                if(WinInetConstants.ERROR_INSUFFICIENT_BUFFER != errorCode)
                                {
                                    throw new NotImplementedException("FindNextUrlCacheEntryEx failed(1): " +
                                        errorCode.ToString(CultureInfo.InvariantCulture));
                                }

                                // ReAllocHGlobal may move the block, so the new pointer replaces
                                // the old one and the outer finally frees whichever block is
                                // current. The entry that did not fit is then fetched again into
                                // the larger block.
                                stop = false; // entryInfo memory required reallocation!
                                nativeMemoryForEntryInfo = Marshal.ReAllocHGlobal(nativeMemoryForEntryInfo, (IntPtr) entryInfoSize);
                                loadedEntryInfoSize = entryInfoSize;
                                findNextResult = UnsafeNativeMethods.FindNextUrlCacheEntryEx(
                                    cachedEntry, nativeMemoryForEntryInfo,
                                    ref entryInfoSize,
                                    IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                                if(!findNextResult) break; // nothing more to search
                            }
                        }

                        // The last error comes from whichever FindNext call failed last. Any code
                        // other than the two expected ones throws, and the finally still closes
                        // the enumeration handle.
                        errorCode = Marshal.GetLastWin32Error();
                        if(WinInetConstants.ERROR_INSUFFICIENT_BUFFER == errorCode ||
                            WinInetConstants.ERROR_NO_MORE_ITEMS == errorCode)
                        {
                            // ok, search is finished normally
                        }
                        else
                        {
                            throw new NotImplementedException("FindNextUrlCacheEntryEx failed(2): " +
                                errorCode.ToString(CultureInfo.InvariantCulture));
                        }
                    }
                    finally
                    {
                        UnsafeNativeMethods.FindCloseUrlCache(cachedEntry);
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(nativeMemoryForEntryInfo);
                }
            }
        }

        #endregion Cache Deleting

        /// <summary>
        /// Asks the control's Site for the HtmlDocument of the page hosting it, so the control must
        /// be sited on a page before Start runs.
        /// </summary>
        private HtmlDocument GetHtmlDocumentHost()
        {
            System.IServiceProvider controlSite = this.Site;
            HtmlDocument document = (HtmlDocument) controlSite.GetService(typeof(HtmlDocument));
            return document;
        }

        /// <summary>Retrieves IE window root object.</summary>
        private IWebBrowser2 GetInternetExplorer()
        {
            HtmlDocument ourHtmlDoc = GetHtmlDocumentHost();

            // The DOM document is used as a service provider to reach the browser object through
            // IID_WebBrowserApp and IID_IWebBrowser2.
            IServiceProvider ieObject = (IServiceProvider)ourHtmlDoc.DomDocument;
            IntPtr ieIWebBrowser2Ptr = IntPtr.Zero;
            IWebBrowser2 ieWindowObject = null;
            int hResult = ieObject.QueryService(ref IID_WebBrowserApp, ref IID_IWebBrowser2, out ieIWebBrowser2Ptr);
            if(0 == hResult && IntPtr.Zero != ieIWebBrowser2Ptr)
            {
                // The runtime wrapper holds its own reference, so the raw pointer from
                // QueryService is released right away.
                ieWindowObject = Marshal.GetObjectForIUnknown(ieIWebBrowser2Ptr) as IWebBrowser2;
                Marshal.Release(ieIWebBrowser2Ptr);
             }
            return (IWebBrowser2) ieWindowObject.Application;
        }

        private static Guid IID_WebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
        private static Guid IID_IWebBrowser2 = new Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E");

        private static string GetSiteUrl()
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string fileLocation = executingAssembly.CodeBase;
            string result = fileLocation
                .Remove(fileLocation.Length - ".dll".Length - "cbin/".Length - executingAssembly.GetName().Name.Length);
            return result;
        }

        private InnovatorMainWindow Start(Uri startUri)
        {
            if(null == startUri) throw new ArgumentNullException("startUri");

			// Either flag means setup has already happened. Either the process was spawned by
			// StartNewIEProcess, or this browser got the property at the end of an earlier Start.
			// In both cases the current browser is wrapped and marked as not newly spawned.
			bool wasStartedAsANewIEProcess = ("1" == Environment.GetEnvironmentVariable(startedAsANewProcessFlagName));
            bool requiredSettingsAreApplied = "1" == (string) GetInternetExplorer().GetProperty(settinsAreAppliedAlreadyFlagName);
            if(wasStartedAsANewIEProcess || requiredSettingsAreApplied)
            {
                return new InnovatorMainWindow(GetInternetExplorer(), false);
            }

            {
				SpecialIE6Settings settings = IESettingsFactory.Create();
                settings.RequiredSyncMode5 = _requiredSyncMode5;
                // The cache is cleared only for the site derived from the assembly location, and
                // only when CheckIfCacheMustBeDeleted reports a changed version or build.
                if(CheckIfCacheMustBeDeleted())
                {
                    string siteUrl = GetSiteUrl();
                    DeleteWinInetCache(new Uri(siteUrl));
                }

				bool newIEProcessWasStarted;

                IWebBrowser2 webBrowser;
                Mutex registryModificationDenyerFlag;
                bool mutexStateIsSet;

               // A thread that creates the named mutex owns it at once, while one that finds it
               // already existing waits with WaitOne. Either way the thread owns it when
               // ReleaseMutex runs in the finally, and OpenUrlInDefaultBrowser uses the same name.
               using(registryModificationDenyerFlag = new Mutex(true, "Aras.Innovator.IEClient.RegistryModifications", out mutexStateIsSet))
               {
					if(!mutexStateIsSet)
					{
						// An abandoned mutex is rethrown, so Start fails rather than go on.
						try { registryModificationDenyerFlag.WaitOne(); }
						// A WaitHandle with a bad state indicates that the other thread terminated without releasing the mutex.
						// In .NET 2.0 this produces an exception. Earlier versions returned true!
						// see for details:
						// http://msdn.microsoft.com/en-us/library/system.threading.mutex.waitone.aspx#Y489
						catch(AbandonedMutexException)
						{
							System.Diagnostics.Debugger.Break(); // shouldn't occur anyway
							throw;
						}
					}

                    try
                    {
                        // The order matters. The current settings are backed up first, and
                        // RestartIsRequired is asked before ApplyRequired changes them.
                        // RestoreOriginal in the finally puts them back on every path, so a
                        // spawned process starts while the required values are still in place.
                        settings.BackupCurrent();
                        try
                        {
                            bool newIEProcessIsNeeded = settings.RestartIsRequired();
                            settings.ApplyRequired();
                            if(newIEProcessIsNeeded)
                            {
                                webBrowser = StartNewIEProcess();
                                newIEProcessWasStarted = true;
                            }
                            else
                            {
								settings.ApplyToCurrentProcess();
                                webBrowser = GetInternetExplorer();
                                newIEProcessWasStarted = false;
                            }
                        }
                        catch(Exception)
                        {
                            throw;
                        }
                        finally
                        {
                            settings.RestoreOriginal();
                        }
                    }
                    finally
                    {
                        registryModificationDenyerFlag.ReleaseMutex();
                    }
                }

                // These run outside the mutex on whichever browser was chosen; the property makes
                // a later Start in that browser take the early return.
                webBrowser.RegisterAsDropTarget = false;
                webBrowser.PutProperty(settinsAreAppliedAlreadyFlagName, "1");

				object nil = null;
                webBrowser.Navigate(startUri.AbsoluteUri, ref nil, ref nil, ref nil, ref nil);
                // The wrapper is built over this page's browser, not over webBrowser, and the flag
                // records whether navigation went to a spawned process.
                return new InnovatorMainWindow(GetInternetExplorer(), newIEProcessWasStarted);
            }
        }

        /// <summary>Opens URL in new. Providing it's an HTML page,
        /// it will be in out custom IE settings.</summary>
        /// <param name="url">URl with http:, https: or file: schema.</param>
        /// <exception cref="System.SystemException">New IE process start failed.</exception>
        internal static void OpenUrlInDefaultBrowser(string url)
        {
			// if we call it quickly after some procedure,
			// which resulted in IEClient deactivation or closing,
			// then call fails; a short sleep before call
			// seems ot be a rather good workaround for handling it
			Thread.Sleep(500);

			Process browserOpener = new Process();
			ProcessStartInfo openURL = new ProcessStartInfo(url);
			openURL.UseShellExecute = true;
			browserOpener.StartInfo = openURL;
			try
			{
				bool mutexIsNew;
				using(Mutex registryModificationDenyerFlag =
					new Mutex(true, "Aras.Innovator.IEClient.RegistryModifications", out mutexIsNew))
				{
					// Same mutex protocol as in Start: the mutex is owned at creation or taken
					// with WaitOne, and it is released in the finally after the process starts.
					if(!mutexIsNew)
					{
						try { registryModificationDenyerFlag.WaitOne(); }
						// A WaitHandle with a bad state indicates that the other thread terminated without releasing the mutex.
						// In .NET 2.0 this produces an exception.
						// See for details: http://msdn.microsoft.com/en-us/library/system.threading.mutex.waitone.aspx#Y489
						catch(AbandonedMutexException)
						{
							Debugger.Break();
							throw;
						}
					}
					// The static WindowReuseSetting is set to Deny before the shell start, while
					// the mutex is held.
					SpecialIE6Settings.WindowReuseSetting = SpecialIE6Settings.AllowWindowReuse.Deny;
					try {browserOpener.Start();}
					finally {registryModificationDenyerFlag.ReleaseMutex();}
				}
			}
			catch(InvalidOperationException)
			{
				// InvalidOperationException and Win32Exception from the shell start both fall back
				// to a new IE process, which is then navigated to the URL.
				StartNewIEProcess(url);
			}
			catch(Win32Exception)
			{
				// when IEClient is running as Windows service then doesn't have access to IE
				// so just open it in new IE process
				StartNewIEProcess(url);
			}
		}

        private delegate IWebBrowser2 StartNewIEProcessHandler(string url);

        /// <summary>
        /// Waits half a second, spawns a new IE process through the overload below and navigates it
        /// to url; exceptions from the spawn propagate.
        /// </summary>
        internal static IWebBrowser2 StartNewIEProcess(string url)
        {
			Thread.Sleep(500);
            IWebBrowser2 result = StartNewIEProcess();
            object nil = null;
            result.Navigate(url, ref nil, ref nil, ref nil, ref nil);
            return result;
        }

        private delegate void OpenUrlInDefaultBrowserHandler(string url);
        /// <summary>
        /// Runs OpenUrlInDefaultBrowser on a thread-pool thread through the delegate's BeginInvoke.
        /// The delegate itself is passed as AsyncState, so EndOpenUrlInDefaultBrowser can find it.
        /// </summary>
        internal static void BeginOpenUrlInDefaultBrowser(string url, AsyncCallback callback)
        {
            OpenUrlInDefaultBrowserHandler worker = new OpenUrlInDefaultBrowserHandler(OpenUrlInDefaultBrowser);
            worker.BeginInvoke(url, callback, worker);
        }
        internal static void EndOpenUrlInDefaultBrowser(IAsyncResult ar)
        {
            // ar must come from BeginOpenUrlInDefaultBrowser; EndInvoke waits for the worker to
            // finish and rethrows any exception it raised.
            OpenUrlInDefaultBrowserHandler worker = ar.AsyncState as OpenUrlInDefaultBrowserHandler;
            worker.EndInvoke(ar);
        }

        /// <summary>Spawns new IE process and waits until it shown and works</summary>
        internal static IWebBrowser2 StartNewIEProcess()
        {
            // The new process runs the same executable as this one, the IE hosting the control,
            // with the -nohome argument.
            Process currentProcess = Process.GetCurrentProcess();
            string currentIE = currentProcess.MainModule.FileName;

            Process process = new Process();
			ProcessStartInfo processInfo = new ProcessStartInfo(currentIE, "-nohome");
			// EnvironmentVariables only reach the child when UseShellExecute is false; the flag
			// makes the child's Start skip the setup.
			processInfo.EnvironmentVariables[startedAsANewProcessFlagName] = "1";
            processInfo.UseShellExecute = false;
            process.StartInfo = processInfo;
            process.Start();

            // Each of the four waits below uses this 10000 ms limit, so a slow start can take
            // about 40 seconds before one of them throws.
            const int waitForMainWindowLimit = 10000;

            if(!process.WaitForInputIdle(waitForMainWindowLimit))
            {
                throw new NotImplementedException("New IE process starts too slowly");
            }

            int timeUsed = 0;
            IntPtr mainWindowHandle = process.MainWindowHandle;
            // The main window handle can still be zero after input idle, so it is re-read every
            // 100 ms after Refresh discards the cached process data.
            while(IntPtr.Zero == mainWindowHandle && waitForMainWindowLimit > timeUsed)
            {
                Thread.Sleep(100);
                timeUsed += 100;
                process.Refresh();
                mainWindowHandle = process.MainWindowHandle;
            }
            if(IntPtr.Zero == mainWindowHandle)
            {
                throw new NotImplementedException("Main window of new IE process was not found");
            }

            if(!process.WaitForInputIdle(waitForMainWindowLimit))
            {
                throw new NotImplementedException("New IE process works too slowly");
            }

            IWebBrowser2 result = null;
            timeUsed = 0;
            int mainWindowHandleInt = mainWindowHandle.ToInt32();
            // ShellWindows is enumerated afresh in each round, about every 100 ms plus the time
            // the enumeration takes. A window matches only when both its executable path and its
            // HWND equal those of the new process's main window.
            for( ; null == result && waitForMainWindowLimit > timeUsed; timeUsed += 100)
            {
                ShellWindowsClass shellWindows = new ShellWindowsClass();
                foreach(object windowObject in shellWindows)
                {
                    IWebBrowser2 webBrowser = windowObject as IWebBrowser2;
                    if (null != webBrowser)
                    {
                        if(currentIE == webBrowser.FullName && webBrowser.HWND == mainWindowHandleInt)
                        {
                            result = webBrowser;
                            break;
                        }
                    }
                }
                Thread.Sleep(100);
            }
            if(null == result)
            {
                throw new NotImplementedException("Just opened IE window was not found");
            }

            return result;
        }

        #region IIEClientCOMIncoming Members

        /// <summary>
        /// The COM entry point starts with the hosting page's own URL, so the prepared browser
        /// navigates to that same page.
        /// </summary>
        public IInnovatorMainWindowComIncoming Start()
        {
            return Start(GetHtmlDocumentHost().Url);
		}

		#endregion
	}
}

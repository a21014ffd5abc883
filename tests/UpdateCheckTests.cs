/*
 * Each test runs against fresh files: the constructor copies server-state.xml to a temp state
 * file, removes the temp version file, starts an UpdateServer on it and points the process-wide
 * default proxy at it. It then wires the helper to an InnovatorServer over the state file and to
 * the service URL, with a server key, core version and language list. The tests drive the helper's
 * Begin/End pairs through a ScriptFunction whose call method receives the result. Because
 * RefreshUpdateInfo returns nothing, its effects are read back from the version file and the state
 * file. Dispose restores the proxy and deletes both files.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml;
using Aras.Client.Controls;
using Stubs.Server;
using Stubs.UpdateService;
using Xunit;

namespace Tests
{
    /// <summary>The update check (009) as the page drives it, against the stand-ins on 127.0.0.1: the server in process,
    /// the HTTP stand-in called directly as the client service and through the proxy setting as the vendor's service.</summary>
    public class UpdateCheckTests : IDisposable
    {
        /// <summary>
        /// Namespace of the stored elements; lookups such as stored["serverVersion", Ns] return
        /// null without it.
        /// </summary>
        const string Ns = "http://vendor.example/Notifications";
        /// <summary>
        /// GetTempFileName creates both files empty; the version file is deleted at once so that
        /// ClientVersionFile only succeeds once the client service has written it.
        /// </summary>
        readonly string stateFile = Path.GetTempFileName(), versionFile = Path.GetTempFileName();
        /// <summary>
        /// Captured before the constructor replaces the process-wide default, so Dispose can put it
        /// back; the assembly-wide DisableTestParallelization keeps other tests from running
        /// meanwhile.
        /// </summary>
        readonly IWebProxy proxy = WebRequest.DefaultWebProxy;
        readonly UpdateServer service;
        readonly InnovatorServer server;
        readonly CheckUpdateHelperComWrapper helper = new CheckUpdateHelperComWrapper();

        public UpdateCheckTests()
        {
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "hostdata");
            File.Copy(Path.Combine(data, "server-state.xml"), stateFile, true);
            File.Delete(versionFile);
            service = new UpdateServer(0, Path.Combine(data, "updates.xml"), versionFile);
            // With bypassOnLocal true, local addresses are reached directly and all other hosts go
            // through the proxy.
            WebRequest.DefaultWebProxy = new WebProxy(service.Url, true); // as http_proxy: vendor.example goes to the stand-in
            server = new InnovatorServer(stateFile);
            helper.SetInnovatorServerConnection(server);
            helper.Initialize(service.Url.ToString());
            // These defaults are what UC3 and UC5 repeat in their calls, and the "en,de" list is
            // why UC4 expects both 9.3.1 updates.
            helper.InnovatorServerKey = "local-database-1";
            helper.InnovatorCoreVersion = "9.3.0.1234";
            helper.LanguageCodeList = "en,de";
        }

        public void Dispose()
        {
            helper.Dispose();
            service.Dispose();
            WebRequest.DefaultWebProxy = proxy;
            File.Delete(stateFile);
            File.Delete(versionFile);
        }

        [Fact]
        public void UC1_SettingsGoIntoTheCheckAndTheStore()
        {
            // Changed after Initialize, so RefreshUpdateInfo has to read the settings when it
            // runs: "fr" yields "9.3.1 fr" plus the update that has no language.
            helper.InnovatorCoreVersion = "9.3.0.5";
            helper.LanguageCodeList = "fr";
            helper.RefreshUpdateInfo();
            XmlElement stored = ClientVersionFile();
            Assert.Equal("9.3.0.5", stored["serverVersion", Ns].InnerText);
            // GetAttribute gives "" for an update without a language attribute, hence the trailing
            // space in "9.4 ".
            Assert.Equal(new[] { "9.3.1 fr", "9.4 " }, Updates(stored["updateInfo", Ns]["content", Ns].InnerText));
        }

        [Fact]
        public void UC2_CheckIsDueAfterIntervalSinceLatestUpdate()
        {
            // The copied server-state.xml leaves a check due; a LatestUpdateTime 23 hours ago must
            // make it not due.
            Assert.True(IsNeedCheck());
            server.State.SelectSingleNode("Server/Update/LatestUpdateTime").InnerText = DateTime.UtcNow.AddHours(-23).ToString("s");
            Assert.False(IsNeedCheck());
        }

        [Fact]
        public void UC3_CheckNewUpdatesGivesTheNewerUpdatesInTheLanguages()
        {
            ScriptFunction callback = new ScriptFunction();
            // Only "en" is asked for, so "9.3.1 de" from the configured list is left out.
            helper.BeginCheckNewUpdates("9.3.0.1234", new[] { "en" }, "local-database-1", callback, null);
            Assert.Equal(new[] { "9.3.1 en", "9.4 " }, Updates(helper.EndCheckNewUpdates(callback.Wait()).OuterXml));
        }

        [Fact]
        public void UC4_RefreshStoresTheInfoOnServerAndClientService()
        {
            helper.RefreshUpdateInfo();
            string content = ClientVersionFile()["updateInfo", Ns]["content", Ns].InnerText;
            Assert.Equal(new[] { "9.3.1 en", "9.3.1 de", "9.4 " }, Updates(content));
            // A new InnovatorServer reloads the state file, so this checks what was saved to disk
            // rather than the in-memory State.
            Assert.Equal(content, new InnovatorServer(stateFile).State.SelectSingleNode("Server/Update/UpdateInfo")["content", Ns].InnerText);
            Assert.False(IsNeedCheck());
        }

        [Fact]
        public void UC5_CallbacksGetTheResultHandleWithThePageState()
        {
            object state = new object();
            ScriptFunction isNeed = new ScriptFunction(), checkNew = new ScriptFunction();
            // Both are started before either is awaited, and the second passes an empty server
            // key; each callback must still get its own handle carrying the same state.
            helper.BeginIsNeedCheckUpdates(isNeed, state);
            helper.BeginCheckNewUpdates("9.3.0.1234", new[] { "en" }, "", checkNew, state);
            foreach (ScriptFunction callback in new[] { isNeed, checkNew })
            {
                IAsyncResult ar = callback.Wait();
                // Null here, as opposed to the "not called" start value, shows the callback came
                // with a null thisArg.
                Assert.Null(callback.This);
                Assert.IsType<IAsyncResultComWrapper>(ar);
                Assert.Same(state, ar.AsyncState);
            }
        }

        bool IsNeedCheck()
        {
            ScriptFunction callback = new ScriptFunction();
            helper.BeginIsNeedCheckUpdates(callback, null);
            return helper.EndIsNeedCheckUpdates(callback.Wait());
        }

        /// <summary>
        /// Returns "version language" for each updates/update element, in document order.
        /// </summary>
        static string[] Updates(string content)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(content);
            return doc.SelectNodes("updates/update").Cast<XmlElement>().Select(u => u.GetAttribute("version") + " " + u.GetAttribute("language")).ToArray();
        }

        /// <summary>Waits for the client service's version file (RefreshUpdateInfo reports nothing back).</summary>
        XmlElement ClientVersionFile()
        {
            XmlDocument doc = new XmlDocument();
            // Retries every 50 ms; the exception filter stops catching after ten seconds, so a
            // missing or half-written file then fails the test instead of hanging it.
            for (DateTime end = DateTime.Now.AddSeconds(10); ; Thread.Sleep(50))
                try
                {
                    doc.Load(versionFile);
                    return doc.DocumentElement;
                }
                catch (Exception) when (DateTime.Now < end) { }
        }

        /// <summary>Plays a page script function: the helper calls it by late binding as call(thisArg, asyncResult).</summary>
        class ScriptFunction
        {
            /// <summary>
            /// Stays set once signalled, so Wait returns immediately on later calls.
            /// </summary>
            readonly ManualResetEvent called = new ManualResetEvent(false);
            public object This = "not called";
            IAsyncResult ar;

            public void call(object thisArg, object ar)
            {
                This = thisArg;
                // The helper's second argument must be an IAsyncResult; otherwise the cast throws
                // on the thread that called back.
                this.ar = (IAsyncResult)ar;
                called.Set();
            }

            public IAsyncResult Wait()
            {
                // Fails the test if no callback arrives within ten seconds.
                Assert.True(called.WaitOne(10000));
                return ar;
            }
        }
    }
}

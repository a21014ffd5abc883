/*
 * Exposes the update helper to COM script callers and converts between script-friendly types and
 * .NET ones. Version strings become Version objects, comma-joined strings become the language
 * list, and script function objects become AsyncCallback delegates. Each callback result is
 * wrapped in IAsyncResultComWrapper before the script sees it, and the End methods unwrap it again
 * so the helper gets back its own async state object. The update check result is returned as an
 * XML document built from its content string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.Globalization;
using System.Reflection;
using Aras.IOM;

namespace Aras.Client.Controls {
    /// <summary>
    /// Wraps an IAsyncResult so it can cross to COM; each IAsyncResult member forwards to the
    /// wrapped result.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("841A788E-824A-40ba-94A4-1BD97BE59925")]
    public class IAsyncResultComWrapper : IAsyncResult {
        private IAsyncResult wrapped_result;

        public IAsyncResultComWrapper() {
            throw new System.NotImplementedException();
        }

        public IAsyncResultComWrapper(IAsyncResult ar) {
            wrapped_result = ar;
        }

        public IAsyncResult WrappedAsyncResult {
            get { return wrapped_result; }
        }

        #region IAsyncResult Members

        public object AsyncState {
            get { return wrapped_result.AsyncState; }
        }

        public System.Threading.WaitHandle AsyncWaitHandle {
            get { return wrapped_result.AsyncWaitHandle; }
        }

        public bool CompletedSynchronously {
            get { return wrapped_result.CompletedSynchronously; }
        }

        public bool IsCompleted {
            get { return wrapped_result.IsCompleted; }
        }

        #endregion
    }

    /// <summary>
    /// Adapts a script function object to an AsyncCallback, keeping the function for the late-bound
    /// call below.
    /// </summary>
    class JavaScriptFunctionWrapper {

        object function;

        public JavaScriptFunctionWrapper(object function) {
            this.function = function;
        }

        public AsyncCallback Wrap() {
            return CallbackMethod;
        }

        void CallbackMethod(IAsyncResult ar) {
            object[] args = new object[] { null, new IAsyncResultComWrapper(ar) };
            // Invokes the function's call method late-bound, with null as the this argument and
            // the wrapper as the only argument, so the script receives the COM-visible object.
            function.GetType().InvokeMember("call", BindingFlags.InvokeMethod, null, function, args, CultureInfo.InvariantCulture);
        }
    }

    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("B2D99088-75D8-403e-8497-5EBD12E33C1F")]
    public class CheckUpdateHelperComWrapper : ICheckUpdateHelperComIncoming, IDisposable {
        private CheckUpdateHelper wrapped_object;

        #region ICheckUpdateHelperCom Members

        public void Initialize(string url) {
            wrapped_object.Initialize(new Uri(url));
        }

        public CheckUpdateHelperComWrapper() {
            wrapped_object = new CheckUpdateHelper();
        }

        public void RefreshUpdateInfo() {
            wrapped_object.RefreshUpdateInfo();
        }

        public void BeginCheckNewUpdates(string version, string[] languageCodes, string key, [MarshalAs(UnmanagedType.IDispatch)]object callback, object state) {
            AsyncCallback wrapped_callback = new JavaScriptFunctionWrapper(callback).Wrap();
            // The Version constructor throws on a string it cannot parse: "11.0" works, "abc"
            // throws.
            wrapped_object.BeginCheckNewUpdates(new Version(version), languageCodes, key, wrapped_callback, state);
        }

        public ArasXmlDocument EndCheckNewUpdates([MarshalAs(UnmanagedType.IDispatch)]IAsyncResult ar) {
            // Only the wrapper passed to the script callback works here; its inner result is the
            // helper's own async state object.
            IAsyncResultComWrapper res = ar as IAsyncResultComWrapper;
            Aras.Client.Service.UpdateInfo info = wrapped_object.EndCheckNewUpdates(res.WrappedAsyncResult);
            ArasXmlDocument doc = new ArasXmlDocument();
            // The returned document holds the parsed content string of the update info.
            doc.LoadXml(info.content);
            return doc;
        }

        public void SetInnovatorServerConnection([MarshalAs(UnmanagedType.IDispatch)]Aras.IOM.IServerConnection serverConnection) {
            wrapped_object.SetInnovatorServerConnection(serverConnection);
        }

        public void BeginIsNeedCheckUpdates([MarshalAs(UnmanagedType.IDispatch)]object callback, object state) {
            AsyncCallback wrapped_callback = new JavaScriptFunctionWrapper(callback).Wrap();
            wrapped_object.BeginIsNeedCheckUpdates(wrapped_callback, state);
        }

        public bool EndIsNeedCheckUpdates([MarshalAs(UnmanagedType.IDispatch)]IAsyncResult ar) {
            IAsyncResultComWrapper res = ar as IAsyncResultComWrapper;
            return wrapped_object.EndIsNeedCheckUpdates(res.WrappedAsyncResult);
        }

        #endregion

        #region ICheckUpdateHelperPropertiesCom Members

        public string InnovatorServerKey {
            get {
                return wrapped_object.InnovatorServerKey;
            }
            set {
                wrapped_object.InnovatorServerKey = value;
            }
        }

        public string LanguageCodeList {
            get {
                // Joins the list with commas, so ["en","de"] becomes "en,de".
                return String.Join(",", wrapped_object.LanguageCodeList.ToArray());
            }
            set {
                // Splitting keeps empty entries and spaces, so "en, de" yields "en" and " de". The
                // list is cleared and refilled in place, which makes the server connector see the
                // new codes.
                string[] languages = value.Split(",".ToCharArray());
                wrapped_object.LanguageCodeList.Clear();
                wrapped_object.LanguageCodeList.AddRange(languages);
            }
        }

        public string InnovatorCoreVersion {
            get {
                return wrapped_object.InnovatorCoreVersion.ToString();
            }
            set {
                // Parsed by the Version constructor, so the value needs two to four numeric parts.
                wrapped_object.InnovatorCoreVersion = new Version(value);
            }
        }

        #endregion

        #region IDisposable Members
        protected virtual void Dispose(bool disposing) {
            if (disposing && wrapped_object != null) {
                wrapped_object.Dispose();
                wrapped_object = null;
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}

using System;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Web.Services;
using System.ComponentModel;
using System.Web.Services.Protocols;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="UpdateCheckServiceSoap", Namespace="http://vendor.example/Notifications")]
    public class UpdateCheckService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback GetUpdateInfoOperationCompleted;
        
        public UpdateCheckService() {
            this.Url = "http://vendor.example/notifications/updatecheck.asmx";
        }
        
        private GetUpdateInfoCompletedEventHandler GetUpdateInfoCompletedEvent;
        public event GetUpdateInfoCompletedEventHandler GetUpdateInfoCompleted
        {
          add
          {
            this.GetUpdateInfoCompletedEvent += value;
          }
          remove
          {
            this.GetUpdateInfoCompletedEvent -= value;
          }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://vendor.example/Notifications/GetUpdateInfo", RequestNamespace="http://vendor.example/Notifications", ResponseNamespace="http://vendor.example/Notifications", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Aras.Client.Service.UpdateInfo GetUpdateInfo(string license_key, string core_version, string[] languages) {
            object[] results = this.Invoke("GetUpdateInfo", new object[] {
                        license_key,
                        core_version,
                        languages});
            return ((Aras.Client.Service.UpdateInfo)(results[0]));
        }
        
        public System.IAsyncResult BeginGetUpdateInfo(string license_key, string core_version, string[] languages, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetUpdateInfo", new object[] {
                        license_key,
                        core_version,
                        languages}, callback, asyncState);
        }
        
        public Aras.Client.Service.UpdateInfo EndGetUpdateInfo(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Aras.Client.Service.UpdateInfo)(results[0]));
        }
        
        public void GetUpdateInfoAsync(string license_key, string core_version, string[] languages) {
            this.GetUpdateInfoAsync(license_key, core_version, languages, null);
        }
        
        public void GetUpdateInfoAsync(string license_key, string core_version, string[] languages, object userState) {
            if ((this.GetUpdateInfoOperationCompleted == null)) {
                this.GetUpdateInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetUpdateInfoOperationCompleted);
            }
            this.InvokeAsync("GetUpdateInfo", new object[] {
                        license_key,
                        core_version,
                        languages}, this.GetUpdateInfoOperationCompleted, userState);
        }
        
        private void OnGetUpdateInfoOperationCompleted(object arg) {
            if ((this.GetUpdateInfoCompletedEvent != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetUpdateInfoCompletedEvent(this, new GetUpdateInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    public delegate void GetUpdateInfoCompletedEventHandler(object sender, GetUpdateInfoCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class GetUpdateInfoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetUpdateInfoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public Aras.Client.Service.UpdateInfo Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((Aras.Client.Service.UpdateInfo)(this.results[0]));
            }
        }
    }

using System;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Web.Services;
using System.ComponentModel;
using System.Web.Services.Protocols;

using Aras.Client.Service;
using System.Globalization;
                
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Web.Services.WebServiceBindingAttribute(Name="InnovatorClientServiceSoap", Namespace="http://vendor.example/Notifications")]
  public class InnovatorClientService : System.Web.Services.Protocols.SoapHttpClientProtocol {
    
    private System.Threading.SendOrPostCallback StoreToVersionFileOperationCompleted;

    public InnovatorClientService(System.Uri baseUri) {
      this.Url = string.Format(CultureInfo.InvariantCulture, "{0}/scripts/innovatorclient.asmx", baseUri.ToString());
    }
    
    private StoreToVersionFileCompletedEventHandler StoreToVersionFileCompletedEvent;
    public event StoreToVersionFileCompletedEventHandler StoreToVersionFileCompleted
    {
      add
      {
        this.StoreToVersionFileCompletedEvent += value;
      }
      remove
      {
        this.StoreToVersionFileCompletedEvent -= value;
      }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://vendor.example/Notifications/StoreToVersionFile", RequestNamespace="http://vendor.example/Notifications", ResponseNamespace="http://vendor.example/Notifications", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public void StoreToVersionFile(UpdateInfo updateInfo, string serverVersion) {
      this.Invoke("StoreToVersionFile", new object[] {
                  updateInfo,
                  serverVersion});
    }
    
    public System.IAsyncResult BeginStoreToVersionFile(UpdateInfo updateInfo, string serverVersion, System.AsyncCallback callback, object asyncState) {
      return this.BeginInvoke("StoreToVersionFile", new object[] {
                  updateInfo,
                  serverVersion}, callback, asyncState);
    }
    
    public void EndStoreToVersionFile(System.IAsyncResult asyncResult) {
      this.EndInvoke(asyncResult);
    }
    
    public void StoreToVersionFileAsync(UpdateInfo updateInfo, string serverVersion) {
      this.StoreToVersionFileAsync(updateInfo, serverVersion, null);
    }
    
    public void StoreToVersionFileAsync(UpdateInfo updateInfo, string serverVersion, object userState) {
      if ((this.StoreToVersionFileOperationCompleted == null)) {
        this.StoreToVersionFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnStoreToVersionFileOperationCompleted);
      }
      this.InvokeAsync("StoreToVersionFile", new object[] {
                  updateInfo,
                  serverVersion}, this.StoreToVersionFileOperationCompleted, userState);
    }
    
    private void OnStoreToVersionFileOperationCompleted(object arg) {
      if ((this.StoreToVersionFileCompletedEvent != null)) {
        System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
        this.StoreToVersionFileCompletedEvent(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
      }
    }
    
    public new void CancelAsync(object userState) {
      base.CancelAsync(userState);
    }
  }
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
  public delegate void StoreToVersionFileCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

namespace Aras.Client.Controls {

  internal class InnovatorClientConnector : IDisposable
  {
    InnovatorClientService service;

    public InnovatorClientConnector(Uri baseUri)
    {
      service = new InnovatorClientService(baseUri);
    }

    internal IAsyncResult BeginStoreToVersionFile(Aras.Client.Service.UpdateInfo updateInfo, Version server_version, AsyncCallback callback, object state)
    {
      return service.BeginStoreToVersionFile(updateInfo, server_version.ToString(), callback, state);
    }

    internal void EndStoreToVersionFile(IAsyncResult ar)
    {
      service.EndStoreToVersionFile(ar);
    }

    #region IDisposable Members

    protected virtual void Dispose(bool disposing)
    {
      if(disposing && service != null)
      {
        service.Dispose();
        service = null;
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    #endregion
  }
}

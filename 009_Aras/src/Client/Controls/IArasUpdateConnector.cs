/*
 * Contract for fetching update info from the remote service, either directly or through a
 * Begin/End pair whose End takes the object handed to the Begin callback.
 */
using System;
namespace Aras.Client.Controls {
  using Aras.Client.Service;

  internal interface IArasUpdateConnector {
    Aras.Client.Service.UpdateInfo CheckNewUpdates(System.Version currentAssemblyVersion, string[] languageCodes, string key,bool use_encrypted_protocol);
    
    void BeginCheckNewUpdates(System.Version currentAssemblyVersion, string[] languageCodes, string key, bool use_encrypted_protocol, AsyncCallback callback, object state);
    UpdateInfo EndCheckNewUpdates(IAsyncResult ar);
  }
}

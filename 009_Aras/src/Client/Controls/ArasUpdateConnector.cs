/*
 * Runs the remote update-info request either directly or on a background thread through a
 * delegate's BeginInvoke, and wraps the delegate's own IAsyncResult in a CheckNewUpdatesAsyncState
 * so the caller's callback receives that state object instead. The End call then unwraps it to
 * reach the same delegate and its stored inner result. The SOAP client is created with the
 * connector and released by Dispose.
 */
using System;

namespace Aras.Client.Controls {
  using Aras.Client.Service;


  /// <summary>
  /// Carries the delegate used for a pending check, so the End call can call EndInvoke on that same
  /// delegate instance.
  /// </summary>
  internal class CheckNewUpdatesAsyncState : AsyncStateBase {
    public CheckNewUpdatesAsyncState(AsyncCallback callback, object state)
      : base(callback, state) {
    }

    public ArasUpdateConnector.CheckNewUpdatesHandler Handler { get; set; }
  }

  internal class ArasUpdateConnector : IArasUpdateConnector, IDisposable {
    internal const string LanguageSeparator = ",";

    #region IArasUpdateConnector Members

    public delegate UpdateInfo CheckNewUpdatesHandler(Version currentAssemblyVersion, string[] languageCodes, string key, bool use_encrypted_protocol);


    public void BeginCheckNewUpdates(Version currentAssemblyVersion, string[] languageCodes, string key, bool use_encrypted_protocol, AsyncCallback callback, object state) {
      CheckNewUpdatesHandler cn = new CheckNewUpdatesHandler(CheckNewUpdates);
      var state_obj = new CheckNewUpdatesAsyncState(callback, state);
      state_obj.Handler = cn;
      // The delegate completes into CompleteCheckInvoke rather than straight into the caller's
      // callback, with the wrapper as its async state.
      cn.BeginInvoke(currentAssemblyVersion, languageCodes, key, use_encrypted_protocol, CompleteCheckInvoke, state_obj);
    }

    private void CompleteCheckInvoke(IAsyncResult ar) {
      CheckNewUpdatesAsyncState res = ar.AsyncState as CheckNewUpdatesAsyncState;
      // The inner result must be stored before calling back, because EndCheckNewUpdates needs it
      // for EndInvoke.
      res.Result = ar;
      res.Callback(res);
    }

    public UpdateInfo EndCheckNewUpdates(IAsyncResult ar) {
      // Expects the wrapper that was passed to the caller's callback, not the delegate's own
      // IAsyncResult.
      CheckNewUpdatesAsyncState res = ar as CheckNewUpdatesAsyncState;
      return res.Handler.EndInvoke(res.Result);
    }

    public UpdateInfo CheckNewUpdates(Version currentAssemblyVersion, string[] languageCodes, string key, bool use_encrypted_protocol) {
      // get update info from server
      try
      {
        // SOAP faults and network failures give null instead of throwing; other exceptions still
        // propagate, through EndInvoke when run asynchronously.
        return service.GetUpdateInfo(key, currentAssemblyVersion.ToString(), languageCodes);
      }
      catch (System.Web.Services.Protocols.SoapException)
      {
        return null;
      }
      catch (System.Net.WebException)
      {
        return null;
      }
    }

    #endregion
    UpdateCheckService service = new UpdateCheckService();

    #region IDisposable Members

    protected virtual void Dispose(bool disposing)
    {
      if (disposing && service != null)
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

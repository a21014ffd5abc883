/*
 * Coordinates an update check. It reads the key, core version and language codes held by the
 * server connector, asks the remote update service for update info, and then writes that info both
 * through a server action and to the client web service. A separate path loads the stored version
 * file through the server connection and decides from its timestamp and interval whether another
 * check is due. Initialize must run before a refresh completes, and SetInnovatorServerConnection
 * must run before the version-file calls, since both paths use the fields those methods set.
 */
using System;
using System.Collections.Generic;
using Aras.IOM;
using System.Xml;
using System.Globalization;

namespace Aras.Client.Controls
{
  public class CheckUpdateHelper : IDisposable
  {
    public void Initialize(Uri clientBaseUri)
    {
      innovatorClientConnector = new InnovatorClientConnector(clientBaseUri);
    }

    public void RefreshUpdateInfo()
    {
      string key = innovatorServerConnector.Key;
      Version version = innovatorServerConnector.InnovatorCoreVersion;
        // Passes the connector as state, but the completion below does not read it and uses its
        // own field instead.
        arasConnector.BeginCheckNewUpdates(version, innovatorServerConnector.LanguageCodeList.ToArray(), key, true, CompleteRefreshUpdateInfo, arasConnector);
    }

    public void BeginCheckNewUpdates(Version version, string[] languageCodes, string key, AsyncCallback callback, object state)
    {
      arasConnector.BeginCheckNewUpdates(version, languageCodes, key, false, callback, state);
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1059")]
    public Aras.Client.Service.UpdateInfo EndCheckNewUpdates(IAsyncResult ar)
    {
      return arasConnector.EndCheckNewUpdates(ar);
    }

    /// <summary>
    /// Runs on the background thread after the remote check. The info is null when the service call
    /// failed; the server-side store then returns without acting, while the client-side store is
    /// still called with it.
    /// </summary>
    void CompleteRefreshUpdateInfo(IAsyncResult ar)
    {
      var info = arasConnector.EndCheckNewUpdates(ar);
      innovatorServerConnector.StoreToVersionFile(info);
      innovatorClientConnector.BeginStoreToVersionFile(info, this.InnovatorCoreVersion, this.CompleteStoreToClientVersionFile, innovatorClientConnector);
    }

    void CompleteStoreToClientVersionFile(IAsyncResult ar)
    {
      try
      {
        // SOAP and network errors are rethrown unchanged, and because this runs as an async
        // callback they surface on that callback's thread.
        innovatorClientConnector.EndStoreToVersionFile(ar);
      }
      catch(System.Web.Services.Protocols.SoapException ex)
      {
        throw;
      }
      catch(System.Net.WebException ex)
      {
        throw;
      }
    }

    public void SetInnovatorServerConnection([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)] IServerConnection serverConnection)
    {
      innovatorServerConnector.Connection = serverConnection;
    }

    public void BeginIsNeedCheckUpdates([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)] AsyncCallback callback, object state)
    {
      IsNeedCheckAsyncState state_obj = new IsNeedCheckAsyncState(callback, state);
      state_obj.InnovatorConnector = innovatorServerConnector;
      // The version file is loaded on a background thread, and CompleteIsNeedCheckUpdates then
      // hands this state object, not the inner result, to the caller's callback.
      innovatorServerConnector.BeginLoadVersionFile(this.CompleteIsNeedCheckUpdates, state_obj);

    }

    void CompleteIsNeedCheckUpdates(IAsyncResult ar)
    {
      AsyncStateBase res = ar.AsyncState as AsyncStateBase;
      res.Result = ar;
      res.Callback(res);
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822")]
    public bool EndIsNeedCheckUpdates(IAsyncResult ar)
    {
      IsNeedCheckAsyncState res = ar as IsNeedCheckAsyncState;
      XmlElement element = res.InnovatorConnector.EndLoadVersionFile(res.Result);
      XmlNode latestUpdateTimeElement = element.SelectSingleNode("Update/LatestUpdateTime");
      XmlNode intervalElement = element.SelectSingleNode("Update/Interval");
      // A check is due when either element is missing. Otherwise it is skipped while the stored
      // time plus Interval hours is still ahead of now in UTC. For example, a last update at 08:00
      // with Interval 24 gives false until 08:00 the next day, and an Interval of 0 always gives
      // false.
      if(latestUpdateTimeElement != null && intervalElement != null)
      {
        DateTime latestUpdateTime = DateTime.Parse(latestUpdateTimeElement.InnerText, CultureInfo.InvariantCulture);
        int interval = Int32.Parse(intervalElement.InnerText, CultureInfo.InvariantCulture);
        if(interval == 0 || latestUpdateTime.AddHours(interval) > DateTime.Now.ToUniversalTime())
          return false;
      }

      return true;
    }

    #region members
    /// <summary>
    /// innovatorClientConnector stays null until Initialize runs.
    /// </summary>
    ArasUpdateConnector arasConnector = new ArasUpdateConnector();
    InnovatorServerConnector innovatorServerConnector = new InnovatorServerConnector();
    InnovatorClientConnector innovatorClientConnector;

    /// <summary>
    /// This property is used to identify innovator database
    /// </summary>
    public string InnovatorServerKey
    {
      get
      {
        return innovatorServerConnector.Key;
      }
      set
      {
        innovatorServerConnector.Key = value;
      }
    }

    /// <summary>
    /// This property is used to indentify languages that need to be updated
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1002")]
    public List<string> LanguageCodeList
    {
      get
      {
        return innovatorServerConnector.LanguageCodeList;
      }
    }

    /// <summary>
    /// This property indentifies innovator core version
    /// </summary>
    public Version InnovatorCoreVersion
    {
      get
      {
        return innovatorServerConnector.InnovatorCoreVersion;
      }
      set
      {
        innovatorServerConnector.InnovatorCoreVersion = value;
      }
    }
    #endregion

    #region IDisposable Members

    /// <summary>
    /// Releases both web-service clients; the client connector may still be null if Initialize
    /// never ran.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if(disposing)
      {
        if(arasConnector != null)
        {
          arasConnector.Dispose();
          arasConnector = null;
        }
        if(innovatorClientConnector != null)
        {
          innovatorClientConnector.Dispose();
          innovatorClientConnector = null;
        }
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

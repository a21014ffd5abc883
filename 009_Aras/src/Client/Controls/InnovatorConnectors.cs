/*
 * Talks to the server through an IServerConnection. One action stores the serialized update info,
 * and another loads the version file and returns the Result element found in the SOAP body. The
 * load can run on a background thread through a delegate's BeginInvoke, with
 * LoadVersionFileAsyncState carrying the delegate so the End call can finish it. The connector
 * also holds the key, core version and language list that other code reads before an update check.
 */
using System;
using System.Collections.Generic;
using Aras.IOM;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Aras.Client.Controls
{
  using Aras.Client.Service;

  /// <summary>
  /// Lets the is-check-needed caller reach the server connector when finishing, since its End
  /// method gets only this state object back.
  /// </summary>
  [ComVisible(true)]
  internal class IsNeedCheckAsyncState : AsyncStateBase
  {
    public IsNeedCheckAsyncState(AsyncCallback callback, object state)
      : base(callback, state)
    {
    }

    public IInnovatorServerConnector InnovatorConnector { get; set; }
  }

  internal class LoadVersionFileAsyncState : AsyncStateBase
  {
    public LoadVersionFileAsyncState(AsyncCallback callback, object state)
      : base(callback, state)
    {
    }

    public InnovatorServerConnector.LoadVersionFileHandler Handler { get; set; }
  }

  internal class InnovatorServerConnector : IInnovatorServerConnector
  {
    public IServerConnection Connection { get; set; }

    #region IInnovatorServerConnector Members

    public void StoreToVersionFile(UpdateInfo update_info)
    {
      // Returns without acting when there is no connection or no info, so a failed remote check
      // stores nothing.
      if(Connection == null || update_info == null) return;

      ArasXmlDocument request = new ArasXmlDocument();
      ArasXmlDocument response = new ArasXmlDocument();
      string actionName = "StoreVersionFile";

      // Serializes to XML, then loads only the root element's markup into the request, which
      // leaves out the XML declaration the serializer writes.
      XmlSerializer serializer = new XmlSerializer(typeof(UpdateInfo));
      using(MemoryStream memStream = new MemoryStream())
      {
        serializer.Serialize(memStream, update_info);
        memStream.Seek(0, SeekOrigin.Begin);
        System.Xml.XmlDocument doc = new XmlDocument();
        doc.Load(memStream);

        request.LoadXml(doc.DocumentElement.OuterXml);
      }
      Connection.CallAction(actionName, request, response);
      {
        MSXML2.IXMLDOMNode soapFault = response.SelectSingleNode("*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Fault' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]");
      }
    }

    public XmlElement LoadVersionFile()
    {
      string actionName = "LoadVersionFile";
      ArasXmlDocument request = new ArasXmlDocument();
      ArasXmlDocument response = new ArasXmlDocument();
      // The action takes an empty Item element as its request.
      request.LoadXml("<Item/>");
      Connection.CallAction(actionName, request, response);

      XmlElement result;
      {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(response.OuterXml);
        // Matches Envelope and Body by local name, in the SOAP envelope namespace or in no
        // namespace, and yields the Result child as an XmlElement, or null when it is missing.
        result = doc.SelectSingleNode(
          string.Format(CultureInfo.InvariantCulture,
            "{0}/Result",
            "*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]")
            ) as XmlElement;
      }

      return result;
    }

    public delegate XmlElement LoadVersionFileHandler();

    public void BeginLoadVersionFile(AsyncCallback callback, object state)
    {
      var lvf = new LoadVersionFileHandler(LoadVersionFile);
      LoadVersionFileAsyncState state_obj = new LoadVersionFileAsyncState(callback, state);
      state_obj.Handler = lvf;
      // The inner result goes to CompleteLoadVersionFile, which hands this state object to the
      // caller's callback.
      lvf.BeginInvoke(CompleteLoadVersionFile, state_obj);
    }

    void CompleteLoadVersionFile(IAsyncResult ar)
    {
      AsyncStateBase res = ar.AsyncState as AsyncStateBase;
      res.Result = ar;
      res.Callback(res);
    }

    public XmlElement EndLoadVersionFile(IAsyncResult ar)
    {
      LoadVersionFileAsyncState res = ar as LoadVersionFileAsyncState;
      // Expects the state object passed to the callback; EndInvoke rethrows any exception raised
      // during the load.
      return res.Handler.EndInvoke(res.Result);
    }

    /// <summary>
    /// Defaults are an empty key, version 0.0 and an empty language list.
    /// </summary>
    string key = string.Empty;
    Version version = new Version();
    List<string> languageCodeList = new List<string>();
    #endregion
    #region IInnovatorServerConnector Members

    public string Key
    {
      get
      {
        return key;
      }
      set
      {
        key = value;
      }
    }

    public Version InnovatorCoreVersion
    {
      get
      {
        return version;
      }
      set
      {
        version = value;
      }
    }

    /// <summary>
    /// Returns the live list, so callers change it in place.
    /// </summary>
    public List<string> LanguageCodeList
    {
      get
      {
        return languageCodeList;
      }
    }
    #endregion
  }
}

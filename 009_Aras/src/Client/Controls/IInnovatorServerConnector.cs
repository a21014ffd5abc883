using System;
using Aras.IOM;
using System.Xml;

using Aras.Client.Service;
namespace Aras.Client.Controls
{
  /// <summary>
  /// These interfaces work with Innovator
  /// </summary>
  internal interface IInnovatorServerConnector
  {
    /// <summary>
    /// save version information
    /// </summary>
    void StoreToVersionFile(UpdateInfo update_info);

    /// <summary>
    /// load last update version file
    /// </summary>
    XmlElement LoadVersionFile();

    /// <summary>
    /// Returns nothing. The result is collected by passing the object given to callback into
    /// EndLoadVersionFile.
    /// </summary>
    void BeginLoadVersionFile(AsyncCallback callback, object state);
    XmlElement EndLoadVersionFile(IAsyncResult ar);
  }
}

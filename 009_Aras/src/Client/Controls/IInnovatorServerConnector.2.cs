/*
 * Declares the internal contract for storing and loading a version file over a server connection,
 * synchronously or as a Begin/End pair.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Aras.Client.Service;
using Aras.IOM;

namespace Aras.Client.Controls
{
	internal interface IInnovatorServerConnector
	{
		IServerConnection Connection { get; set; }
		void StoreToVersionFile(UpdateInfo update_info);

		XmlElement LoadVersionFile();

		void BeginLoadVersionFile(AsyncCallback callback, object state);

		XmlElement EndLoadVersionFile(IAsyncResult ar);

		string Key { get; set; }
		
		Version InnovatorCoreVersion { get; set; }
		
		/// <summary>
		/// Get-only, so callers change the list's contents rather than replace it.
		/// </summary>
		List<string> LanguageCodeList { get; }
	}
}

using System.Collections;
using Aras.IOM;

namespace Aras.Client.Controls
{
	/// <summary>
	/// The server connection the editor's IOM uses: it passes every call on to the host's connection object
	/// set as Implementation (here a managed IServerConnection).
	/// </summary>
	internal class ComISConnection : IServerConnection
	{
		private IServerConnection _implementation;

		public object Implementation
		{
			set { _implementation = (IServerConnection)value; }
		}

		public void CallAction(string action, ArasXmlDocument request, ArasXmlDocument response)
		{
			_implementation.CallAction(action, request, response);
		}

		public ArrayList getFileUrls(ArrayList fileIds, UrlType type)
		{
			return _implementation.getFileUrls(fileIds, type);
		}
	}
}

// Replacement for the server object model's connection interface (Aras.IOM), which can't be had here:
// only the members this program calls. Server/InnovatorServer.cs is the in-process stand-in that implements it.
using System.Collections;

namespace Aras.IOM
{
    public interface IServerConnection
    {
        void CallAction(string action, ArasXmlDocument request, ArasXmlDocument response);
        ArrayList getFileUrls(ArrayList fileIds, UrlType type);
    }

    public enum UrlType
    {
        None,
        SecurityToken
    }
}

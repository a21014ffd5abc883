// Stand-in for the PLM server (not rebuilt): implements IServerConnection in process and keeps its state in
// the XML file it is given. Each part's requests are answered in a file of its own beside this one.
using System;
using System.Collections;
using System.Xml;
using Aras.IOM;

namespace Stubs.Server
{
    public partial class InnovatorServer : IServerConnection
    {
        readonly string stateFile;
        public readonly XmlDocument State = new XmlDocument();

        public InnovatorServer(string stateFile)
        {
            this.stateFile = stateFile;
            State.Load(stateFile);
        }

        public void Save()
        {
            State.Save(stateFile);
        }

        /// <summary>A SOAP envelope whose Body holds the answer, as the server replies.</summary>
        static string Envelope(string body)
        {
            return "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body>" + body + "</SOAP-ENV:Body></SOAP-ENV:Envelope>";
        }

        public void CallAction(string action, ArasXmlDocument request, ArasXmlDocument response)
        {
            switch (action)
            {
                case "StoreVersionFile": StoreVersionFile(request, response); break;
                case "LoadVersionFile": LoadVersionFile(request, response); break;
                case "ApplyItem": ApplyItem(request, response); break;
                case "ApplyMethod": ApplyMethod(request, response); break;
                default:
                    throw new NotSupportedException("action " + action);
            }
        }
    }
}

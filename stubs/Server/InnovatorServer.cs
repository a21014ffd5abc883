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

        public void CallAction(string action, ArasXmlDocument request, ArasXmlDocument response)
        {
            switch (action)
            {
                default:
                    throw new NotSupportedException("action " + action);
            }
        }
    }
}

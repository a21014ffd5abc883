// Replacement for the server object model's XML document (Aras.IOM): a System.Xml document whose
// SelectSingleNode and SelectNodes answer the MSXML2 shim, as the callers expect.
using System.Xml;

namespace Aras.IOM
{
    public class ArasXmlDocument : XmlDocument
    {
        public new MSXML2.IXMLDOMNode SelectSingleNode(string xpath)
        {
            return MSXML2.DOMNode.Wrap(base.SelectSingleNode(xpath));
        }

        public new MSXML2.IXMLDOMNodeList SelectNodes(string xpath)
        {
            return new MSXML2.DOMNodeList(base.SelectNodes(xpath));
        }
    }
}

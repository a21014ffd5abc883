// Replacement for the server object model's XML document (Aras.IOM): a System.Xml document whose
// SelectSingleNode answers the MSXML2 node shim, as the callers expect.
using System.Xml;

namespace Aras.IOM
{
    public class ArasXmlDocument : XmlDocument
    {
        public new MSXML2.IXMLDOMNode SelectSingleNode(string xpath)
        {
            return MSXML2.DOMNode.Wrap(base.SelectSingleNode(xpath));
        }
    }
}

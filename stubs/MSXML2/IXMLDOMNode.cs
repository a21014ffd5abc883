// Replacement for the MSXML2 DOM interfaces (a COM library that can't be had here): a managed shim over
// System.Xml with the members this program calls. Each wrapper is live: it changes the node it wraps.
using System.Xml;

namespace MSXML2
{
    public interface IXMLDOMNode
    {
        string OuterXml { get; }
    }

    public class DOMNode : IXMLDOMNode
    {
        public readonly XmlNode Node;

        protected DOMNode(XmlNode node)
        {
            Node = node;
        }

        public static IXMLDOMNode Wrap(XmlNode node)
        {
            return node == null ? null : new DOMNode(node);
        }

        public string OuterXml
        {
            get { return Node.OuterXml; }
        }
    }
}

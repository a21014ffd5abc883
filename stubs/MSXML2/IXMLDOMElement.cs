// Replacement for the MSXML2 element and node-list interfaces (a COM library that can't be had here): a managed
// shim over System.Xml with the members this program calls. DOMElement is live: the host hands one in around its
// own XmlElement and reads its changes back. A node appended from another document is imported first.
using System.Xml;

namespace MSXML2
{
    public interface IXMLDOMElement : IXMLDOMNode
    {
        object GetAttribute(string name);
        void SetAttribute(string name, object value);
        IXMLDOMNode SelectSingleNode(string xpath);
        IXMLDOMNode AppendChild(IXMLDOMNode child);
        IXMLDOMNode RemoveChild(IXMLDOMNode child);
    }

    public interface IXMLDOMNodeList
    {
        int Count { get; }
    }

    public class DOMElement : DOMNode, IXMLDOMElement
    {
        public DOMElement(XmlElement element) : base(element)
        {
        }

        XmlElement Element
        {
            get { return (XmlElement)Node; }
        }

        public object GetAttribute(string name)
        {
            XmlAttribute attribute = Element.GetAttributeNode(name);
            return attribute == null ? null : attribute.Value;
        }

        public void SetAttribute(string name, object value)
        {
            Element.SetAttribute(name, System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
        }

        public IXMLDOMNode SelectSingleNode(string xpath)
        {
            return Wrap(Node.SelectSingleNode(xpath));
        }

        public IXMLDOMNode AppendChild(IXMLDOMNode child)
        {
            XmlNode node = ((DOMNode)child).Node;
            if (node.OwnerDocument != Node.OwnerDocument)
                node = Node.OwnerDocument.ImportNode(node, true);
            return Wrap(Node.AppendChild(node));
        }

        public IXMLDOMNode RemoveChild(IXMLDOMNode child)
        {
            return Wrap(Node.RemoveChild(((DOMNode)child).Node));
        }
    }

    public class DOMNodeList : IXMLDOMNodeList
    {
        readonly XmlNodeList list;

        public DOMNodeList(XmlNodeList list)
        {
            this.list = list;
        }

        public int Count
        {
            get { return list.Count; }
        }
    }
}

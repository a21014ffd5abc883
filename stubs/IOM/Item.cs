// Replacement for the server object model's Item (Aras.IOM), which can't be had here: only the members this
// program calls. An Item is one AML <Item> element, a collection of them or a server error, over one shared
// document. apply() sends the item's AML through the IServerConnection (action "ApplyItem") and reads the
// server's SOAP answer: <Result> with the items found, or a Fault whose faultcode "0" means no items found.
using System.Collections.Generic;
using System.Xml;

namespace Aras.IOM
{
    public class Item
    {
        readonly IServerConnection connection;
        ArasXmlDocument document = new ArasXmlDocument();
        List<XmlElement> items = new List<XmlElement>();
        XmlNode fault;

        internal Item(IServerConnection connection, string itemTypeName, string action)
        {
            this.connection = connection;
            document.LoadXml("<AML><Item/></AML>");
            items.Add((XmlElement)document.DocumentElement.FirstChild);
            if (itemTypeName != null)
            {
                items[0].SetAttribute("type", itemTypeName);
                items[0].SetAttribute("action", action);
            }
        }

        Item(IServerConnection connection, ArasXmlDocument document, IEnumerable<XmlElement> items)
        {
            this.connection = connection;
            this.document = document;
            this.items.AddRange(items);
        }

        /// <summary>The item (or error) the server answered in its SOAP response.</summary>
        internal static Item FromResponse(IServerConnection connection, ArasXmlDocument response)
        {
            XmlNode fault = ((XmlDocument)response).SelectSingleNode("//*[local-name()='Fault']");
            XmlNode result = ((XmlDocument)response).SelectSingleNode("//*[local-name()='Body']/*[local-name()='Result']");
            Item item = new Item(connection, new ArasXmlDocument(), new XmlElement[0]);
            if (fault != null || result == null)
            {
                item.document.LoadXml(fault != null ? fault.OuterXml : "<Fault><faultcode>1</faultcode><faultstring>no Result</faultstring></Fault>");
                item.fault = item.document.DocumentElement;
                return item;
            }
            item.document.LoadXml(result.OuterXml);
            item.items.AddRange(Children(item.document.DocumentElement, "Item"));
            return item;
        }

        static IEnumerable<XmlElement> Children(XmlNode parent, string xpath)
        {
            foreach (XmlNode node in parent.SelectNodes(xpath))
                yield return (XmlElement)node;
        }

        XmlElement Node
        {
            get { return items.Count == 1 ? items[0] : null; }
        }

        public MSXML2.IXMLDOMElement node
        {
            get { return Node == null ? null : new MSXML2.DOMElement(Node); }
        }

        public ArasXmlDocument dom
        {
            get { return document; }
        }

        public void loadAML(string aml)
        {
            document.LoadXml(aml);
            items.Clear();
            items.AddRange(document.DocumentElement.Name == "Item" ? new[] { document.DocumentElement } : Children(document.DocumentElement, "Item"));
        }

        public Item apply()
        {
            ArasXmlDocument request = new ArasXmlDocument();
            request.LoadXml(Node.OuterXml);
            ArasXmlDocument response = new ArasXmlDocument();
            connection.CallAction("ApplyItem", request, response);
            return FromResponse(connection, response);
        }

        public bool isError()
        {
            return fault != null;
        }

        public string getErrorCode()
        {
            return fault == null ? null : fault.SelectSingleNode("*[local-name()='faultcode']").InnerText;
        }

        public string getErrorDetail()
        {
            return fault == null ? null : fault.SelectSingleNode("*[local-name()='faultstring']").InnerText;
        }

        public void setAttribute(string name, string value)
        {
            Node.SetAttribute(name, value);
        }

        public string getID()
        {
            return Node.GetAttribute("id");
        }

        public string getType()
        {
            return Node.GetAttribute("type");
        }

        public string getAction()
        {
            return Node.GetAttribute("action");
        }

        XmlElement Property(string name, bool create)
        {
            XmlElement property = Node[name];
            if (property == null && create)
                property = (XmlElement)Node.AppendChild(document.CreateElement(name));
            return property;
        }

        /// <summary>A null value is sent as an empty property marked is_null="1", as AML does.</summary>
        public void setProperty(string name, string value)
        {
            XmlElement property = Property(name, true);
            property.RemoveAll();
            if (value == null)
                property.SetAttribute("is_null", "1");
            else
                property.InnerText = value;
        }

        public string getProperty(string name)
        {
            return getProperty(name, null);
        }

        public string getProperty(string name, string defaultValue)
        {
            XmlElement property = Property(name, false);
            return property == null || property.HasAttribute("is_null") ? defaultValue : property.InnerText;
        }

        public string getPropertyAttribute(string propertyName, string attributeName)
        {
            XmlElement property = Property(propertyName, false);
            return property == null || !property.HasAttribute(attributeName) ? null : property.GetAttribute(attributeName);
        }

        public void setPropertyItem(string name, Item value)
        {
            XmlElement property = Property(name, true);
            property.RemoveAll();
            property.AppendChild(Own(value.Node));
        }

        /// <summary>Null when the property holds a plain id rather than an item.</summary>
        public Item getPropertyItem(string name)
        {
            XmlElement property = Property(name, false);
            XmlElement item = property == null ? null : property["Item"];
            return item == null ? null : new Item(connection, document, new[] { item });
        }

        XmlNode Own(XmlNode node)
        {
            return node.OwnerDocument == document ? node : document.ImportNode(node, true);
        }

        public void addRelationship(Item item)
        {
            XmlElement relationships = Property("Relationships", true);
            relationships.AppendChild(Own(item.Node));
        }

        public Item getRelationships(string itemTypeName)
        {
            XmlElement relationships = Property("Relationships", false);
            return new Item(connection, document, relationships == null ? new XmlElement[0] : Children(relationships, "Item[@type='" + itemTypeName + "']"));
        }

        public int getItemCount()
        {
            return isError() ? -1 : items.Count;
        }

        public Item getItemByIndex(int index)
        {
            return new Item(connection, document, new[] { items[index] });
        }

        /// <summary>Appending to a single item makes a collection whose item 0 is that item.</summary>
        public void appendItem(Item item)
        {
            foreach (XmlElement element in item.items)
                items.Add((XmlElement)items[items.Count - 1].ParentNode.AppendChild(Own(element)));
        }

        public void removeItem(Item item)
        {
            XmlElement element = item.Node;
            items.Remove(element);
            element.ParentNode.RemoveChild(element);
        }
    }
}

// Stand-in for the PLM server's item requests and the method VerifyWSConfiguration (the server is not rebuilt).
// "ApplyItem" answers an AML get from the items in the state file: matched by id and property values (a property
// may hold a nested get, matched by the ids it finds), with the properties in "select" and the relationships asked
// for; no match is the fault "0". "ApplyMethod" VerifyWSConfiguration compares a WSConfiguration's types,
// properties and links with the item types, properties and relationship types the state holds and reports each
// difference with its ErrorCode in a <Result>.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.Client.Controls.error_list;
using Aras.IOM;

namespace Stubs.Server
{
    public partial class InnovatorServer
    {
        void ApplyItem(ArasXmlDocument request, ArasXmlDocument response)
        {
            XmlElement query = request.DocumentElement;
            // Only get is answered here: add, update, delete or any other action gets fault 1,
            // whereas the Aras Innovator server carries such actions out.
            if (query.GetAttribute("action") != "get")
            {
                response.LoadXml(SoapFault("1", "action " + query.GetAttribute("action") + " is not supported"));
                return;
            }
            XmlDocument result = new XmlDocument();
            result.AppendChild(result.CreateElement("Result"));
            lock (State)
            {
                foreach (XmlElement item in Find(State.SelectNodes("//Item"), query))
                    result.DocumentElement.AppendChild(Answer(result, item, query));
            }
            response.LoadXml(result.DocumentElement.HasChildNodes ? Envelope(result.DocumentElement.OuterXml)
                : SoapFault("0", "No items of type " + query.GetAttribute("type") + " found."));
        }

        static IEnumerable<XmlElement> Find(XmlNodeList candidates, XmlElement query)
        {
            return candidates.OfType<XmlElement>().Where(item => item.GetAttribute("type") == query.GetAttribute("type") && Matches(item, query));
        }

        static bool Matches(XmlElement item, XmlElement query)
        {
            if (query.HasAttribute("id") && query.GetAttribute("id") != item.GetAttribute("id"))
                return false;
            // Each property criterion must equal the stored text exactly, or for a nested Item
            // criterion, find an item whose id is the stored value. Condition attributes such as
            // like or in, which the Aras server honours, are ignored here. A property the item
            // lacks fails any criterion on it.
            foreach (XmlElement criterion in query.ChildNodes.OfType<XmlElement>().Where(e => e.Name != "Relationships"))
            {
                string value = Value(item, criterion.Name);
                XmlElement nested = criterion["Item"];
                if (nested != null ? !Find(item.OwnerDocument.SelectNodes("//Item"), nested).Any(found => found.GetAttribute("id") == value)
                    : criterion.InnerText != value)
                    return false;
            }
            return true;
        }

        static string Value(XmlElement item, string name)
        {
            return name == "id" ? item.GetAttribute("id") : item[name] == null ? null : item[name].InnerText;
        }

        /// <summary>A copy of the item with its id, the selected properties and the relationships asked for.</summary>
        static XmlElement Answer(XmlDocument result, XmlElement item, XmlElement query)
        {
            XmlElement answer = result.CreateElement("Item");
            answer.SetAttribute("type", item.GetAttribute("type"));
            answer.SetAttribute("id", item.GetAttribute("id"));
            answer.AppendChild(result.CreateElement("id")).InnerText = item.GetAttribute("id");
            // A nested select such as created_by_id(first_name) keeps only the property name, so
            // the linked item is not expanded as the Aras server would expand it. An absent or
            // empty select gives no names and so returns every property.
            string[] select = query.GetAttribute("select").Split(',').Select(s => s.Split('(')[0].Trim()).Where(s => s.Length > 0).ToArray();
            foreach (XmlElement property in item.ChildNodes.OfType<XmlElement>())
                if (property.Name != "Relationships" && property.Name != "id" && (select.Length == 0 || select.Contains(property.Name)))
                    answer.AppendChild(result.ImportNode(property, true));
            XmlElement relationships = query["Relationships"];
            if (relationships != null && item["Relationships"] != null)
            {
                XmlElement answered = (XmlElement)answer.AppendChild(result.CreateElement("Relationships"));
                foreach (XmlElement subQuery in relationships.ChildNodes.OfType<XmlElement>())
                    foreach (XmlElement related in Find(item["Relationships"].ChildNodes, subQuery))
                        answered.AppendChild(Answer(result, related, subQuery));
            }
            return answer;
        }

        void ApplyMethod(ArasXmlDocument request, ArasXmlDocument response)
        {
            XmlElement method = request.DocumentElement;
            XmlElement wsc;
            lock (State)
            {
                wsc = method.GetAttribute("action") != "VerifyWSConfiguration" ? null : State.SelectNodes("//Item[@type='WSConfiguration']").Cast<XmlElement>()
                    .FirstOrDefault(item => Value(item, "name") == ((XmlElement)method.SelectSingleNode("WSConfiguration")).GetAttribute("name"));
                if (wsc == null)
                {
                    response.LoadXml(SoapFault("1", "no such method or WSConfiguration"));
                    return;
                }
                response.LoadXml(Envelope(VerifyWSConfiguration(wsc).OuterXml));
            }
        }

        XmlElement ItemNamed(string type, string name)
        {
            return State.SelectNodes("//Item[@type='" + type + "']").Cast<XmlElement>().FirstOrDefault(item => Value(item, "name") == name);
        }

        static XmlElement[] Rows(XmlElement item, string type)
        {
            return item["Relationships"] == null ? new XmlElement[0] : item["Relationships"].ChildNodes.OfType<XmlElement>().Where(row => row.GetAttribute("type") == type).ToArray();
        }

        XmlDocument VerifyWSConfiguration(XmlElement wsc)
        {
            XmlDocument result = new XmlDocument();
            result.AppendChild(result.CreateElement("Result"));
            XmlElement[] types = Rows(wsc, "WSType");
            foreach (XmlElement type in types)
            {
                string typeName = Value(type, "type_name");
                XmlElement itemType = ItemNamed("ItemType", typeName);
                if (itemType == null)
                {
                    Error(result, typeName, null, ErrorCode.NotExists, "", "");
                    continue;
                }
                XmlElement[] properties = Rows(itemType, "Property");
                foreach (XmlElement configured in Rows(type, "WSTypeProperty"))
                {
                    string propertyName = Value(configured, "property_name");
                    XmlElement property = properties.FirstOrDefault(p => Value(p, "name") == propertyName);
                    if (property == null)
                        Error(result, typeName, propertyName, ErrorCode.NotExists, "", "");
                    else if (Value(property, "data_type") != Value(configured, "property_real_type"))
                        Error(result, typeName, propertyName, ErrorCode.DifferentType, Value(property, "data_type"), Value(configured, "property_real_type"));
                    else if (Value(property, "data_type") == "item" && property["data_source"].GetAttribute("name") != Value(configured, "property_type"))
                        Error(result, typeName, propertyName, ErrorCode.DifferentDataSource, property["data_source"].GetAttribute("name"), Value(configured, "property_type"));
                }
                foreach (XmlElement link in Rows(type, "WSTypeAssociate"))
                {
                    XmlElement relatedRow = types.FirstOrDefault(t => t.GetAttribute("id") == Value(link, "related_id"));
                    string related = relatedRow == null ? "" : Value(relatedRow, "type_name");
                    string ptiName = Value(link, "ptiname");
                    if (!string.IsNullOrEmpty(ptiName))
                    {
                        XmlElement property = properties.FirstOrDefault(p => Value(p, "name") == ptiName);
                        string dataSource = property == null || property["data_source"] == null ? "" : property["data_source"].GetAttribute("name");
                        if (dataSource != related)
                            Error(result, typeName, ptiName, ErrorCode.HasDifferentRelated, dataSource, related);
                        continue;
                    }
                    XmlElement relationshipType = ItemNamed("RelationshipType", related);
                    XmlElement source = relationshipType == null ? null : State.SelectNodes("//Item[@type='ItemType']").Cast<XmlElement>()
                        .FirstOrDefault(item => item.GetAttribute("id") == Value(relationshipType, "source_id"));
                    if (source != itemType)
                        Error(result, related, null, ErrorCode.HasDifferentSource, typeName, source == null ? "" : Value(source, "name"));
                }
            }
            return result;
        }

        /// <summary>Adds &lt;error code expected current/&gt; under the type's element, or under its property's.</summary>
        static void Error(XmlDocument result, string typeName, string propertyName, ErrorCode code, string expected, string current)
        {
            XmlElement parent = Child(result.DocumentElement, "type", typeName);
            if (propertyName != null)
                parent = Child(parent, "property", propertyName);
            XmlElement error = (XmlElement)parent.AppendChild(result.CreateElement("error"));
            error.SetAttribute("code", ((int)code).ToString(CultureInfo.InvariantCulture));
            error.SetAttribute("expected", expected);
            error.SetAttribute("current", current);
        }

        static XmlElement Child(XmlElement parent, string name, string nameAttribute)
        {
            XmlElement child = parent.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == name && e.GetAttribute("name") == nameAttribute);
            if (child == null)
            {
                child = (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name));
                child.SetAttribute("name", nameAttribute);
            }
            return child;
        }

        static string SoapFault(string code, string text)
        {
            return Envelope("<SOAP-ENV:Fault><faultcode>" + code + "</faultcode><faultstring>" + System.Security.SecurityElement.Escape(text) + "</faultstring></SOAP-ENV:Fault>");
        }
    }
}

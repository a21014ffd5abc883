/*
 * Describes one property of a WSTypeProperty item: the property's name, its raw data type, an
 * alias and a resolved type. A new instance can be built from a PropertyInfo, which gets a fresh
 * id from the server and resolves the type through PropertyMap. An instance can also be read back
 * from an existing item with IOM_FromItem. IOM_ToItem writes it out as an "add" item.
 * MyIomFactory.Init must run first, because both the new id and the foreign lookups go through its
 * shared connection.
 */
using System;
using Aras.IOM;
using System.Globalization;

namespace Aras.Client.Controls
{
    internal class WSTypeProperty : PropertyInfo
    {
        private const string ITName = "WSTypeProperty";
        public string Alias
        {
            get{ return this._alias;}
            set{ this._alias = value;}
        }
        private string _alias = "";

        private string _resolved_type = "";

        /// <summary>
        /// Resolution happens here only, and it may query the server if the type is "foreign".
        /// </summary>
        public WSTypeProperty(PropertyInfo propertyInfo) : base(propertyInfo.Name, propertyInfo.Type, propertyInfo.DataSource)
        {
            this.m_id = MyIomFactory.CreateInnovator().getNewID();
            this._resolved_type = PropertyMap.Resolve(propertyInfo);
        }

        WSTypeProperty(
            string id,
            string name, 
            string type,
            string resolved_type,
            string alias,
            string data_souce
        ):base(name, type, data_souce)
        {
            this.m_id = id;
            this._alias = alias;
            this._resolved_type = resolved_type;
        }

        public static WSTypeProperty IOM_FromItem(Aras.IOM.Item item)
        {
            if(item == null)
                throw new System.ArgumentNullException("item");
            
            if(item.isError())
                throw new System.ArgumentException("Must be valid WSTypeProperty", "item");

            if(item.getType() != ITName){
                throw new System.ArgumentException("Must be WSTypeProperty", "item");
            }

            // The item's property_real_type holds the raw type and property_type holds the
            // resolved type, so the two land in different fields.
            return new WSTypeProperty(
                item.getID(),
                item.getProperty("property_name"),
                item.getProperty("property_real_type"),
                item.getProperty("property_type"),
                item.getProperty("alias"),
                item.getPropertyAttribute("data_source", "name")
            );
        }

        public Aras.IOM.Item IOM_ToItem()
        {
            // Writes the same field names that IOM_FromItem reads, except data_source, which is
            // not set here.
            Aras.IOM.Item item = MyIomFactory.CreateItem(ITName, "add");
            item.setAttribute("id", this.m_id);
            item.setProperty("alias", this._alias);
            item.setProperty("property_name", this.m_name);
            item.setProperty("property_real_type", this.m_type);
            item.setProperty("property_type", this._resolved_type);
            return item;
        }

        private class PropertyMap
        {
            private PropertyMap()
            {
            }

            /// <summary>
            /// Uses the Id of a "foreign" property to load the property it points to, then maps
            /// that property's type instead of "foreign".
            /// </summary>
            public static string Resolve(PropertyInfo propertyInfo)
            {
                PropertyInfo pi = propertyInfo;
                if(propertyInfo.Type == "foreign")
                {
                    pi = ResolveForeignType(propertyInfo.Id);
                }
                return ResolveMap(pi);
            }

            private static string ResolveMap(PropertyInfo propertyInfo)
            {
                // Types with no case pass through unchanged. For example, "ml_string" becomes
                // "string", an "item" property whose data source is Part becomes "Part", and
                // "integer" stays "integer".
                string result = propertyInfo.Type;
                switch(result)
                {
                    case "list":
                    case "image":
                    case "md5":
                    case "filter list":
                    case "color list":
                    case "federated":
                    case "formatted text":
                    case "ml_string":
                    case "color":
                    case "sequence":
                        result = "string";
                        break;
                    case "item":
                        result = propertyInfo.DataSource;
                        break;
                }
                return result;
            }

            private static PropertyInfo ResolveForeignType(string propId)
            {
                CultureInfo ci = CultureInfo.InvariantCulture;
                string aml_template = "<Item type=\"Property\" action=\"get\" id=\"{0}\"/>";
                // The id is XML-escaped before it is placed in the id attribute of the get
                // request.
                string aml = string.Format(ci, aml_template, System.Security.SecurityElement.Escape(propId));
                Item prop = MyIomFactory.CreateItem("", "");
                prop.loadAML(aml);
                Item result = prop.apply();
                if(result.isError())
                {
                    throw new InnovatorServerException(result.getErrorDetail());
                }
                PropertyInfo property = PropertyInfo.IOM_FromItem(result);
                string foreignId = result.getProperty("foreign_property");
                if(property.Type != "foreign")
                {
                    return property;
                }
                else
                {
                    // The target is itself "foreign", so the chain is followed through
                    // foreign_property, with one server request per step.
                    return ResolveForeignType(foreignId);
                }
            }
        }
    }
}

/*
 * Holds the name, data type, data source and id of a server Property item. Instances come from
 * IOM_FromItem or from a subclass, since both constructors are protected. The data source can be
 * changed after construction, but the other values are read-only.
 */
using System;

namespace Aras.Client.Controls
{

    internal class PropertyInfo
    {
        protected string m_name;
        protected string m_type;
        protected string m_data_source;
        /// <summary>
        /// Starts as "" so the three-argument constructor, which never sets it, leaves Id empty
        /// rather than null.
        /// </summary>
        protected string m_id = "";

        protected PropertyInfo(
            string id,
            string name, 
            string type,
            string data_source
        )
        {
            this.m_id = id;
            this.m_name = name;
            this.m_type = type;
            this.m_data_source = data_source;
        }
        
        protected PropertyInfo(
            string name, 
            string type,
            string data_source
        )
        {
            this.m_name = name;
            this.m_type = type;
            this.m_data_source = data_source;
        }


        public string Name
        {
            get{ return this.m_name;}
        }
        public string DataSource
        {
            get{ return this.m_data_source;}
            set{ this.m_data_source = value;}
        }
        public string Id
        {
            get{ return this.m_id;}
        }
        public string Type
        {
            get{ return this.m_type;}
        }


        /// <summary>
        /// Throws on a null item, an error item, or an item whose type is not "Property". Otherwise
        /// it reads id, name and data_type, and takes the data source from the "name" attribute of
        /// data_source.
        /// </summary>
        public static PropertyInfo IOM_FromItem(Aras.IOM.Item property){
            if(property == null)
                throw new System.ArgumentNullException("property");
            
            if(property.isError())
                throw new System.ArgumentException("Must be valid Property", "property");
            
            if(property.getType() != "Property"){
                throw new System.ArgumentException("Must be Property", "property");
            }

            return new PropertyInfo(
                property.getProperty("id"),
                property.getProperty("name"),
                property.getProperty("data_type"),
                property.getPropertyAttribute("data_source", "name")
            );
        }
    }
}

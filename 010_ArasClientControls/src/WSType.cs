/*
 * Models one entry of a WS configuration built on an item type: its id, alias, expand and
 * top-level flags, plus lists of associated types, PTI types keyed by property name, actions and
 * selected properties. The public constructor takes a fresh id and seeds the property list with
 * "id", while IOM_FromItem rebuilds an entry from a stored WSType item or reuses one cached by id
 * in the configuration. On a relationship type, adding associated types also selects the
 * related_id property and removing one drops it, and dropping a property also removes the matching
 * PTI type and hands its WSType to the configuration for garbage removal. IOM_ToItem,
 * IOM_GetSkipItem and IOM_DeleteItem turn the entry into add, skip or delete requests.
 */
#region using

using System;
using System.Collections;
using System.Globalization;
using Aras.IOM;

#endregion

namespace Aras.Client.Controls
{
    internal class WSType : ItemTypeInfo
    {
        #region Fields

        /// <summary>
        /// Stays empty unless set through Alias or read from a stored item's alias property.
        /// </summary>
        private string _alias = "";
        /// <summary>
        /// These four lists start empty; each public view copies one into a new typed array, so
        /// changing a returned array does not change the list.
        /// </summary>
        private ArrayList _associatedTypes = new ArrayList(0);
        private ArrayList _associatedPTITypes = new ArrayList(0);
        private ArrayList _actions = new ArrayList(0);
        private ArrayList _properties = new ArrayList(0);
        private bool _doExpand;
        /// <summary>
        /// Backs IsInTree and is written out as the is_top property.
        /// </summary>
        private bool _isTop;
        /// <summary>
        /// Only stored and returned through IsValid; nothing else in this class reads it.
        /// </summary>
        private bool _isValid = true;
        private string m_id; //id of WSType item.
        /// <summary>
        /// Can be null when IOM_FromItem is called without a configuration; WSTypeProperty_Add and
        /// WSTypeProperty_Remove call into it.
        /// </summary>
        private WSConfiguration _wsConfiguration;
        #endregion Fields

        #region Properties

        internal bool IsValid
        {
            get
            {
                return _isValid;
            }

            set
            {
                _isValid = value;
            }
        }
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Only the item type name goes to the base; a new id is requested from a fresh Innovator
        /// instance, and the id property is selected before any other.
        /// </summary>
        internal WSType(WSConfiguration wsConfiguration,
                        ItemTypeInfo itemTypeInfo, bool doExpand, bool IsInTree) :
            base(itemTypeInfo.Name)
        {
            _wsConfiguration = wsConfiguration;
            m_id = MyIomFactory.CreateInnovator().getNewID();
            _doExpand = doExpand;
            _isTop = IsInTree;

            WSTypePropertyID_Add();
        }

        /// <summary>
        /// Used by IOM_FromItem: keeps the stored id and starts with an empty property list, since
        /// the "id" property is not seeded here.
        /// </summary>
        private WSType(WSConfiguration wsConfiguration, string wsTypeId, string innovatorTypeName, string alias, bool doExpand, bool IsInTree)
            : base(innovatorTypeName)
        {
            _wsConfiguration = wsConfiguration;
            m_id = wsTypeId;
            _alias = alias;
            _doExpand = doExpand;
            _isTop = IsInTree;
        }
        #endregion Constructors

        #region Type Methods

        /// <summary>
        /// Adds only when no entry has the same name ignoring case, so a second call with the same
        /// name and another type keeps the first pairing.
        /// </summary>
        internal void AssociatedPTIType_Add(string name, WSType type)
        {
            PTIType ptiType = AssociatedPTIType_Get(name);
            if (ptiType == null)
            {
                _associatedPTITypes.Add(new PTIType(name, type));
            }
        }

        /// <summary>
        /// Returns at once when the property has no data source; otherwise, when no PTI entry is
        /// found under the property name and the configuration has no WSType for that name, it asks
        /// the configuration to add one for the data source item type, passing this entry and both
        /// flags as false.
        /// </summary>
        internal void AssociatedPTIType_Add(PropertyInfo propertyInfo)
        {
            if (String.IsNullOrEmpty(propertyInfo.DataSource))
            {
                return;
            }

            var ptiType = AssociatedPTIType_Get(propertyInfo.Name);
            if (ptiType == null)//it is not added yet
            {
                var wsType = _wsConfiguration.WSType_GetByItemTypeName(propertyInfo.Name);
                if (wsType == null)//not defined yet
                {
                    wsType = _wsConfiguration.WSType_Add
                        (this, propertyInfo.Name, 
                         new ItemTypeInfo(propertyInfo.DataSource), false, false);
                }
            }

        }


        /// <summary>
        /// The match is by item type name through AssociatedType_Get; for a relationship type each
        /// new association asks for related_id, but WSTypeProperty_Add skips duplicates, so only
        /// the first adds it.
        /// </summary>
        internal void AssociatedType_Add(WSType type)
        {
            if (_associatedTypes == null)
            {
                _associatedTypes = new ArrayList(0);
            }

            WSType cachedType = AssociatedType_Get(type);
            if (cachedType == null)
            {
                if (IsRelationshipType)
                {
                    PropertyInfo propertyInfo = GetPropertyInfoByName("related_id");
                    WSTypeProperty_Add(propertyInfo);
                }
                _associatedTypes.Add(type);
            }
        }

        /// <summary>
        /// When this relationship type exists, related_id is dropped on every removal, which also
        /// removes any PTI type named related_id through WSTypeProperty_Remove.
        /// </summary>
        internal void AssociatedType_Remove(WSType type)
        {
            if (_associatedTypes == null)
            {
                return;
            }

            _associatedTypes.Remove(type);
            if (IsExists && IsRelationshipType)
            {
                WSTypeProperty_Remove("related_id");
            }
        }

        // Remove associated PTI type from its own collection
        internal PTIType AssociatedPTIType_Remove(string name)
        {
            // When no PTI type matches, nothing is removed and null is returned.
            var ptiType = AssociatedPTIType_Get(name);
            _associatedPTITypes.Remove(ptiType);
            return ptiType;
        }

        internal PTIType[] AssociatedPTITypesMap
        {
            get
            {
                return (PTIType[])_associatedPTITypes.ToArray(typeof(PTIType));
            }
        }

        internal WSType[] AssociatedTypes
        {
            get
            {
                return (WSType[])(_associatedTypes.ToArray(typeof(WSType)));
            }
        }

        internal WSType[] InvalidAssociatedTypes
        {
            get
            {
                // Collects associated types whose IsExists is false, keeping their list order.
                var associatedTypes = AssociatedTypes;
                var invalidTypes = new ArrayList();
                foreach (WSType type in associatedTypes)
                {
                    if (type.IsExists == false)
                    {
                        invalidTypes.Add(type);
                    }
                }

                return (WSType[]) invalidTypes.ToArray(typeof (WSType));
            }
        }

        /// <summary>
        /// Builds an add request carrying this id, name, alias and both flags as "1" or "0", then
        /// one relationship per action followed by one per property, in list order.
        /// </summary>
        internal Item IOM_ToItem()
        {
            Item wsType = MyIomFactory.CreateItem("WSType", "add");

            wsType.setAttribute("id", Id);
            wsType.setProperty("type_name", Name);
            wsType.setProperty("alias", Alias);
            wsType.setProperty("expand", DoExpand ? "1" : "0");
            wsType.setProperty("is_top", IsInTree ? "1" : "0");

            WSTypeAction[] actions = Actions;
            for (int i = 0; i < actions.Length; i++)
            {
                wsType.addRelationship(actions[i].IOM_ToItem());
            }

            WSTypeProperty[] properties = Properties;
            for (int i = 0; i < properties.Length; i++)
            {
                wsType.addRelationship(properties[i].IOM_ToItem());
            }

            return wsType;
        }

        internal WSTypeProperty[] Properties
        {
            get
            {
                return (WSTypeProperty[])_properties.ToArray(typeof(WSTypeProperty));
            }
        }


        internal string Alias
        {
            get
            {
                return _alias;
            }
            set
            {
                _alias = value;
            }
        }

        internal string Id
        {
            get
            {
                return m_id;
            }
        }

        internal bool IsInTree
        {
            get
            {
                return _isTop;
            }
            set
            {
                _isTop = value;
            }

        }

        public bool DoExpand
        {
            get { return _doExpand; }
            set
            {
                _doExpand = value;
            }
        }

        /// <summary>
        /// Compares names exactly, so unlike the other lookups here the match is case-sensitive;
        /// returns the first match or null.
        /// </summary>
        internal WSType AssociatedType_Get(ItemTypeInfo itemTypeInfo)
        {
            var types = AssociatedTypes;
            WSType type = null;
            for (int i = 0; i < types.Length; i++)
            {
                if (types[i].Name == itemTypeInfo.Name)
                {
                    type = types[i];
                    break;
                }
            }
            return type;
        }

        /// <summary>
        /// Compares in invariant upper case, so "Owned_By" finds an entry stored as "OWNED_BY";
        /// returns null when nothing matches.
        /// </summary>
        internal PTIType AssociatedPTIType_Get(string name)
        {
            PTIType[] associatedPTIs = AssociatedPTITypesMap;
            name = name.ToUpper(CultureInfo.InvariantCulture);
            for (int i = 0; i < associatedPTIs.Length; i++)
            {
                if (associatedPTIs[i].ptiName.ToUpper(CultureInfo.InvariantCulture) == name)
                {
                    return associatedPTIs[i];
                }
            }

            return null;
        }

        // Returns the cached type when present, otherwise creates a new one.
        internal static WSType IOM_FromItem(WSConfiguration wsConfiguration, Item wsType)
        {
            // Null, error or non-WSType items throw. A missing expand reads as "0" and a missing
            // is_top as "1", and only an exact "1" counts as true. With a configuration, an entry
            // cached under the same id is returned as is; otherwise a new entry is built, and it
            // is not registered in the configuration here.
            if (wsType == null)
            {
                throw new ArgumentNullException("wsType");
            }
            if (wsType.isError())
            {
                throw new ArgumentException("Must be valid WSType", "wsType");
            }
            if (wsType.getType() != "WSType")
            {
                throw new ArgumentException("Must be WSType", "wsType");
            }
            string expand = wsType.getProperty("expand", "0");
            string isTop = wsType.getProperty("is_top", "1");
            string wsTypeId = wsType.getID();

            if (wsConfiguration == null)
            {
                return new WSType(wsConfiguration, wsTypeId, wsType.getProperty("type_name"), wsType.getProperty("alias"), expand == "1", isTop == "1");
            }
            WSType wstTypeFromCache = wsConfiguration.WSType_GetById(wsTypeId);
            if (wstTypeFromCache == null)
            {
                wstTypeFromCache = new WSType(wsConfiguration, wsTypeId, wsType.getProperty("type_name"), wsType.getProperty("alias"), expand == "1", isTop == "1");
                return wstTypeFromCache;
            }

            return wstTypeFromCache;
        }

        internal Item IOM_GetSkipItem()
        {
            // A skip request carries only the type name and id, with no actions or properties.
            Item wsType = MyIomFactory.CreateItem("WSType", "skip");
            wsType.setProperty("type_name", Name);
            wsType.setAttribute("id", Id);
            return wsType;
        }

        internal Item IOM_DeleteItem()
        {
            // Uses m_id, the same value Id returns.
            Item wsType = MyIomFactory.CreateItem("WSType", "delete");
            wsType.setProperty("type_name", Name);
            wsType.setAttribute("id", m_id);
            return wsType;
        }

        #endregion

        #region Actions

        public WSTypeAction[] Actions
        {
            get
            {
                return (WSTypeAction[])_actions.ToArray(typeof(WSTypeAction));
            }
        }

        /// <summary>
        /// Looks up by the new action's Name first, then by its Custom_action_name; if either
        /// matches, the existing action is returned and the argument is dropped, else the argument
        /// itself is added and returned.
        /// </summary>
        internal WSTypeAction WSTypeAction_Add(WSTypeAction action)
        {
            WSTypeAction wsAction = WSTypeAction_GetByName(action.Name);
            if (wsAction == null)
            {
                wsAction = WSTypeAction_GetByCustomName(action.Custom_action_name);
            }
            if (wsAction == null)
            {
                _actions.Add(action);
                return action;
            }
            return wsAction;
        }

        /// <summary>
        /// The single string is checked against both Name and Custom_action_name, so a custom name
        /// that is already present also blocks creation; only when both lookups fail is
        /// WSTypeAction.Create called and its result added.
        /// </summary>
        internal WSTypeAction WSTypeAction_Add(string name)
        {
            WSTypeAction wsAction = WSTypeAction_GetByName(name);
            if (wsAction == null)
            {
                wsAction = WSTypeAction_GetByCustomName(name);
            }
            if (wsAction == null)
            {
                wsAction = WSTypeAction.Create(name);
                _actions.Add(wsAction);
            }
            return wsAction;
        }



        #endregion

        #region Properties

        /// <summary>
        /// Called only from the public constructor, so "id" is the first property of a newly made
        /// entry.
        /// </summary>
        private void WSTypePropertyID_Add()
        {
            PropertyInfo propertyInfo = GetPropertyInfoByName("id");
            _properties.Add(new WSTypeProperty(propertyInfo));
        }

        /// <summary>
        /// Returns true only when a new property was added. After adding, if the configuration
        /// already holds a WSType for the property's data source, the property is also routed to
        /// AssociatedPTIType_Add.
        /// </summary>
        internal bool WSTypeProperty_Add(PropertyInfo propertyInfo)
        {
            WSTypeProperty wsProperty = WSTypeProperty_GetByName(propertyInfo.Name);
            if (wsProperty == null)
            {
                _properties.Add(new WSTypeProperty(propertyInfo));
                //recursive types
                if (_wsConfiguration.WSType_GetByItemTypeName(propertyInfo.DataSource) != null)
                {
                    AssociatedPTIType_Add(propertyInfo);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds the given instance unless a property with the same name ignoring case is present;
        /// no PTI handling happens on this path.
        /// </summary>
        internal bool WSTypeProperty_Add(WSTypeProperty property)
        {
            WSTypeProperty wsProperty = WSTypeProperty_GetByName(property.Name);
            if (wsProperty == null)
            {
                _properties.Add(property);
                return true;
            }
            return false;
        }



        /// <summary>
        /// Does nothing when no property has that name; otherwise the PTI type under the same name
        /// is removed too, and its WSType is passed in a one-element list to
        /// RemoveGarbageTypesFromWSConfiguration.
        /// </summary>
        internal void WSTypeProperty_Remove(string name)
        {
            WSTypeProperty wsProperty = WSTypeProperty_GetByName(name);
            if (wsProperty != null)
            {
                _properties.Remove(wsProperty);

                //delete corresponding PTIType
                var deletingPTIType = AssociatedPTIType_Remove(name);
                if (deletingPTIType != null)
                {
                    var types = new ArrayList();
                    types.Add(deletingPTIType.wstype);
                    _wsConfiguration.RemoveGarbageTypesFromWSConfiguration(types);
                }
            }
        }

        /// <summary>
        /// A null name returns null; otherwise the first property whose name matches ignoring case
        /// is returned.
        /// </summary>
        internal WSTypeProperty WSTypeProperty_GetByName(string name)
        {
            if (name == null)
            {
                return null;
            }
            WSTypeProperty[] wsProperties = Properties;
            WSTypeProperty wsProperty = null;
            name = name.ToUpper(CultureInfo.InvariantCulture);
            for (int i = 0; i < wsProperties.Length; i++)
            {
                if (wsProperties[i].Name.ToUpper(CultureInfo.InvariantCulture) == name)
                {
                    wsProperty = wsProperties[i];
                    break;
                }
            }
            return wsProperty;
        }

        /// <summary>
        /// The argument is tried as Name first and then as custom name, and at most one action is
        /// removed.
        /// </summary>
        internal void WSTypeAction_Remove(string name_or_CustomName)
        {
            WSTypeAction wsAction = WSTypeAction_GetByName(name_or_CustomName);
            if (wsAction == null)
            {
                wsAction = WSTypeAction_GetByCustomName(name_or_CustomName);
            }
            if (wsAction != null)
            {
                _actions.Remove(wsAction);
            }
        }

        /// <summary>
        /// Actions whose Name is null are skipped, so they can only be found by custom name.
        /// </summary>
        internal WSTypeAction WSTypeAction_GetByName(string name)
        {
            if (name == null)
            {
                return null;
            }
            WSTypeAction[] wsActions = Actions;
            WSTypeAction wsAction = null;
            name = name.ToUpper(CultureInfo.InvariantCulture);
            for (int i = 0; i < wsActions.Length; i++)
            {
                if (wsActions[i].Name != null && wsActions[i].Name.ToUpper(CultureInfo.InvariantCulture) == name)
                {
                    wsAction = wsActions[i];
                    break;
                }
            }
            return wsAction;
        }

        /// <summary>
        /// Actions without a custom name are skipped; the comparison ignores case in the same way
        /// as WSTypeAction_GetByName.
        /// </summary>
        internal WSTypeAction WSTypeAction_GetByCustomName(string name)
        {
            if (name == null)
            {
                return null;
            }
            WSTypeAction[] wsActions = Actions;
            WSTypeAction wsAction = null;
            name = name.ToUpper(CultureInfo.InvariantCulture);
            for (int i = 0; i < wsActions.Length; i++)
            {
                if (wsActions[i].Custom_action_name != null && wsActions[i].Custom_action_name.ToUpper(CultureInfo.InvariantCulture) == name)
                {
                    wsAction = wsActions[i];
                    break;
                }
            }
            return wsAction;
        }
        #endregion
    }
}

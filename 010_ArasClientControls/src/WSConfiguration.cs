/*
 * Loads a WSConfiguration item with its WSType rows, their associations, actions and properties,
 * either from the Innovator server or from supplied AML, and holds the types in memory for
 * editing. Load fetches or parses the item, IOM_FromItem builds the types and a flat list of
 * WSTypeAssociate records, and LoadPostprocessor then turns those records into parent-to-child
 * links on the types. Save rebuilds the association records and builds a query from the static
 * s_IOMItem that clears every loaded WSType. It merges that query with add and association items
 * for the current valid types, then copies the resulting Relationships into the form element set
 * through FormItem. WSTypeAssociate holds one association row and builds its add, update and
 * delete AML. ItemTypeInfo answers questions about server ItemTypes, such as existence, the
 * relationship flag, properties, relationship and related types, and the WSAction list, and caches
 * each answer in static tables keyed by type name.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Collections;
using Aras.IOM;
using MSXML2;
using Aras.Client.Controls.Experimental;

namespace Aras.Client.Controls
{
    //------------------------------------------------------------------------------------------------
    // WSConfiguration
    //------------------------------------------------------------------------------------------------
    internal class WSConfiguration
    {
        //--------------------------------------------------------------------------------------------
        // fields
        //--------------------------------------------------------------------------------------------
        private static Item s_IOMItem; // for generating update query

        //--------------------------------------------------------------------------------------------
        // properties
        //--------------------------------------------------------------------------------------------
        internal string Name
        {
            // Set once by the constructor from the loaded item's name property; there is no
            // setter.
            get
            {
                return m_name;
            }
        }

        /// <summary>
        /// Returns a fresh array copied from _Types on every read. Callers can loop over it while
        /// types are added or removed, but changes to the array do not reach the configuration.
        /// </summary>
        internal WSType[] Types
        {
            get
            {
                return (WSType[])_Types.ToArray(typeof(WSType));
            }
        }

        internal WSTypeAssociate[] TypeAssociates
        {
            get
            {
                // Copied on read like Types; the entries are the flat association records, not the
                // resolved links held on each WSType.
                return (WSTypeAssociate[])_TypeAssociates.ToArray(typeof(WSTypeAssociate));
            }
        }

        /// <summary>
        /// Write-only, and it must be assigned before Save, because PatchFormItem calls into
        /// _FormItem directly.
        /// </summary>
        internal IXMLDOMElement FormItem
        {
            set
            {
                _FormItem = value;
            }
        }

        //--------------------------------------------------------------------------------------------
        // members
        //--------------------------------------------------------------------------------------------
        private ArrayList _Types = new ArrayList(0);
        /// <summary>
        /// Flat association records. IOM_FromItem fills them from the WSTypeAssociate rows,
        /// LoadPostprocessor turns them into links, and SavePreprocessor clears them and rebuilds
        /// them from those links.
        /// </summary>
        private ArrayList _TypeAssociates = new ArrayList(0);
        /// <summary>
        /// Form element whose Relationships child is replaced on Save.
        /// </summary>
        private IXMLDOMElement _FormItem;
        /// <summary>
        /// Server id of the configuration; IOM_ToItem uses it as the target of the update.
        /// </summary>
        private string m_id;
        private string m_name;

        /// <summary>
        /// Private, so instances come only from IOM_FromItem through one of the Load overloads.
        /// </summary>
        private WSConfiguration(string name, string id)
        {
            m_name = name;
            m_id = id;
        }

        //--------------------------------------------------------------------------------------------
        // methods
        //--------------------------------------------------------------------------------------------
        internal static WSConfiguration Load(string id)
        {
            // The fetched item is stored in the static s_IOMItem, which all instances share, so
            // Save builds its clear query from whichever configuration was loaded most recently.
            // Passing true also fetches the WSTypeAction and WSTypeProperty rows.
            s_IOMItem = IOM_GetItem(id, true);
            WSConfiguration wsConfiguration = IOM_FromItem(s_IOMItem);

            // Links can only be resolved after IOM_FromItem has created every WSType, because an
            // association may name a type that comes later in the row list.
            wsConfiguration.LoadPostprocessor();
            return wsConfiguration;
        }

        internal static WSConfiguration Load(IXMLDOMElement dom)
        {
            // Parses the AML locally and makes no server request, so the DOM must already hold the
            // WSType rows and their relationships.
            s_IOMItem = IOM_GetItem(dom);
            WSConfiguration wsConfiguration = IOM_FromItem(s_IOMItem);

            wsConfiguration.LoadPostprocessor();
            return wsConfiguration;
        }

        /// <summary>
        /// Save itself sends nothing to the server; its output is the Relationships AML placed into
        /// the form element.
        /// </summary>
        internal void Save()
        {
            // Rebuilds _TypeAssociates from the current links before any AML is built.
            this.SavePreprocessor();
            // This is null when nothing was loaded or the loaded item had no WSType rows.
            // IOM_ToItem then adds only the current state.
            Item clearQueryItem = IOM_GetClearQueryItem();
            Item item = IOM_ToItem(clearQueryItem);

            PatchFormItem(item);
        }

        /// <summary>
        /// If a WSType with the same ItemType name already exists, it is reused, so each ItemType
        /// appears at most once. The flag and parent arguments still apply to the reused type.
        /// </summary>
        internal WSType WSType_Add(WSType parentWSType, string pTIName, ItemTypeInfo itemTypeInfo, bool doExpand, bool IsInTree)
        {
            WSType newWSType = WSType_GetByItemTypeName(itemTypeInfo.Name);
            if (newWSType == null)
            {
                newWSType = new WSType(this, itemTypeInfo, doExpand, IsInTree);
                this._Types.Add(newWSType);
            }
            // IsInTree only ever turns on here. Passing false leaves an existing type's flag
            // unchanged, while passing true marks a type that was created earlier with false.
            if (IsInTree)
            {
                newWSType.IsInTree = IsInTree;
            }
            // With a parent, the type is linked under it: a non-empty pTIName makes a named PTI
            // link, and anything else makes a plain associated-type link. A null parent adds the
            // type with no link.
            if (parentWSType != null)
            {

                if (!string.IsNullOrEmpty(pTIName))
                {
                    parentWSType.AssociatedPTIType_Add(pTIName, newWSType);
                }
                else
                {
                    parentWSType.AssociatedType_Add(newWSType);
                }
            }

            return newWSType;
        }

        /// <summary>
        /// Removes the type from this list only; this method does not touch links to it held in
        /// other types' AssociatedTypes or AssociatedPTITypesMap.
        /// </summary>
        internal void WSType_Remove(WSType type)
        {
            this._Types.Remove(type);
        }

        /// <summary>
        /// Linear scan over a fresh copy of Types that returns the first ordinal, case-sensitive
        /// match, or null when there is none.
        /// </summary>
        internal WSType WSType_GetById(string wsTypeId)
        {
            foreach (WSType wsType in Types)
            {
                if (wsType.Id == wsTypeId) return wsType;
            }
            return null;
        }

        /// <summary>
        /// Same scan keyed on the ItemType name; WSType_Add relies on it to keep names unique.
        /// </summary>
        internal WSType WSType_GetByItemTypeName(string itemTypeName)
        {
            foreach (WSType wsType in Types)
            {
                if (wsType.Name == itemTypeName) return wsType;
            }
            return null;
        }

        internal void PatchFormItem(Item item)
        {
            // Reloads the Relationships subtree from its XML text into a separate document, so the
            // form receives a copy rather than the item's own node.
            ArasXmlDocument postData = new ArasXmlDocument();
            IXMLDOMNode postDataRelationships = item.node.SelectSingleNode("Relationships");
            // If the item has no Relationships, postData stays empty. The form's existing
            // Relationships is still removed below, and isDirty is not set.
            if (postDataRelationships != null)
            {
                postData.LoadXml(postDataRelationships.OuterXml);
            }

            IXMLDOMNode postDataRelationships1 = postData.SelectSingleNode("Relationships");
            // The previous Relationships is dropped first, so the form ends up with exactly one,
            // taken from the item.
            IXMLDOMNode formItemRelationships = _FormItem.SelectSingleNode("Relationships");
            if (formItemRelationships != null)
                _FormItem.RemoveChild(formItemRelationships);
            if (postDataRelationships1 != null)
            {
                _FormItem.AppendChild(postDataRelationships1);
                // this is kludge - WSConfiguration Edit UI not initializes isDirty attribute
                _FormItem.SetAttribute("isDirty", 1);
            }

        }

        //This procedure sweeps a result type list to remove all records indicated by 
        //uncheckedTypes arraylist, while we don't care about some type to be in tree
        //unless it's checked, but we keep it to be a part of WScript 
        internal void RemoveGarbageTypesFromWSConfiguration(ArrayList _uncheckedTypes)
        {
            //We can restore some subtype to be expanded but if we do that, we have to maintain
            //the same status for its parent
            for (int i = 0; i < _uncheckedTypes.Count; i++)
            {
                WSType wsType = (WSType)_uncheckedTypes[i];
                // Types still shown in the tree are kept without any reference check.
                if (!wsType.IsInTree)
                {
                    //We have to check whether parent type contains this type as associated type
                    int referencedTypeCount = 0;
                    // Counts the other types that link to this one through either list. A type
                    // with the same name is skipped, so a self-link does not keep a type alive.
                    foreach (WSType parentPossibleWsType in Types)
                    {
                        if (parentPossibleWsType.Name != wsType.Name)
                        {
                            //We have to check even AssociatedPTITypes, perhaps the type is candidate of deletion
                            //but one of its parent uses it, so we are not able to delete it
                            foreach (PTIType currPTIType in parentPossibleWsType.AssociatedPTITypesMap)
                            {
                                if (currPTIType.wstype.Name == wsType.Name)
                                {
                                    // Each link list of a parent is counted at most once. Any
                                    // count above zero keeps the type.
                                    referencedTypeCount++; break;
                                }
                            }
                            foreach (WSType currAssociatedType in parentPossibleWsType.AssociatedTypes)
                            {
                                if (currAssociatedType.Name == wsType.Name)
                                {
                                    referencedTypeCount++; break;
                                }
                            }
                        }

                    }
                    // Example: if unchecked C is linked only from B's AssociatedTypes, the count
                    // is 1 and C stays; with no link from any other type the count is 0 and C is
                    // removed. Removal takes effect at once, so a type removed earlier in this
                    // loop no longer counts as a parent for later entries.
                    if (referencedTypeCount == 0)
                        WSType_Remove(wsType);
                }
            }
        }

        /// <summary>
        /// Runs the server method VerifyWSConfiguration on the configuration saved under this name,
        /// which is escaped so that quotes, ampersands and angle brackets cannot break the
        /// attribute. Returns the full response XML when it holds any Result/type node, and null
        /// when it holds none.
        /// </summary>
        internal string Validate()
        {
            //construct arguments
            string query = "<WSConfiguration action='verify' name='" + System.Security.SecurityElement.Escape(Name) + "' />";

            Item item = MyIomFactory.CreateInnovator().applyMethod("VerifyWSConfiguration", query);
            // Any Result/type node counts as a reported problem; the caller gets the whole
            // response document, not only those nodes.
            IXMLDOMNodeList errorNoteList = item.dom.SelectNodes("./Result/type");
            if (errorNoteList.Count != 0)
            {
                return item.dom.OuterXml;
            }
            return null;
        }
        //--------------------------------------------------------------------------------------------
        // IOM helpers
        //--------------------------------------------------------------------------------------------
        #region IOM helper functions
        private static Item IOM_GetClearQueryItem()
        {
            // Built from the static s_IOMItem, that is, from the rows as they were last loaded,
            // not from the edited in-memory types.
            if (s_IOMItem == null)
                return null;
            Item origianlItem = s_IOMItem;

            // Seed item that turns the later appendItem calls into a collection; it is removed
            // again before return.
            Item item = MyIomFactory.CreateItem("WSType", "skip");
            Item subItem = origianlItem.getRelationships("WSType");
            // With no WSType rows there is nothing to clear.
            if (subItem.getItemCount() == 0)
                return null;

            for (int i = 0; i < subItem.getItemCount(); i++)
            {
                Item childItem = subItem.getItemByIndex(i);
                // Rows already marked delete get no association reset, but the second loop below
                // still emits a delete for them.
                if (childItem.getAction() != "delete")
                {

                    // A null owner is passed because the WSType is used here only to build skip
                    // and delete AML and is never added to a configuration.
                    WSType wsType = WSType.IOM_FromItem(null, childItem);
                    Item WSTypeSkipItem = wsType.IOM_GetSkipItem(); //without deletion of WSTypeProperty


                    Item WSTypeAssociateItem = childItem.getRelationships("WSTypeAssociate");
                    int n = 0;
                    while (n < WSTypeAssociateItem.getItemCount())
                    {
                        Item itemToProcess = WSTypeAssociateItem.getItemByIndex(n);
                        WSTypeAssociate wsTypeAssociate = WSTypeAssociate.IOM_FromItem(itemToProcess);
                        // Each association becomes an update on its own row id that sets
                        // related_id to null, nested under a skip item for its owning type.
                        WSTypeSkipItem.addRelationship(wsTypeAssociate.IOM_Related_idToNull());
                        n++;
                    }
                    // A skip item is appended only when the type has at least one association.
                    // Example: type A with two associations and type B with none give one skip
                    // item for A holding two updates.
                    if (n > 0)
                        item.appendItem(WSTypeSkipItem);
                }
            }

            // All resets are placed before any type delete in the collection, so every association
            // is cleared before the deletes of the types it points to.
            subItem = origianlItem.getRelationships("WSType");
            for (int i = 0; i < subItem.getItemCount(); i++)
            {
                Item childItem = subItem.getItemByIndex(i);
                WSType wsType = WSType.IOM_FromItem(null, childItem);
                // Every loaded type, including one marked delete, gets a delete item.
                item.appendItem(wsType.IOM_DeleteItem());
            }
            // Index 0 is the seed skip item created above; dropping it leaves only the reset skip
            // items followed by the deletes.
            item.removeItem(item.getItemByIndex(0));
            return item;
        }

        /// <summary>
        /// Builds the single WSConfiguration update used by Save. It contains the clear-query items
        /// first, then an add item for each valid type, then for each valid type a skip item
        /// carrying fresh WSTypeAssociate adds.
        /// </summary>
        private Item IOM_ToItem(Item clearQueryItem)
        {
            Item newItem = MyIomFactory.CreateItem("WSConfiguration", "update");
            newItem.setAttribute("id", m_id);

            // A null clear query means there were no loaded rows to remove, so only the add items
            // follow.
            if (clearQueryItem != null)
            {
                for (int i = 0; i < clearQueryItem.getItemCount(); i++)
                {
                    Item currItem = clearQueryItem.getItemByIndex(i);
                    newItem.addRelationship(currItem);
                }

            }

            // One snapshot serves both loops, so they see the same set of types.
            WSType[] types = Types;
            foreach (WSType wsType in types)
            {
                // Types that are not IsValid are left out entirely, and links that point to them
                // are skipped in the loop below as well.
                if (wsType.IsValid)
                {
                    newItem.addRelationship(wsType.IOM_ToItem());
                }


            }
            foreach (WSType wsType in types)
            {
                if (wsType.IsValid)
                {
                    Item skipItem = wsType.IOM_GetSkipItem(); //without deletion of WSTypeProperty
                    // n counts the association adds. Example: A linked plainly to valid B and by
                    // PTI name x to invalid C gives n = 1 and a single add, while a type with no
                    // valid links gets no skip item.
                    int n = 0;

                    foreach (WSType wsSubType in wsType.AssociatedTypes)
                    {
                        if (wsSubType.IsValid)
                        {
                            // Plain links are saved with an empty ptiname; PTI links carry their
                            // name.
                            n++; skipItem.addRelationship(WSTypeAssociate.IOM_ToItem(wsType, wsSubType, ""));
                        }
                    }

                    foreach (PTIType ptiSubType in wsType.AssociatedPTITypesMap)
                    {
                        if (ptiSubType.wstype.IsValid)
                        {
                            n++; skipItem.addRelationship(WSTypeAssociate.IOM_ToItem(wsType, ptiSubType.wstype, ptiSubType.ptiName));
                        }
                    }
                    if (n > 0)
                        newItem.addRelationship(skipItem);
                }
            }





            return newItem;
        }

        /// <summary>
        /// Sends one nested get for the configuration's name and its WSType rows with their
        /// WSTypeAssociate rows. When the flag is set, it also fetches their WSTypeAction and
        /// WSTypeProperty rows.
        /// </summary>
        private static Item IOM_GetItem(string id, bool include_WSTypeAssociate_and_WSTypeProperty)
        {
            Item itemToSend = MyIomFactory.CreateItem("WSConfiguration", "get");
            itemToSend.setAttribute("select", "name");
            itemToSend.setAttribute("id", id);
            // The id is set both as the item attribute and as a property.
            itemToSend.setProperty("id", id);
            Item wsConfiguration_WSTypeItem = MyIomFactory.CreateItem("WSType", "get");
            wsConfiguration_WSTypeItem.setAttribute("select", "type_name,alias,expand,is_top");
            Item wsConfiguration_WSTypeItem_WSTypeAssociateItem = MyIomFactory.CreateItem("WSTypeAssociate", "get");
            wsConfiguration_WSTypeItem_WSTypeAssociateItem.setAttribute("select", "source_id,related_id,ptiname");
            // related_expand "0" asks the server not to expand the related item of each
            // association.
            wsConfiguration_WSTypeItem_WSTypeAssociateItem.setAttribute("related_expand", "0");
            wsConfiguration_WSTypeItem.addRelationship(wsConfiguration_WSTypeItem_WSTypeAssociateItem);
            if (include_WSTypeAssociate_and_WSTypeProperty)
            {
                Item wsConfiguration_WSTypeItem_WSTypeActionItem = MyIomFactory.CreateItem("WSTypeAction", "get");
                wsConfiguration_WSTypeItem_WSTypeActionItem.setAttribute("select", "name,custom_action_name,alias");
                wsConfiguration_WSTypeItem_WSTypeActionItem.setAttribute("related_expand", "0");
                wsConfiguration_WSTypeItem.addRelationship(wsConfiguration_WSTypeItem_WSTypeActionItem);
                Item wsConfiguration_WSTypeItem_WSTypePropertyItem = MyIomFactory.CreateItem("WSTypeProperty", "get");
                wsConfiguration_WSTypeItem_WSTypePropertyItem.setAttribute("select", "alias,property_name,property_type,property_real_type,data_source");
                wsConfiguration_WSTypeItem_WSTypePropertyItem.setAttribute("related_expand", "0");
                wsConfiguration_WSTypeItem.addRelationship(wsConfiguration_WSTypeItem_WSTypePropertyItem);
            }
            itemToSend.addRelationship(wsConfiguration_WSTypeItem);


            Item result = itemToSend.apply();
            // Any error result is raised as InnovatorServerException instead of being returned.
            if (result.isError())
            {
                throw new InnovatorServerException(result.getErrorDetail());
            }
            return result;
        }
        /// <summary>
        /// Creates Item by DOM
        /// should be used for AML definition instead of AML parsing by ItemType
        /// </summary>
        /// <param name="dom">DOM {Item type='WSConfiguration'}</param>
        /// <returns>Item def</returns>
        private static Item IOM_GetItem(IXMLDOMElement dom)
        {
            Item result = MyIomFactory.CreateItem();
            // Parses the element's outer XML into the item; a parse failure shows up as an error
            // item and is raised.
            result.loadAML(dom.OuterXml);
            if (result.isError()) { throw new InnovatorServerException(result.getErrorDetail()); }
            return result;
        }




        /// <summary>
        /// Validates the item, creates the configuration from its name property and id, then walks
        /// its WSType rows, skipping any row marked delete.
        /// </summary>
        private static WSConfiguration IOM_FromItem(Item wsConfiguration)
        {
            if (wsConfiguration == null)
            {
                throw new ArgumentNullException("wsConfiguration");
            }
            if (wsConfiguration.isError())
            {
                throw new ArgumentException("Must be valid WSConfiguration", "wsConfiguration");
            }
            else if (wsConfiguration.getType() != "WSConfiguration")
            {
                throw new ArgumentException("Must be WSConfiguration", "wsConfiguration");
            }

            /************************/
            WSConfiguration config = new WSConfiguration(
                    wsConfiguration.getProperty("name"),
                     wsConfiguration.getID());


            /************************/
            Item WSConfigurationWSTypeItem = wsConfiguration.getRelationships("WSType");
            for (int i = 0; i < WSConfigurationWSTypeItem.getItemCount(); i++)
            {
                Item wsConfigurationWSTypeItem = WSConfigurationWSTypeItem.getItemByIndex(i);
                if (wsConfigurationWSTypeItem.getAction() != "delete")
                {
                    // add new WSType
                    WSType newWSType = WSType.IOM_FromItem(config, wsConfigurationWSTypeItem);
                    // Types are kept in row order. Associations are only recorded here and not
                    // linked, because their target may be a later row.
                    config._Types.Add(newWSType);
                    // add all assosiation
                    Item subItemAll = wsConfigurationWSTypeItem.getRelationships("WSTypeAssociate");
                    int n;
                    for (n = 0; n < subItemAll.getItemCount(); n++)
                    {
                        Item subItem = subItemAll.getItemByIndex(n);
                        // Every association of every type goes into one flat list;
                        // WSTypeAssociate.IOM_FromItem throws when source_id or related_id is
                        // empty.
                        config._TypeAssociates.Add(WSTypeAssociate.IOM_FromItem(subItem));
                    }
                    // add all WSTypeActions
                    Item wsTypeActionItemAll = wsConfigurationWSTypeItem.getRelationships("WSTypeAction");
                    for (int j = 0; j < wsTypeActionItemAll.getItemCount(); j++)
                    {
                        Item subItem = wsTypeActionItemAll.getItemByIndex(j);
                        // Actions and properties belong to the type itself and are attached to it
                        // directly; they are present only when the loaded item carried those rows.
                        newWSType.WSTypeAction_Add(WSTypeAction.IOM_FromItem(subItem));
                    }

                    // add all WSTypeProperties
                    Item wsTypePropertyItemAll = wsConfigurationWSTypeItem.getRelationships("WSTypeProperty");
                    for (int j = 0; j < wsTypePropertyItemAll.getItemCount(); j++)
                    {
                        Item subItem = wsTypePropertyItemAll.getItemByIndex(j);
                        newWSType.WSTypeProperty_Add(WSTypeProperty.IOM_FromItem(subItem));
                    }
                }
            }
            return config;
        }
        #endregion

        /// <summary>
        /// Discards the association records read at load time and recreates them from the links
        /// that each type currently holds.
        /// </summary>
        private void SavePreprocessor()
        {

            WSType[] types = Types;
            _TypeAssociates.Clear();

            for (int i = 0; i < types.Length; i++)
            {
                WSType type = types[i];
                foreach (WSType subType in type.AssociatedTypes)
                {
                    // A null id makes the WSTypeAssociate constructor take a new id from getNewID,
                    // so every rebuilt record has a fresh id.
                    _TypeAssociates.Add(new WSTypeAssociate(null, type.Id, subType.Id, null));
                }
                foreach (PTIType ptiType in type.AssociatedPTITypesMap)
                {
                    // PTI links keep their name; plain links above get a null PTIName.
                    _TypeAssociates.Add(new WSTypeAssociate(null, type.Id, ptiType.wstype.Id, ptiType.ptiName));
                }
            }
        }

        /// <summary>
        /// Turns each association record into a link. Both ids are looked up among the loaded
        /// types; a non-empty PTIName makes a named PTI link, and a null or empty one makes a plain
        /// link.
        /// </summary>
        private void LoadPostprocessor()
        {
            foreach (WSTypeAssociate typeAssociate in TypeAssociates)
            {
                WSType source = WSType_GetById(typeAssociate.Source_id);
                WSType related = WSType_GetById(typeAssociate.Related_id);

                // assosiate
                if (!string.IsNullOrEmpty(typeAssociate.PTIName))
                {
                    source.AssociatedPTIType_Add(typeAssociate.PTIName, related);
                }
                else
                {
                    source.AssociatedType_Add(related);
                }
            }
        }
    }

    //------------------------------------------------------------------------------------------------
    // WSTypeAssociate
    //------------------------------------------------------------------------------------------------
    internal class WSTypeAssociate
    {
        //--------------------------------------------------------------------------------------------
        // properties
        //--------------------------------------------------------------------------------------------
        public string Source_id
        {
            // Read-only after construction: the constructor sets all four values and no member
            // changes them.
            get
            {
                return _source_id;
            }
        }

        public string Related_id
        {
            get
            {
                return _related_id;
            }
        }

        public string PTIName
        {
            get
            {
                return _PTIName;
            }
        }

        //--------------------------------------------------------------------------------------------
        // members
        //--------------------------------------------------------------------------------------------
        private string _source_id;
        private string _related_id;
        /// <summary>
        /// The association's own row id, which the update and delete AML target; the add AML does
        /// not set it.
        /// </summary>
        private string m_id;
        private string _PTIName;
        //--------------------------------------------------------------------------------------------
        // constructor/destructor
        //--------------------------------------------------------------------------------------------
        public WSTypeAssociate(string id, string source_id, string related_id, string ptiName)
        {
            // A null id marks a record that has no row yet, so a new id is generated for it.
            if (id == null)
            {
                id = (MyIomFactory.CreateInnovator()).getNewID();
            }
            m_id = id;
            _source_id = source_id;
            _related_id = related_id;
            _PTIName = ptiName;
        }

        //--------------------------------------------------------------------------------------------
        // IOM helpers
        //--------------------------------------------------------------------------------------------
        #region IOM helper functions
        public Item IOM_Related_idToNull()
        {
            // Update on this row id that clears related_id; the clear query uses it so the row no
            // longer points at a type.
            Item item = MyIomFactory.CreateItem("WSTypeAssociate", "update");
            item.setAttribute("id", m_id);
           
            item.setProperty("related_id", null);
            return item;
        }

        /// <summary>
        /// Add item built from the record's own fields; ptiname is passed as stored and may be
        /// null.
        /// </summary>
        public Item IOM_ToItem()
        {
            // (mimics) INSERT INTO innovator.wsconfiguration_wstype_wstype(source_id, related_id, id, ptiname) VALUES ('9C7E4DA179F348EEB606E81DF47EC6AC', '8FE2E774ED5D4ACC96A2FDEA68C17023', '547CE5A005A54B53B688BB18B94204C0', NULL)
            Item item = MyIomFactory.CreateItem("WSTypeAssociate", "add");

            item.setProperty("source_id", Source_id);
            item.setProperty("related_id", Related_id);
            item.setProperty("ptiname", PTIName);

            return item;
        }
        /// <summary>
        /// Static form used on save. It takes the ids straight from the two WSTypes, so no
        /// WSTypeAssociate record or new id is created.
        /// </summary>
        internal static Item IOM_ToItem(WSType source, WSType related, string ptiName)
        {
            Item item = MyIomFactory.CreateItem("WSTypeAssociate", "add");
            item.setProperty("source_id", source.Id);
            item.setProperty("related_id", related.Id);
            item.setProperty("ptiname", ptiName);
            return item;
        }


        public Item IOM_DeleteItem()
        {
            // (mimics) DELETE FROM innovator.wsconfiguration_wstype_wstype WHERE id='7A47AC89ADE14CA08384DC89ABBB01C2'
            Item item = MyIomFactory.CreateItem("WSTypeAssociate", "delete");
            // Targets only the row id; the source and related ids play no part in the delete.
            item.setAttribute("id", m_id);
            return item;
        }

        /// <summary>
        /// Checks the item type and requires non-empty source_id and related_id. ptiname is kept as
        /// read and may be null or empty, and the row's own id is carried over.
        /// </summary>
        public static WSTypeAssociate IOM_FromItem(Item typeAssociate)
        {
            if (typeAssociate == null)
            {
                throw new ArgumentNullException("typeAssociate");
            }
            else if (typeAssociate.isError())
            {
                throw new ArgumentException("Must be valid WSTypeAssociate", "typeAssociate");
            }
            else if (typeAssociate.getType() != "WSTypeAssociate")
            {
                throw new ArgumentException("Must be WSTypeAssociate", "typeAssociate");
            }

            /************************/
            string source_id = typeAssociate.getProperty("source_id");
            string related_id = typeAssociate.getProperty("related_id");
            string ptiname = typeAssociate.getProperty("ptiname");
            if (string.IsNullOrEmpty(related_id))
            {
                throw new ArgumentException("property \"related_id\" is not defined", "typeAssociate");
            }
            if (string.IsNullOrEmpty(source_id))
            {
                throw new ArgumentException("property \"source_id\" is not defined", "typeAssociate");
            }
            /************************/

            string id = typeAssociate.getID();


            return new WSTypeAssociate(id, source_id, related_id, ptiname);
        }
        #endregion IOM helper functions
    }

    //------------------------------------------------------------------------------------------------
    // ItemType
    //------------------------------------------------------------------------------------------------

    internal class ItemTypeInfo
    {
        /// <summary>
        /// These caches are static Hashtables keyed by ItemType name, filled by the first query for
        /// a name and read from then on. No member of this class clears them.
        /// </summary>
        private static Hashtable isRelationshipTypeCache = new Hashtable();
        private static Hashtable isExistsCache = new Hashtable();
        private static Hashtable itemtypePropertiesCache = new Hashtable();
        private static Hashtable itemtypeRelationshipTypesCache = new Hashtable();
        private static Hashtable itemtypeRelatedTypesCache = new Hashtable();
        /// <summary>
        /// Filled lazily by GetItemTypeActions.
        /// </summary>
        private static ArrayList _itemtypeActions;
        /// <summary>
        /// Each alternative is anchored and the match ignores case, so only whole names match: "ID"
        /// matches, "id_extra" does not.
        /// </summary>
        private static Regex systemProperties = new Regex("^classification$|^keyed_name$"
        + "|^id$|^created_by_id$|^created_on$|^modified_by_id$|^modified_on$|^current_state$|^state$|^locked_by_id$"
        + "|^is_current$|^major_rev$|^minor_rev$|^is_released$|^not_lockable$|^css$|^source_id$|^related_id$"
        + "|^behavior$|^sort_order$|^config_id$|^new_version$|^generation$|^permission_id$|^managed_by_id$"
        + "|^owned_by_id$|^history_id$|^itemtype$|^release_date$|^effective_date$|^superseded_date$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Matches only the whole name id, in any letter case.
        /// </summary>
        internal static Regex notExpandedPTI = new Regex("^id$", RegexOptions.IgnoreCase);

        protected string m_innovatorTypeName;

        /// <summary>
        /// An instance stores only the name; every other answer comes from the static caches or
        /// from a server query keyed on it.
        /// </summary>
        public ItemTypeInfo(string innovatorTypeName)
        {
            this.m_innovatorTypeName = innovatorTypeName;
        }
        public bool IsRelationshipType
        {
            get
            {
                // A successful reply caches true only when is_relationship is "1". An error throws
                // without caching, so the next read queries again.
                if (!isRelationshipTypeCache.Contains(Name))
                {
                    Item item2 = MyIomFactory.CreateItem("ItemType", "get");
                    item2.setAttribute("select", "is_relationship");
                    item2.setProperty("name", Name);
                    Item item = item2.apply();
                    if (item.isError())
                    {
                        throw new InnovatorServerException(item.getErrorDetail());
                    }
                    isRelationshipTypeCache[Name] = item.getProperty("is_relationship") == "1";
                }
                return (bool)isRelationshipTypeCache[Name];
            }
        }
        public bool IsExists
        {
            get
            {
                // An error with code "0" is cached as false; any other error throws and is not
                // cached.
                if (!isExistsCache.Contains(Name))
                {
                    Item item2 = MyIomFactory.CreateItem("ItemType", "get");
                    item2.setAttribute("select", "id");
                    item2.setProperty("name", Name);
                    Item item = item2.apply();
                    if (item.isError())
                    {
                        if (item.getErrorCode() == "0")
                        {
                            isExistsCache[Name] = false;
                        }
                        else
                        {
                            throw new InnovatorServerException(item.getErrorDetail());
                        }
                    }
                    else
                    {
                        isExistsCache[Name] = true;
                    }
                }
                return (bool)isExistsCache[Name];
            }
        }
        public string Name
        {
            get
            {
                return m_innovatorTypeName;
            }
        }
        /// <summary>
        /// Exact, case-sensitive match that returns the first hit or null. It goes through the All
        /// filter, so source_id is never found on a relationship type.
        /// </summary>
        public PropertyInfo GetPropertyInfoByName(string name)
        {
            PropertyInfo[] pis = GetItemTypeProperties(PropTypeFilter.All);
            for (int i = 0; i < pis.Length; i++)
            {
                if (pis[i].Name == name)
                {
                    return pis[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Fetches and caches the full, unfiltered property list once per name, then filters it on
        /// every call into a new array.
        /// </summary>
        public PropertyInfo[] GetItemTypeProperties(PropTypeFilter propTypeFilter)
        {
            PropertyInfo[] propertyInfoAll;
            if (itemtypePropertiesCache.Contains(Name))
            {
                propertyInfoAll = (PropertyInfo[])itemtypePropertiesCache[Name];
            }
            else
            {
                Item item = MyIomFactory.CreateItem("ItemType", "get");
                item.setAttribute("select", "id");
                item.setProperty("name", Name);
                Item subItem = MyIomFactory.CreateItem("Property", "get");
                subItem.setAttribute("select", "name,data_type,data_source");
                item.addRelationship(subItem);
                Item result = item.apply();
                if (result.isError())
                {
                    throw new InnovatorServerException(result.getErrorDetail());
                }
                Item propertyItemAll = result.getRelationships("Property");
                int propertyCount = propertyItemAll.getItemCount();
                propertyInfoAll = new PropertyInfo[propertyCount];
                for (int i = 0; i < propertyCount; i++)
                {
                    Item propertyItem = propertyItemAll.getItemByIndex(i);
                    propertyInfoAll[i] = PropertyInfo.IOM_FromItem(propertyItem);
                }
                itemtypePropertiesCache[Name] = propertyInfoAll;
            }

            ArrayList propertyList = new ArrayList(0);
            for (int i = 0; i < propertyInfoAll.Length; i++)
            {
                // source_id is dropped for relationship types whatever the filter.
                // IsRelationshipType is evaluated only for that name because && short-circuits,
                // and its first use may send a query. Example: for a relationship type with
                // source_id, related_id and quantity, All gives related_id and quantity, System
                // gives related_id, and NonSystem gives quantity.
                if (!(propertyInfoAll[i].Name == "source_id" && IsRelationshipType))
                {
                    if (propTypeFilter == PropTypeFilter.All)
                    {
                        propertyList.Add(propertyInfoAll[i]);
                    }
                    else if (propTypeFilter == PropTypeFilter.System)
                    {
                        if (systemProperties.IsMatch(propertyInfoAll[i].Name))
                        {
                            propertyList.Add(propertyInfoAll[i]);
                        }
                    }
                    else if (propTypeFilter == PropTypeFilter.NonSystem)
                    {
                        if (!systemProperties.IsMatch(propertyInfoAll[i].Name))
                        {
                            propertyList.Add(propertyInfoAll[i]);
                        }
                    }
                }
            }
            return (PropertyInfo[])propertyList.ToArray(typeof(PropertyInfo));
        }

        /// <summary>
        /// Lists the RelationshipTypes whose source is the ItemType named Name, each wrapped as an
        /// ItemTypeInfo by its own relationship name.
        /// </summary>
        public ItemTypeInfo[] GetRelationshipTypes()
        {
            ItemTypeInfo[] relationshipTypeInfosAll;
            if (itemtypeRelationshipTypesCache.Contains(Name))
            {
                relationshipTypeInfosAll = (ItemTypeInfo[])itemtypeRelationshipTypesCache[Name];
            }
            else
            {
                Item item = MyIomFactory.CreateItem("RelationshipType", "get");
                item.setAttribute("select", "name");

                Item subItem = MyIomFactory.CreateItem("ItemType", "get");
                subItem.setProperty("name", Name);
                item.setPropertyItem("source_id", subItem);

                Item result = item.apply();
                if (result.isError())
                {
                    // Error code "0" is taken as no relationship types and cached as an empty
                    // array; other errors throw and are not cached.
                    if (result.getErrorCode() != "0")
                    {
                        throw new InnovatorServerException(result.getErrorDetail());
                    }
                    relationshipTypeInfosAll = new ItemTypeInfo[0];
                }
                else
                {
                    int relationshipTypeCount = result.getItemCount();
                    relationshipTypeInfosAll = new ItemTypeInfo[relationshipTypeCount];

                    for (int i = 0; i < relationshipTypeCount; i++)
                    {
                        // IOM_FromItem accepts RelationshipType items, which is what this query
                        // returns.
                        relationshipTypeInfosAll[i] = IOM_FromItem(result.getItemByIndex(i));
                    }
                }
                itemtypeRelationshipTypesCache[Name] = relationshipTypeInfosAll;
            }
            return relationshipTypeInfosAll;
        }

        /// <summary>
        /// Here Name is used as a RelationshipType name, and the result holds the ItemType that its
        /// related_id points to.
        /// </summary>
        public ItemTypeInfo[] GetRelatedTypes()
        {
            ItemTypeInfo[] relatedTypes;
            if (itemtypeRelatedTypesCache.Contains(Name))
            {
                relatedTypes = (ItemTypeInfo[])itemtypeRelatedTypesCache[Name];
            }
            else
            {
                Item item = MyIomFactory.CreateItem("RelationshipType", "get");
                item.setAttribute("select", "related_id(name)");
                item.setProperty("name", Name);

                Item result = item.apply();
                if (result.isError())
                {
                    if (result.getErrorCode() != "0")
                    {
                        throw new InnovatorServerException(result.getErrorDetail());
                    }
                    relatedTypes = new ItemTypeInfo[0];
                }
                else
                {
                    int relationshipTypeCount = result.getItemCount();
                    ArrayList relatedTypesArray = new ArrayList();

                    for (int i = 0; i < relationshipTypeCount; i++)
                    {
                        // Rows whose related_id carries no item give null and are left out, so the
                        // array can be shorter than the row count.
                        ItemTypeInfo relatedType = IOM_FromRelatedItem(result.getItemByIndex(i));
                        if (relatedType != null)
                        {
                            relatedTypesArray.Add(relatedType);
                        }
                    }
                    relatedTypes = (ItemTypeInfo[])relatedTypesArray.ToArray(typeof(ItemTypeInfo));
                }
                itemtypeRelatedTypesCache[Name] = relatedTypes;
            }
            return relatedTypes;
        }

        /// <summary>
        /// Compares names in upper case with the invariant culture, so the match ignores case.
        /// Entries labelled Custom are not in the list and cannot match.
        /// </summary>
        public static bool IsActionsInWSList(string name)
        {
            ActionInfo[] actions = GetItemTypeActions();
            name = name.ToUpper(System.Globalization.CultureInfo.InvariantCulture);

            for (int i = 0; i < actions.Length; i++)
            {
                if (actions[i].Name.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Loads the values of the List named WSAction once, skipping any value labelled Custom,
        /// and returns a new array copied from the cache on every call.
        /// </summary>
        public static ActionInfo[] GetItemTypeActions()
        {
            //Built-in Action Types (List)

            if (_itemtypeActions == null)
            {
                _itemtypeActions = new ArrayList(0);
                Item lookupItem = MyIomFactory.CreateItem("List", "get");
                lookupItem.setProperty("name", "WSAction");
                Item lookupValueItem = MyIomFactory.CreateItem("Value", "get");
                lookupValueItem.setAttribute("select", "label,value");
                lookupItem.addRelationship(lookupValueItem);

                Item result = lookupItem.apply();
                if (result.isError())
                {
                    throw new InnovatorServerException(result.getErrorDetail());
                }
                Item valueItem = result.getRelationships("Value");

                for (int j = 0; j < valueItem.getItemCount(); j++)
                {
                    ActionInfo actionInfo = ActionInfo.IOM_FromItem(valueItem.getItemByIndex(j));
                    if (actionInfo.Label != "Custom")
                    {

                        _itemtypeActions.Add(actionInfo);
                    }
                }
            }

            return (ActionInfo[])_itemtypeActions.ToArray(typeof(ActionInfo));
        }

        /// <summary>
        /// Accepts an ItemType or a RelationshipType item and reads only its name property.
        /// </summary>
        public static ItemTypeInfo IOM_FromItem(Item itemType)
        {
            if (itemType == null)
            {
                throw new ArgumentNullException("itemType");
            }
            else if (itemType.isError())
            {
                throw new ArgumentException("Must be valid ItemType", "itemType");
            }
            else if (itemType.getType() != "ItemType"
                && itemType.getType() != "RelationshipType")
            {
                throw new ArgumentException("Must be ItemType", "itemType");
            }

            ItemTypeInfo info = new ItemTypeInfo(itemType.getProperty("name"));


            return info;
        }

        private static ItemTypeInfo IOM_FromRelatedItem(Item relationshipType)
        {
            if (relationshipType == null)
            {
                throw new ArgumentNullException("relationshipType");
            }
            else if (relationshipType.isError())
            {
                throw new ArgumentException("Must be valid RelationshipType", "relationshipType");
            }
            else if (relationshipType.getType() != "RelationshipType")
            {
                throw new ArgumentException("Must be RelationshipType", "relationshipType");
            }

            ItemTypeInfo info = null;
            // Reads related_id as an item, which the related_id(name) select in GetRelatedTypes
            // supplies. When no item is present, null is returned and the caller skips it.
            Item relatedItemType = relationshipType.getPropertyItem("related_id");
            if (relatedItemType != null)
            {
                info = IOM_FromItem(relatedItemType);
            }

            return info;
        }
    }
}

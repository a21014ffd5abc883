/*
 * Edits a WSC configuration through three linked views: a checkable tree of item types, a
 * properties tree for the selected type (with sub-trees for item-valued properties), and a checked
 * list of actions. Init loads a WSConfiguration, validates it into the error panel and builds the
 * type tree. Each check, uncheck or alias edit writes straight into that configuration and then
 * calls PatchFormItem, which saves it unless _init_inprogress_f is set. The lock flags and the
 * TextChanged flags gate the event handlers so that code-driven changes don't write back. Nested
 * helpers restore tree state, place types, look up error targets and apply fixes. Defining IEHC
 * here keeps the calls to the Conditional PatchFormItem compiled in.
 */
#define IEHC

namespace Aras.Client.Controls
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using Aras.IOM;
    using Aras.Client.Controls.error_list;
    using Aras.Client.Controls.Experimental;

    using MSXML2;

    #region WscEditor
    /// <summary>
    /// Provide a editor of WSC data.
    /// </summary>
    [ComVisible(true)]
    [ComSourceInterfaces(typeof(IWscEditorComEvents))]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("5F5E2BC9-9C32-4941-99B0-BF0E64950E54")]
    public partial class WscEditor : UserControl, IWscEditorComIncoming
    {
        /// <summary>
        /// Id passed to Load by button_save_Click to reload the configuration after saving.
        /// </summary>
        private const string WSCItemId = "t_fix1";

        private IContainer components;
        private Panel panel1;
        private Panel panel_left;
        private Panel panel_right;
        private TabControl propertiesActionsTabControl;
        private TabPage propertiesTabPage;
        private TabPage actionsTabPage;
        private TreeView innovatorTypesTreeView;
        private TreeView treeView_properties;
        private CheckedListBox actionsListBox;
        private CheckBox CheckBox_ShowSystemProperties;
        private Label label1;
        private Label label2;
        private Label label_type_alias;
        private Label label_AddCustomAction;
        private TextBox textBox_typeAlias;
        private TextBox textBox_propertyAlias;
        private TextBox textBox_ItemType;
        private TextBox textBox_CustomAction;
        private Button button_addToTopLevel;
        private Button button_delete;
        private Button button_save;
        private Button button_validate;
        private Button button_fixConfig;
        private Button button_AddAction;
        private Button button_FindCustomAction;
        private ImageList imageList1;
        private Splitter splitterBetweenTreeAndList;
        /// <summary>
        /// Node colours: NotExists marks types or properties flagged as missing, and Else marks a
        /// node that has any other recorded error.
        /// </summary>
        private struct ErrorColor
        {
            public static Color NotExists = Color.Red;
            public static Color Else = Color.Purple;
        }

        /// <summary>
        /// Remembers the type-tree selection path, the expanded top-level property nodes and the
        /// property selection path, all as upper-cased node Text. ShowProperties discards and
        /// rebuilds every property node, so the view can only be restored by matching these names
        /// afterwards.
        /// </summary>
        private class PTITreeViewState
        {
            private TreeView _pTreeVeiw;
            private TreeView _tTreeVeiw;
            private ArrayList _expandedNodes = new ArrayList(0);
            private ArrayList _propSelectedNode = new ArrayList(0);
            private ArrayList _typeSelectedNode = new ArrayList(0);

            public PTITreeViewState(TreeView tTreeVeiw, TreeView pTreeVeiw)
            {
                _tTreeVeiw = tTreeVeiw;
                _pTreeVeiw = pTreeVeiw;
            }

            /// <summary>
            /// Walks the path one level at a time, comparing Text without regard to case, and
            /// returns the node at the last element. Example: ["PART","BOM"] finds a root whose
            /// Text is "Part", then its child "bom". It returns null if any level has no match, and
            /// also for an empty path.
            /// </summary>
            private static TreeNode FindNode(TreeView treeVeiw, ArrayList nodeCoordinates)
            {
                TreeNodeCollection curN = treeVeiw.Nodes;
				for (int i = 0; i < nodeCoordinates.Count; i++)
				{
					string name = (string)nodeCoordinates[i];
					name = name.ToUpper(CultureInfo.InvariantCulture);
					bool fFound = false;
					foreach (TreeNode nn in curN)
					{
						if (nn.Text.ToUpper(CultureInfo.InvariantCulture) == name)
						{
							if ((i + 1) == nodeCoordinates.Count)
								return nn;
							if (nn.Nodes == null)
								return null;
							curN = nn.Nodes;
							fFound = true;
							break;
						}
					}
					if (!fFound) return null;
				}
				return null;
            }

            public void SaveState()
            {
                // Collected leaf-first while walking up through Parent, then reversed into the
                // root-first order that FindNode expects.
                _typeSelectedNode.Clear();
                for (TreeNode tNode = _tTreeVeiw.SelectedNode; tNode != null; tNode = tNode.Parent)
                {
                    _typeSelectedNode.Add(tNode.Text.ToUpper(CultureInfo.InvariantCulture));
                }
                _typeSelectedNode.Reverse();

                // Only top-level property nodes are checked for expansion; nested ones are not
                // recorded.
                _expandedNodes.Clear();
                foreach (TreeNode pNode in _pTreeVeiw.Nodes)
                {
                    if (pNode.IsExpanded)
                    {
						_expandedNodes.Add(pNode.Text.ToUpper(CultureInfo.InvariantCulture));
                    }
                }

                _propSelectedNode.Clear();
                for (TreeNode pNode = _pTreeVeiw.SelectedNode;
                    pNode != null;
                    pNode = pNode.Parent)
                {
					_propSelectedNode.Add(pNode.Text.ToUpper(CultureInfo.InvariantCulture));
                }
                _propSelectedNode.Reverse();
            }

			// Will try restore state refer to type selected for editing
            public void LoadState()
            {
                // Restores nothing unless the saved type path still resolves and that node is
                // still the selected one. Otherwise the property tree stays as ShowProperties
                // rebuilt it.
                TreeNode tNode = FindNode(_tTreeVeiw, _typeSelectedNode);
                if (tNode == null)
                    return;
                
                // not all events is processed at moment
                if (_tTreeVeiw.SelectedNode != tNode)
                    return;
                
                for (int i = 0; i < _expandedNodes.Count; i++)
                {
                    string name = (string)_expandedNodes[i];
                    name = name.ToUpper(CultureInfo.InvariantCulture);
                    // Every top-level node whose Text matches is expanded, so duplicate names are
                    // all expanded.
                    for (int j = 0; j < _pTreeVeiw.Nodes.Count; j++)
                    {
						if (name == _pTreeVeiw.Nodes[j].Text.ToUpper(CultureInfo.InvariantCulture))
                        {
                            _pTreeVeiw.Nodes[j].Expand();
                        }
                    }
                }

                // tNode is reused here to hold the property node found from the saved property
                // path.
                tNode = FindNode(_pTreeVeiw, _propSelectedNode);
                if (tNode != null)
                {
                    _pTreeVeiw.SelectedNode = tNode;
                }
            }
        }

        /// <summary>
        /// Holds only static helpers. The constructor sets DefaultFont from the control's font. The
        /// type tree's own font is bold, so SetTypeRegularFont gives relationship types a regular
        /// font while other types stay bold. It casts Tag to ItemTypeInfo, so Tag must be set
        /// before it is called.
        /// </summary>
        private class TypeTreeNode : TreeNode
        {
            private static Font _defaultFont;
            public static Font DefaultFont
            {
                set
                {
                    _defaultFont = value;
                }
            }

            public static void SetTypeRegularFont(TreeNode node)
            {
                ItemTypeInfo nodeTypeInfo = (ItemTypeInfo)node.Tag;
                if (nodeTypeInfo.IsRelationshipType)
                {
                    node.NodeFont = new Font(_defaultFont, FontStyle.Regular);
                }
            }
        }

        /// <summary>
        /// List of WSType values that are unique by Name, filled before a removal is handed to
        /// RemoveGarbageTypesFromWSConfiguration.
        /// </summary>
        private class GarbageList : ArrayList
        {
            bool IsExixsts(WSType wstype)
            {
                for (int i = 0; i < Count; i++)
                {
                    WSType component = (WSType)this[i];
                    if (component.Name == wstype.Name)
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Returns -1 for a duplicate name and adds nothing. Otherwise it adds the type and
            /// then each PTI type it owns.
            /// </summary>
            public override int Add(object value)
            {
                WSType component = (WSType)value;
                if (IsExixsts(component))
                {
                    return -1;
                }

                int added = base.Add(component);
                AddPTITypesToGarbageList(component);
                return added;
            }

            /// <summary>
            /// Uses base.Add, so the PTI types' own PTI types are not followed; only one level is
            /// collected.
            /// </summary>
            private void AddPTITypesToGarbageList(WSType wstype)
            {
                foreach (PTIType ptiType in wstype.AssociatedPTITypesMap)
                {
                    if (!IsExixsts(ptiType.wstype))
                    {
                        base.Add(ptiType.wstype);
                    }
                }
            }
        }

		/// <summary>
		/// Inserts a type by name into the type tree together with a subtree of its relationship
		/// types. A relationship type that already has a node anywhere in the tree is moved under
		/// the new node instead of being duplicated.
		/// </summary>
		private class Reconcile
		{
			public const int ALREADY_EXISTS = 1;
			public const int ADDED_NEW = 2;
			public const int RECONCILED = 3;
			
			TreeView _tree;
			int _ret = ADDED_NEW;

			public Reconcile(TreeView tree)
			{
				_tree=tree;
			}

			/// <summary>
			/// If the name already exists anywhere in the tree, that node is returned with
			/// ALREADY_EXISTS. Otherwise _ret is reset because convertIntoTree raises it to
			/// RECONCILED whenever it moves a node. Example: the tree holds a top-level "B"; adding
			/// "A", whose relationship types include "B", moves B under A and returns RECONCILED.
			/// New nodes always go in at the top level.
			/// </summary>
			public int Run(string new_type, out TreeNode retNode)
			{
				TreeNodeCollection nl = _tree.Nodes;

				retNode = findInBranchByName(nl, new_type);
				if(retNode != null)
					return ALREADY_EXISTS;
				
				_ret  = ADDED_NEW;
				TreeNode tn = convertIntoTree(new_type);
				TypeTreeNode.SetTypeRegularFont(tn);
				nl.Add(tn);
				retNode = tn;
				
				return _ret;
			}
			
			/// <summary>
			/// Depth-first search, parent before children, with a case-sensitive Text comparison;
			/// it returns the first match.
			/// </summary>
			public static TreeNode findInBranchByName(
				TreeNodeCollection nodes,
				string name )
			{
				for(int i=0;i<nodes.Count;i++)
				{
					if(nodes[i].Text == name)
						return nodes[i];
					TreeNode tn = findInBranchByName(nodes[i].Nodes, name);
					if(tn!=null)
						return tn;
				}
				return null;			   
			}

			/// <summary>
			/// Recurses through GetRelationshipTypes. Each lookup searches the attached tree, which
			/// does not yet contain tn, so nodes built during this call are never found there.
			/// </summary>
			TreeNode convertIntoTree( string new_type )
			{
				ItemTypeInfo ti = new ItemTypeInfo( new_type );
				TreeNode tn = new TreeNode( ti.Name );
				tn.Tag = ti;
				TypeTreeNode.SetTypeRegularFont(tn);

				ItemTypeInfo[] rtl = ti.GetRelationshipTypes();
				foreach(ItemTypeInfo rti in rtl)
				{
					TreeNode repl =  findInBranchByName( _tree.Nodes, rti.Name );
					if(repl!=null)
					{
						repl.Remove();
						tn.Nodes.Add(repl);
						_ret = RECONCILED;
					} else
						tn.Nodes.Add( convertIntoTree( rti.Name ) );
				}
				
				return tn;
			}

		}

		/// <summary>
		/// Lets the static helpers read the current wsConfiguration at call time, because each Load
		/// replaces it.
		/// </summary>
		internal delegate WSConfiguration GetWSConfiguration();
		
		/// <summary>
		/// Applies automatic corrections for the rows in the error panel. Its context lives in
		/// static fields set by LinkContext. Run lists the planned changes in FixListDlg and
		/// applies them only on OK.
		/// </summary>
		private class ErrorFix
		{
			static GetWSConfiguration GetWSC;
			static TreeView _tTree;
			static errorListPanelMngr _errorListPanelMngr;
			
			public static void LinkContext(
				GetWSConfiguration wsc,
				errorListPanelMngr errorListPanelMngr,
				TreeView tTree )
			{
				GetWSC = wsc;
				_tTree = tTree;
				_errorListPanelMngr = errorListPanelMngr;
			}

			/// <summary>
			/// Handles one error row at a time, resolving the WSType from the row's type. For
			/// NotExists, reading an empty property column throws StrongTypingException, which
			/// means the whole type is missing; the type is then marked invalid so that ShowTypes
			/// skips it. The three property-level codes remove the property. HasDifferentSource
			/// makes the parent named in expected drop this type from its associations.
			/// </summary>
			static void FixProcessor()
			{
				//скорректировать конфигурацию
				WSConfiguration wsc = GetWSC();
				
				error_list_flat ell = _errorListPanelMngr.ErrorList;
				
				foreach( error_list_flat.error_flatRow re
				         in ell.error_flat.Rows )
				{
					WSType w = wsc.WSType_GetByItemTypeName( re.type );

					string pname = "";
					switch(
						(ErrorCode)System.Convert.ToInt32(
							re.code, CultureInfo.InvariantCulture) )
					{
						case ErrorCode.NotExists	:
							try
							{
								pname = re.property;
								w.WSTypeProperty_Remove( pname );
							} catch(System.Data.StrongTypingException)
							{
								w.IsValid = false;
							}
						break;
						case ErrorCode.DifferentType 	:
						case ErrorCode.DifferentDataSource :
						case ErrorCode.HasDifferentRelated :
							pname = re.property;
							w.WSTypeProperty_Remove( pname );
						break;
						case ErrorCode.HasDifferentSource	:
							WSType w2 = wsc.WSType_GetByItemTypeName( re.expected );
							w2.AssociatedType_Remove( w ); 
						break;
						default:
						break;
					}
				}
			}
			
			/// <summary>
			/// Returns true only when the dialog ends with OK. The caller then clears the error
			/// panel and rebuilds the type tree.
			/// </summary>
			public bool Run()
			{
				FixListDlg fd = new FixListDlg();
				fd.FixStringList = BuildFixStringList();
				if(fd.ShowDialog()==DialogResult.OK)
				{
					FixProcessor();
					LinkParentChildTypeNodes( _tTree.Nodes );
					return true;
				}
				return false;
			}
			
			// проставить связи, которых нет из-за ошибок в WSC,
			//  но отобразились в дереве.
			void LinkParentChildTypeNodes(TreeNodeCollection nodes)
			{
				if (nodes.Count == 0)
					return;

                // All nodes in one collection share a parent, so nodes[0].Parent serves the whole
                // level. At the top level it is null, and only the recursion runs.
                TreeNode parent = nodes[0].Parent;

                WSType pwt = (parent == null) ? null : parent.Tag as WSType;

                // Any checked node whose Tag is a WSType is linked to the parent's WSType if that
                // association is missing. Every node is recursed into, checked or not.
                foreach (TreeNode node in nodes)
				{
					if (node.Checked && pwt != null)
					{
                        WSType cwt = node.Tag as WSType;
                        if (cwt != null && pwt.AssociatedType_Get(cwt) == null)
                        {
                            pwt.AssociatedType_Add(cwt);
                        }
					}

					LinkParentChildTypeNodes(node.Nodes);
				}
			}
			
			/// <summary>
			/// Builds one message per error row in table order, matching what FixProcessor will do.
			/// An unknown code adds an empty string. A row that throws StrongTypingException
			/// outside the NotExists case, because a column it reads is empty, is left out
			/// entirely.
			/// </summary>
			static string[] BuildFixStringList()
			{
				ArrayList duplicate_tid = new ArrayList(0);
				
				error_list_flat _error_flat = _errorListPanelMngr.ErrorList;
				
				foreach( error_list_flat.error_flatRow re
				         in _error_flat.error_flat.Rows )
				{
					try
					{
						string r = "";

                        ErrorCode ec = (ErrorCode)System.Convert.ToInt32(re.code, CultureInfo.InvariantCulture);
                        switch ( ec  )
						{
							case ErrorCode.NotExists:
								try
								{
									string pname = re.property;
									
									r = string.Format(
										CultureInfo.InvariantCulture,
										"Property '{0}' will be removed from type '{1}'",
										pname, re.type );
								}
								catch(System.Data.StrongTypingException)
								{
									r = string.Format( CultureInfo.InvariantCulture,
										               "Type '{0}' will be removed.",
										               re.type ) ;
								}
								break;
								
							case ErrorCode.DifferentType :
								r = string.Format( CultureInfo.InvariantCulture,
									"Property '{0}' will be removed from type '{1}'",
									re.property, re.type );
								break;
							
							case ErrorCode.DifferentDataSource:
								r = string.Format( CultureInfo.InvariantCulture,
									"Property '{0}' will be removed from type '{1}'.",
									re.property, re.type );
								break;
							
							case ErrorCode.HasDifferentRelated:
								r = string.Format( CultureInfo.InvariantCulture,
									"Related '{0}' of type '{1}' will be unlinked from type '{2}'",
									re.property, re.current, re.type );
								break;
							
							case ErrorCode.HasDifferentSource :
								r = string.Format( CultureInfo.InvariantCulture,
									"Child type '{0}' will be unlinked from parent type '{1}'",
									re.type, re.expected );
								break;
							default:
								break;
						}                        
						duplicate_tid.Add(r);
					}
					catch(System.Data.StrongTypingException)
					{
					}
				}
                return (string[])duplicate_tid.ToArray(typeof(string));
			}

		}

		/// Select a node press on a button in panel 'Error list'
		internal class ErrorLookup
		{
			/// <summary>
			/// Static context set once by LinkContext from the constructor.
			/// </summary>
			static GetWSConfiguration GetWSC;
			static TreeView _tTree;
			static TreeView _pTree;
			
			/// <summary>
			/// Only static members are used, so no instances are created.
			/// </summary>
			private ErrorLookup(){}
			
			internal static void LinkContext(
				GetWSConfiguration wsc, TreeView tTree, TreeView pTree )
			{
				GetWSC = wsc;
				_tTree = tTree;
				_pTree = pTree;
			}
			
			/// <summary>
			/// Matches on the Name of each node's Tag. If no node matches, SelectedNode is set to
			/// null, which clears the selection. A null name or an empty collection returns without
			/// touching the selection.
			/// </summary>
			static void SelectProperty( TreeNodeCollection nodes, string pName )
			{
				if(pName==null)
					return;
				if(nodes.Count==0)
					return;
				TreeNode propertyNode = null;
				foreach( TreeNode n in nodes )
				{
					PropertyInfo pi = (PropertyInfo)n.Tag;
					if(pi.Name == pName)
					{
						propertyNode = n;
						break;
					}
				}
				_pTree.SelectedNode = propertyNode;
				_pTree.Select();
			}
			
			/// <summary>
			/// Handles two cases. A type that is in the tree has its node selected; selecting it
			/// fires AfterSelect, which rebuilds the property tree before the property is searched.
			/// Otherwise the first type whose PTI map holds this name becomes the parent. Its node
			/// is selected, and its top-level property named by ptiName is expanded before the
			/// property is searched among that node's children.
			/// </summary>
			internal static void Lookup(string typeName, string pName)
			{
				WSConfiguration wsc = GetWSC();
				
				WSType wstype = wsc.WSType_GetByItemTypeName( typeName );
				if(wstype == null)
				{
					MessageBox.Show((IWin32Window)null, "Can't find type!", "", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return;
				}
				
				if(wstype.IsInTree)
				{
					TreeNode typeNode = Reconcile.findInBranchByName(
					                   	_tTree.Nodes, wstype.Name );
					ExpandParentsChainAndSelectNode( typeNode );
					SelectProperty( _pTree.Nodes, pName );
					return;
				}
				
				PTIType ptit = null;
				WSType wsparent = null;
				
				WSType[] atl = wsc.Types;
				for( int i = 0; i < atl.Length && ptit == null; i++ )
				{
					WSType pwt = atl[i];
					PTIType[] ptil = pwt.AssociatedPTITypesMap;
					for( int j = 0; j < ptil.Length && ptit == null; j++ )
					{
						PTIType xptit = ptil[j];
						if(xptit.wstype.Name == typeName)
						{
							ptit		= xptit;
							wsparent	= pwt;
						}
					}
				}
				
				if(ptit == null)
				{
					MessageBox.Show((IWin32Window)null, "Can't find type!", "", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return;
				}
				
				TreeNode parentTypeNode = Reconcile.findInBranchByName( _tTree.Nodes, wsparent.Name );
				ExpandParentsChainAndSelectNode( parentTypeNode );
				
				foreach( TreeNode n in _pTree.Nodes )
				{
					PropertyInfo pi = (PropertyInfo)n.Tag;
					if(pi.Name == ptit.ptiName)
					{
						n.Expand();
						SelectProperty( n.Nodes, pName );
						break;
					}
				}
			}
			
			/// <summary>
			/// Expands every ancestor so the node is visible, then selects it and moves focus to
			/// the type tree.
			/// </summary>
			private static void ExpandParentsChainAndSelectNode(TreeNode node)
			{
				TreeNode n = node;
				while (n.Parent != null)
				{
					n = n.Parent;
					n.Expand();
				}
				_tTree.SelectedNode = node;
				_tTree.Select();
			}
			
		}
		
		// простой getter для делегата
		internal WSConfiguration GetWSC()	{ return wsConfiguration; }
		
		/// <summary>
		/// Set from the presence of a locked_by_id child in the loaded item; together with isValid
		/// it decides whether anything can be edited.
		/// </summary>
		private bool m_EnableEdit = true;
		/// <summary>
		/// These two flags are cleared while ShowTypeAlias or ShowPropertyAlias fills a text box,
		/// so the TextChanged handlers don't write the shown value back and save.
		/// </summary>
		private bool textBox_typeAlias_TextChanged_enabled = true;
		private bool textBox_propertyAlias_TextChanged_enabled = true;
		
		private errorListPanelMngr _errorListPanelMngr;
		/// <summary>
		/// The BeforeCheck locks cancel every check change in their tree. The AfterCheck locks make
		/// the handler skip all model updates. _lock_Types_AfterCheck is static and is shared by
		/// every instance.
		/// </summary>
		private bool _lock_Types_BeforeCheck;
		private static bool _lock_Types_AfterCheck;
		private bool _lock_props_BeforeCheck;
		private bool _lock_props_AfterCheck;
		/// <summary>
		/// While true, PatchFormItem does not save. It is set through SetInit and briefly inside
		/// button_save_Click.
		/// </summary>
		private bool _init_inprogress_f;
		private WSConfiguration wsConfiguration;
		/// <summary>
		/// Result of the last ValidateConfiguration; false makes the editor read-only and shows the
		/// fix button.
		/// </summary>
		private bool isValid = true;
		/// <summary>
		/// Reused for every removal and cleared before each use.
		/// </summary>
		private GarbageList _garbageList = new GarbageList();
		private PTITreeViewState _PTITreeViewState;
		private Reconcile _reconcile;
		/// <summary>
		/// Initializes a new instance of the WscEditor.
		/// </summary>
		public WscEditor()
		{
			// Must run first, because the context wiring below captures the tree views and the
			// error panel manager that it creates.
			InitializeComponent();

			// To avoid unwanted font style change.
			TypeTreeNode.DefaultFont = this.Font;

			_PTITreeViewState = new PTITreeViewState( innovatorTypesTreeView, treeView_properties );
			
			_reconcile = new Reconcile( innovatorTypesTreeView );

			// Start sub-controler of this control
			ErrorLookup.LinkContext( new GetWSConfiguration( GetWSC ) , innovatorTypesTreeView, treeView_properties );
			ErrorFix.LinkContext( new GetWSConfiguration( GetWSC ) , _errorListPanelMngr, innovatorTypesTreeView );
			// Only Run is called on this instance; the data it uses comes from the static context
			// linked just above.
			errorFix = new ErrorFix();
		}

        #region Implementing IWscEditorComIncoming
        /// <summary>
        /// Raised with no arguments by the add button, which then saves. AddType is the entry that
        /// actually places a type in the tree.
        /// </summary>
        public event OnAddEventHandler OnAdd;
        
        public event OnFindCustomActionEventHandler OnFindCustomAction;
        
		/// <summary>
		/// Wraps the COM connector in a ComISConnection and gives it to MyIomFactory, which
		/// IOM_IsActionExists later uses. Init runs this before any loading.
		/// </summary>
		private static void InitConnection(Object connector)
		{
			ComISConnection cis = new ComISConnection();
			cis.Implementation = connector;
			MyIomFactory.Init(cis);
		}

		/// <summary>
		/// Init a editor of WSC data.
		/// </summary>
		/// <param name="connector">need object that implement a "IRemoteService" interface</param>
		/// <param name="item">need object that implement a "IXMLDOMElement" interface</param>
		/// <exception cref="ArgumentNullException">Thrown when connector is null</exception>
		/// <exception cref="ArgumentException">Thrown when item isn't a IXMLDOMElement</exception>
		public void Init(object connector, object item)
		{
			// Both arguments are checked before InitControlsView clears the views and resets all
			// lock flags.
			if (connector == null)
			{
				throw new ArgumentNullException("connector");
			}
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			InitControlsView();

			InitConnection(connector);

			IXMLDOMElement formItem = item as IXMLDOMElement;
			if (formItem == null)
			{
				throw new ArgumentException("Can't convert item of type object to MSXML2.IXMLDOMElement");
			}

			string action = formItem.GetAttribute("action") as String;
			string id = formItem.GetAttribute("id") as string;
			IXMLDOMNode ret = formItem.SelectSingleNode("./Relationships");
			// "add" builds from the element without validation. Otherwise the configuration is
			// loaded by id when the element has no Relationships child, or from the element itself
			// when it does; either way it is validated.
			if(action == "add")
			{
			   	New( formItem );
				m_EnableEdit=true;
			}
			else
			{
				if( ret == null )
				{
					Load(id);
				}
				else
				{
					Load( formItem );
				}
				wsConfiguration.FormItem = formItem;
				IXMLDOMNode lockedBy = formItem.SelectSingleNode("./locked_by_id");
				// Editing is allowed only when the item has a locked_by_id child.
				m_EnableEdit = (lockedBy != null);
			}
			// EnableEdit runs after loading, so the code-driven checks made by ShowTypes happen
			// while the BeforeCheck locks are still open. The fix button is enabled by the lock
			// state alone but is visible only when the configuration is invalid.
			EnableEdit(m_EnableEdit & isValid);
			EnableFixButton(m_EnableEdit);
			
			if( innovatorTypesTreeView.Nodes.Count > 0 )
			{
				// Selecting the first node fires AfterSelect, which fills the property, action and
				// alias views.
				innovatorTypesTreeView.SelectedNode = innovatorTypesTreeView.Nodes[0];
			}
		}

		/// <summary>
		/// Add a type to the tree
		/// </summary>
		/// <param name="name">type name</param>
		/// <exception cref="ArgumentException">Thrown if the type is already exists in the tree</exception>
		public void AddType(string name)
		{
			// Add a node to a tree
			TreeNode cur_node = null;
			
			// Throws if the name already exists anywhere in the tree; the comparison is
			// case-sensitive. The new node is added unchecked, so it becomes part of the
			// configuration only once the user checks it.
			int r = _reconcile.Run( name, out cur_node );
			if(r==Reconcile.ALREADY_EXISTS)
				throw new ArgumentException("Type is already exists in types tree", "name");
			
			ExpandParentsChainAndSelectNode(cur_node);
		}
		
		public void SetCustomAction(string name)
		{
			// A null or empty name leaves the custom action box empty.
			textBox_CustomAction.Text = "";
			if (string.IsNullOrEmpty(name))
			{
				return;
			}

			textBox_CustomAction.Text = name;
		}

		public void SetInit(Boolean init)
		{
			_init_inprogress_f = init;
		}

        #endregion
		private void InitControlsView()
		{
			_lock_props_AfterCheck = false;
			_lock_props_BeforeCheck = false;
			_lock_Types_AfterCheck = false;
			_lock_Types_BeforeCheck = false;

			innovatorTypesTreeView.Nodes.Clear();
			treeView_properties.Nodes.Clear();
			actionsListBox.Items.Clear();
		}
		
		/// <summary>
		/// With f false, the BeforeCheck handlers cancel every check change in both trees. The
		/// trees stay browsable but their checkboxes cannot change.
		/// </summary>
		private void EnableEdit(bool f)
		{
			_lock_Types_BeforeCheck	= !f;
			_lock_props_BeforeCheck	= !f;
			textBox_typeAlias.Enabled 		= f;
			EnableAddRemoveButtons(f);
			EnableEditPropertiesActions(f);
		}

		private void EnableAddRemoveButtons(bool f)
		{
			button_addToTopLevel.Enabled = f;
			// ImageIndex 0 and 2 are the enabled images and 1 and 3 the disabled ones for the add
			// and delete buttons.
			button_addToTopLevel.ImageIndex = f ? 0 : 1;
			button_delete.Enabled = f;
			button_delete.ImageIndex = f ? 2 : 3;
		}	
		
		private void EnableFixButton(bool f)
		{
			button_fixConfig.Enabled = f;
			button_fixConfig.Visible = !isValid;
		}

		private void EnableEditPropertiesActions(bool f)
		{
			actionsListBox.Enabled 		= f;
			treeView_properties.Enabled = f;
			button_FindCustomAction.Enabled = f;
			textBox_CustomAction.Enabled = f;
			textBox_propertyAlias.Enabled = f;
		}

		/// <summary>
		/// Selecting the node fires AfterSelect, which refreshes the right-hand panes.
		/// </summary>
		private void ExpandParentsChainAndSelectNode(TreeNode node)
		{
			TreeNode n = node;
			while (n.Parent != null)
			{
				n = n.Parent;
				n.Expand();
			}
			innovatorTypesTreeView.SelectedNode = node;
			innovatorTypesTreeView.Select();
		}

		// Commit changes to WSConfiguration
		[System.Diagnostics.Conditional("IEHC")]
		private void PatchFormItem()
		{
			// block from WSConfiguration to FormItem.
			if (_init_inprogress_f)
			{
				return;
			}

			// Runs after each model change, so every accepted edit is saved immediately.
			wsConfiguration.Save();
		}

		#region loaders
		// Load FormItem from IOM Server
		private void Load(string id)
		{
			// The error list is loaded before ShowTypes so that ErrorMarkType can colour the nodes
			// as they are built.
			wsConfiguration = WSConfiguration.Load(id);
			ValidateConfiguration();
			ShowTypes();
		}

		// Try Load FormItem
		private void Load(IXMLDOMElement dom)
		{
		   wsConfiguration = WSConfiguration.Load(dom);
		   ValidateConfiguration();
		   ShowTypes();
		}

		// New from FormItem (if FormItem doesn't have WSC)
		private void New(IXMLDOMElement dom)
		{
			// No validation runs here. ShowNode with nothing selected disables the edit panes and
			// clears the action and property views.
			wsConfiguration = WSConfiguration.Load(dom);
			wsConfiguration.FormItem = dom;
			
			ShowTypes();
			ShowNode();
			// default value
			_errorListPanelMngr.Clear();
			_errorListPanelMngr.Hide();

			button_fixConfig.Visible = false;
			button_fixConfig.Enabled = false;
		}

		#endregion

		// fill the type tree
		private void ShowTypes()
		{
			// Under Mono, Clear collapses each node first; emptying the tree changes no type.
			innovatorTypesTreeView.AfterCollapse -= innovatorTypesTreeView_AfterCollapse;
			innovatorTypesTreeView.Nodes.Clear();
			innovatorTypesTreeView.AfterCollapse += innovatorTypesTreeView_AfterCollapse;

			TreeNode node = null;
			// Types marked invalid are skipped. Existing in-tree types are placed through
			// Reconcile, which may return a node already built as another type's child. Setting
			// Checked on an attached node fires AfterCheck, which registers the type through
			// WSType_Add. DoExpand is applied only when a node is newly checked.
			foreach (WSType fi in wsConfiguration.Types)
			{
				if (!fi.IsValid)
				{
					continue;
				}
				if (fi.IsExists)
				{
					if (fi.IsInTree)
					{
						int r = _reconcile.Run( fi.Name, out node );
						ErrorMarkType( node );
						if(!node.Checked)
						{
							node.Checked = true;
							if(fi.DoExpand)
								node.Expand();
						}
					}
				} else
				{
					// A type that no longer exists gets a plain red top-level node tagged with its
					// WSType, with no relationship subtree.
					node = new TreeNode(fi.Name);
					node.Tag = fi;
					innovatorTypesTreeView.Nodes.Add(node);
					node.ForeColor = ErrorColor.NotExists;
					node.Checked = true;
				}
			}
		}

		#region validate
		/// <summary>
		/// Validate the WSC tree.
		/// </summary>
		private void ValidateConfiguration()
		{
			_errorListPanelMngr.Clear();
			
			// A null result means no errors. Any other string is loaded into the error panel,
			// which is then shown.
			string errors = wsConfiguration.Validate();
			if(errors == null)
			{
				isValid = true;

				_errorListPanelMngr.Hide();
                return;
			}
			
			isValid = false;
			
			_errorListPanelMngr.Show();
			_errorListPanelMngr.LoadXML( errors );
		}
		#endregion

		/// <summary>
		/// Counts levels from 1 at the top: a child of a root node returns 2.
		/// </summary>
		private static int GetNodeLevel(TreeNode curNode)
		{
			int i = 1;
			while (curNode.Parent != null)
			{
				curNode = curNode.Parent;
				i++;
			}
			return i;
		}

		#region fontstyle property flags functions
		
		private void SetRegularFont(TreeNode node)
		{
			node.NodeFont = new Font(this.Font, FontStyle.Regular);
		}
		#endregion
		#region property error marking functions
		private void ErrorMarkProperty(string typeName, TreeNode pnode)
		{
			// Colours the node purple if the panel holds any error for this type and property
			// pair.
			PropertyInfo pi = (PropertyInfo) pnode.Tag;
			ErrorCode[] ecl = _errorListPanelMngr.GetPropertyErrors(typeName, pi.Name );
			
			if( ecl.Length > 0 )
				pnode.ForeColor = ErrorColor.Else;
		}
		
		private void ErrorMarkType( TreeNode tnode )
		{
			
			ItemTypeInfo type = (ItemTypeInfo) tnode.Tag;
			ErrorCode[] ecl = _errorListPanelMngr.GetTypeErrors( type.Name );
			
			if( ecl.Length > 0 )
				tnode.ForeColor = ErrorColor.Else;
		}
		#endregion
		#region property functions
		/// <summary>
		/// Relabels the node as "name [ datasource ]" and adds one child per property of the data
		/// source type. If the parent node is already checked, configured properties come out
		/// checked and are tagged with their WSTypeProperty, and "id" is always checked. Nodes are
		/// still detached here, so setting Checked fires no check events.
		/// </summary>
		private void AddPTISubTree(TreeNode PTINode, PropertyInfo PTIpropInfo)
		{
			PTINode.Text = PTIpropInfo.Name + " [ " + PTIpropInfo.DataSource + " ]"; 
			ItemTypeInfo PTIitemTypeInfo = new ItemTypeInfo(PTIpropInfo.DataSource);
			PropertyInfo[] PTIproperties = PTIitemTypeInfo.GetItemTypeProperties((CheckBox_ShowSystemProperties.Checked) ? PropTypeFilter.All : PropTypeFilter.NonSystem);
			WSType wsType = PTINode.Checked ? wsConfiguration.WSType_GetByItemTypeName(PTIitemTypeInfo.Name) : null;
			TreeNode PTIchildNode;
			WSTypeProperty PTIwsTypeProperty;
			foreach (PropertyInfo PTIprop in PTIproperties)
			{
				PTIchildNode = new TreeNode(PTIprop.Name);
				PTIchildNode.Tag = PTIprop;
				ErrorMarkProperty( PTIitemTypeInfo.Name, PTIchildNode );
				if (wsType != null)
				{
					PTIwsTypeProperty = wsType.WSTypeProperty_GetByName(PTIprop.Name);
					if (PTIwsTypeProperty != null)
					{
						PTIchildNode.Checked = true;
						PTIchildNode.Tag = PTIwsTypeProperty;
					}
				}
				if ((PTIprop.Name == "id") && PTINode.Checked)
					PTIchildNode.Checked = true;
					
				
				PTINode.Nodes.Add(PTIchildNode);
			}
			// Configured properties flagged as missing don't appear in the server's property list,
			// so they are appended as separate red nodes.
			if(wsType != null)
			{
				TreeNode[] ptn = GetInvalidPropertiesNodes(wsType);
				PTINode.Nodes.AddRange( ptn );
			}
		}

		/// <summary>
		/// Discards and rebuilds the whole property tree for the selected type. wsType is set only
		/// when the type node is checked, and its Tag is then treated as a WSType. A type that no
		/// longer exists shows no properties.
		/// </summary>
		private void ShowProperties()
		{
			treeView_properties.Nodes.Clear();

			textBox_propertyAlias.Enabled = false;
			if (innovatorTypesTreeView.SelectedNode == null)
			{
				return;
			}
			
			TreeNode selectedTreeNode = innovatorTypesTreeView.SelectedNode;
			ItemTypeInfo itemTypeInfo = (ItemTypeInfo)selectedTreeNode.Tag;
			WSType wsType = selectedTreeNode.Checked ? (WSType)itemTypeInfo : null;

			if (!itemTypeInfo.IsExists)
			{
				return;
			}

			PropertyInfo[] properties = itemTypeInfo.GetItemTypeProperties((CheckBox_ShowSystemProperties.Checked) ? PropTypeFilter.All : PropTypeFilter.NonSystem);

			TreeNode childNode;
			WSTypeProperty wsTypeProperty;
			foreach (PropertyInfo prop in properties)
			{
				childNode = new TreeNode(prop.Name);
				childNode.Tag = prop;
				if (wsType != null)
				{
					ErrorMarkProperty(wsType.Name, childNode);

					wsTypeProperty = wsType.WSTypeProperty_GetByName(prop.Name);
					if (wsTypeProperty != null)
					{
						// update DataSource value
						wsTypeProperty.DataSource = prop.DataSource;
						childNode.Checked = true;
						childNode.Tag = wsTypeProperty;
					}
				}

				// Only item-valued properties with a data source get a sub-tree, and names
				// matching notExpandedPTI are excluded. The child's Checked state is set first
				// because AddPTISubTree reads it.
				if (prop.Type == "item" && !String.IsNullOrEmpty(prop.DataSource)  && !ItemTypeInfo.notExpandedPTI.IsMatch(prop.Name) )
				{
					AddPTISubTree( childNode, prop);
				}

				treeView_properties.Nodes.Add( childNode );
			}

			if( wsType != null )
			{
				TreeNode[] ptn = GetInvalidPropertiesNodes(wsType);
				treeView_properties.Nodes.AddRange( ptn );
			}
		}

		/// <summary>
		/// Builds one red, checked node per configured property that has a NotExists error, so such
		/// a property stays visible and can be unchecked. The loop breaks after the first matching
		/// code, so a property with several errors still gets only one node.
		/// </summary>
		private TreeNode[] GetInvalidPropertiesNodes(WSType wstype)
		{
			ArrayList pnl= new ArrayList(0);

			WSTypeProperty[] pal = wstype.Properties;
			foreach( WSTypeProperty p in pal )
			{
				ErrorCode[] ecl = _errorListPanelMngr.GetPropertyErrors( wstype.Name, p.Name );

				foreach( ErrorCode ec in ecl )
				{
					if(ec == ErrorCode.NotExists)
					{
						TreeNode tpn	= new TreeNode(p.Name);
						tpn.ForeColor	= ErrorColor.NotExists;
						tpn.Tag			= p ;
						
						// The lock is set and then restored around the assignment; the node is not
						// yet in a tree when Checked is set.
						bool l = _lock_props_BeforeCheck;
						_lock_props_BeforeCheck = true;
						tpn.Checked 	= true;
						_lock_props_BeforeCheck = l;
						
						pnl.Add( tpn );
						break;
					}
					
				}
			}
			return (TreeNode[]) pnl.ToArray(typeof(TreeNode));
		}
		
		#endregion

		private void ShowActions()
		{
			actionsListBox.Items.Clear();
			textBox_CustomAction.Clear();

			if (innovatorTypesTreeView.SelectedNode == null)
			{
				return;
			}

			TreeNode selectedTreeNode = innovatorTypesTreeView.SelectedNode;
			ItemTypeInfo itemTypeInfo = (ItemTypeInfo)selectedTreeNode.Tag;

			if (!itemTypeInfo.IsExists)
			{
				return;
			}

			// Declared actions are matched by name and come out checked when the type configures
			// them. Custom actions, those with a non-null Custom_action_name, are appended
			// afterwards as already-checked WSTypeAction items.
			ActionInfo[] declaredActions = ItemTypeInfo.GetItemTypeActions();
			WSType wsType = selectedTreeNode.Checked ? wsConfiguration.WSType_GetByItemTypeName(itemTypeInfo.Name) : null;

			// Under Mono, adding a checked item raises ItemCheck; showing the actions changes none.
			actionsListBox.ItemCheck -= actionsListBox_ItemCheck;
			for (int i = 0; i < declaredActions.Length; i++)
			{
				bool isChecked = false;
				if (wsType != null)
				{
					WSTypeAction action = wsType.WSTypeAction_GetByName(declaredActions[i].Name);
					isChecked = (action != null);
				}
				actionsListBox.Items.Add(declaredActions[i], isChecked);
			}

			if (wsType != null)
			{
				WSTypeAction[] actions = wsType.Actions;
				for (int i = 0; i < actions.Length; i++)
				{
					if (actions[i].Custom_action_name != null)
						actionsListBox.Items.Add(actions[i], true);
				}
			}
			actionsListBox.ItemCheck += actionsListBox_ItemCheck;
		}

		private void ShowNode()
		{
			// The edit panes are enabled only when a checked type is selected, the configuration
			// is valid and editing is allowed.
			EnableEditPropertiesActions(innovatorTypesTreeView.SelectedNode != null &&
				innovatorTypesTreeView.SelectedNode.Checked && isValid && m_EnableEdit);
			
			ShowActions();

			ShowProperties();

			ShowTypeAlias();
		}

		private void ShowTypeAlias()
		{
			textBox_typeAlias_TextChanged_enabled = false;
			textBox_typeAlias.Text = "";
			if (innovatorTypesTreeView.SelectedNode != null &&
				innovatorTypesTreeView.SelectedNode.Checked)
			{
				// A checked node's Tag holds the WSType that WSType_Add stored when the node was
				// checked.
				WSType wsType = (WSType)innovatorTypesTreeView.SelectedNode.Tag;
				textBox_typeAlias.Text = wsType.Alias;
			}
			textBox_typeAlias_TextChanged_enabled = true;
		}

		private void ShowPropertyAlias()
		{
			textBox_propertyAlias_TextChanged_enabled = false;
			textBox_propertyAlias.Enabled = false;
			textBox_propertyAlias.Text = "";
			// The "id" property never gets an editable alias; the comparison ignores case.
			if ( treeView_properties.SelectedNode != null && 
				 treeView_properties.SelectedNode.Checked && 
				 treeView_properties.SelectedNode.Text.ToUpper(CultureInfo.InvariantCulture) != "id".ToUpper(CultureInfo.InvariantCulture) &&
				 isValid && 
				 m_EnableEdit)
			{
				textBox_propertyAlias.Enabled = true;

				WSTypeProperty wsTypeProperty = (WSTypeProperty)treeView_properties.SelectedNode.Tag;
				textBox_propertyAlias.Text = wsTypeProperty.Alias;
			}
			textBox_propertyAlias_TextChanged_enabled = true;
		}

		#region WSType procedures

		/// <summary>
		/// Registers the type under its parent's WSType, or at the top level when there is no
		/// parent or the parent is not a WSType. The node's current expansion state is recorded,
		/// and children that are already checked are linked. The Tag is replaced by the returned
		/// WSType, which later handlers cast to.
		/// </summary>
		private void WSType_Add(TreeNode curNode)
        {
            TreeNode parentNode = curNode.Parent;
            WSType cwt = wsConfiguration.WSType_Add(parentNode == null ? null : parentNode.Tag as WSType, null, (ItemTypeInfo)curNode.Tag, curNode.IsExpanded, true);
            curNode.Tag = cwt;
            foreach (TreeNode node in curNode.Nodes)
            {
                if (node.Checked)
                {
                    WSType swt = node.Tag as WSType;
                    cwt.AssociatedType_Add(swt);
                }
            }
        }

		/// <summary>
		/// Counts references to the type from every other type, through both AssociatedTypes and
		/// the PTI maps. It returns true as soon as the count reaches 2, and also when it ends at
		/// exactly 1, so it returns false only when there are no references at all. Example:
		/// referenced by A as an associated type and by B through a PTI gives a count of 2, and the
		/// result is true.
		/// </summary>
		private bool IsWSTypeSingleReferencedByCheckedTreeNodes(
			WSType wstype)
		{
			int ref_count = 0;
			foreach( WSType w in wsConfiguration.Types )
			{
				if(w.Name!=wstype.Name)
				{
					WSType[] wl = w.AssociatedTypes;
					foreach(WSType ww in wl)
					{
						if(ww.Name == wstype.Name)
						{
							ref_count++;
							if(ref_count==2)
								return true;
						}
					}
					PTIType[] pl = w.AssociatedPTITypesMap;
					foreach(PTIType p in pl)
					{
						if(p.wstype.Name == wstype.Name)
						{
							ref_count++;
							if(ref_count==2)
								return true;
						}
					}
				}
			}
			
			if(ref_count==1)
				return true;

			return false;
		}
		#endregion

		#region custom actions

		/// <summary>
		/// Runs a "get" on Action filtered by name; any error result counts as the action being
		/// absent.
		/// </summary>
		private static bool IOM_IsActionExists(string name)
		{
			Item action = MyIomFactory.CreateItem("Action", "get");
			action.setProperty("name", name);
			Item res = action.apply();
			return !res.isError();
		}

		/// <summary>
		/// The duplicate check runs before the server query, and either failure throws an
		/// ArgumentException that button_AddAction_Click turns into a message box. A null
		/// SelectedNode is ruled out by that caller.
		/// </summary>
		private void AddCustomAction(string name)
		{
			WSType wstype = (WSType)innovatorTypesTreeView.SelectedNode.Tag;
			if (wstype.WSTypeAction_GetByCustomName(name) != null)
			{
				throw new ArgumentException("Action \"" + name + "\"already exists in the list.", "name");
			}
			if (!IOM_IsActionExists(name))
			{
				throw new ArgumentException("There is no \"" + name + "\" Action in Innovator.", "name");
			}

			WSTypeAction wstypeaction = wstype.WSTypeAction_Add(name);
			actionsListBox.Items.Add(wstypeaction, true);
		}
		#endregion
		/// <summary>
		/// Counts direct children only.
		/// </summary>
		private static int GetChildrenCheckedNodesCount(TreeNode parent)
		{
			int count = 0;
			foreach (TreeNode child in parent.Nodes)
			{
				if (child.Checked)
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Unchecks the node before its descendants. On an attached node, each uncheck fires
		/// AfterCheck, which detaches that type from the configuration.
		/// </summary>
		private void UncheckSubTree(TreeNode curNode)
		{
			if (curNode.Checked)
			{
				curNode.Checked = false;
			}
			
			TreeNodeCollection ChildNodes = curNode.Nodes;
			foreach (TreeNode childNode in ChildNodes)
			{
				UncheckSubTree(childNode);
			}
		}
		#region UI Events
		private void innovatorTypesTreeView_BeforeCheck(object sender, TreeViewCancelEventArgs e)
		{
			e.Cancel = _lock_Types_BeforeCheck;
		}

		/// <summary>
		/// Checking registers the type. Unchecking marks it as out of the tree and detaches it from
		/// its parent's WSType and from its checked children. The type and its PTI types are then
		/// gathered and removed from the configuration. Both paths end by refreshing the panes and
		/// saving.
		/// </summary>
		private void innovatorTypesTreeView_AfterCheck(object sender, TreeViewEventArgs e)
		{
			if (_lock_Types_AfterCheck)
			{
				return;
			}
			
			TreeNode selectedNode = e.Node;
			WSType removedType = null;

			if (selectedNode.Checked)
			{
				// Add item type node to WSC
				WSType_Add(selectedNode);
			}
			else
			{
				removedType = (WSType) selectedNode.Tag;

				removedType.IsInTree = false;

				// Remove item type connection from WSC
				if (selectedNode.Parent != null)
				{
					TreeNode parentNode = selectedNode.Parent;
					WSType parentType = parentNode.Tag as WSType;
					if(parentType!=null)
						parentType.AssociatedType_Remove(removedType);	
				}
				foreach (TreeNode childNode in selectedNode.Nodes)
				{
					if (childNode.Checked)
					{
						WSType childType = childNode.Tag as WSType;
						removedType.AssociatedType_Remove(childType);
					}
				}
				// The shared list may still hold a previous removal.
				_garbageList.Clear();
				_garbageList.Add( removedType );
				wsConfiguration.RemoveGarbageTypesFromWSConfiguration( _garbageList );
			}

			ShowNode();
			PatchFormItem();
		}

		private void innovatorTypesTreeView_AfterSelect(object sender, TreeViewEventArgs e)
		{
			ShowNode();
		}

		/// <summary>
		/// Expansion is remembered only for checked nodes that have children. Collapsing any
		/// checked node clears the flag, and ShowTypes reads it to decide whether to expand a node.
		/// </summary>
		private void innovatorTypesTreeView_AfterExpand(object sender, TreeViewEventArgs e)
		{
			TreeNode selectedTreeNode = e.Node;
			if (selectedTreeNode.Nodes.Count > 0 && selectedTreeNode.Checked)
			{
				WSType wsType = (WSType)selectedTreeNode.Tag;
				wsType.DoExpand = true;
			}
		}

		private void innovatorTypesTreeView_AfterCollapse(object sender, TreeViewEventArgs e)
		{
			TreeNode selectedTreeNode = e.Node;
			if (selectedTreeNode.Checked)
			{
				WSType wsType = (WSType)selectedTreeNode.Tag;
				wsType.DoExpand = false;
			}
		}

		/// <summary>
		/// Cancels every change while locked. The "id" property can never be toggled, and a
		/// sub-tree property can change only while its parent property node is checked.
		/// </summary>
		private void treeView_properties_BeforeCheck(object sender, TreeViewCancelEventArgs e)
		{
			e.Cancel = _lock_props_BeforeCheck;
			if (e.Cancel)
			{
				return;
			}

			PropertyInfo pi = (PropertyInfo) e.Node.Tag;
			if( pi.Name == "id" )
			{
				e.Cancel = true;
			}
			if (e.Cancel)
			{
				return;
			}

			if (e.Node.Parent == null)
			{
				return;
			}

			e.Cancel = !e.Node.Parent.Checked;
		}

		/// <summary>
		/// For a top-level node, the property is added to or removed from the selected type, and
		/// the node's sub-tree is expanded or collapsed with it. For a sub-tree node, the change
		/// goes to the PTI type behind the parent property, and the PTI entry is created on first
		/// use.
		/// </summary>
		private void treeView_properties_AfterCheck(object sender, TreeViewEventArgs e)
		{
			if (_lock_props_AfterCheck)
			{
				return;
			}

			if (e.Node.Parent == null) //Case when change checked common property
			{
				WSType wsType = (WSType)innovatorTypesTreeView.SelectedNode.Tag;
				PropertyInfo pi = (PropertyInfo)e.Node.Tag;
				if (e.Node.Checked)
				{
					// Add Property (objec to WSC for item type selected by user.
					wsType.WSTypeProperty_Add( pi);
					e.Node.Tag = wsType.WSTypeProperty_GetByName(pi.Name);
				}
				else
				{
					 // Remove Property (objec for item type selected by user) from WSC
					wsType.WSTypeProperty_Remove(pi.Name);
				}
				if (e.Node.Nodes.Count != 0)
				{
					// collapse/expand child node 
					if (e.Node.Checked)
					{
						e.Node.Expand();
					}
					else
					{
						e.Node.Collapse();
					}
				}
			}
			else
			{
				WSType wst = (WSType) innovatorTypesTreeView.SelectedNode.Tag;
				TreeNode pn = e.Node.Parent;
				PropertyInfo ppi = (PropertyInfo)pn.Tag;
				PTIType ptit = wst.AssociatedPTIType_Get(ppi.Name);
				PropertyInfo pi = (PropertyInfo) e.Node.Tag;
				if (e.Node.Checked)
				{
					if ( ptit == null )
					{
						wst.AssociatedPTIType_Add( ppi );
						ptit = wst.AssociatedPTIType_Get(ppi.Name);
					}
					ptit.wstype.WSTypeProperty_Add( pi );
					e.Node.Tag = ptit.wstype.WSTypeProperty_GetByName( pi.Name );
				} else
				{
					// The count is taken after the change. Example: with "id" and "name" checked,
					// unchecking "name" leaves 1, so the parent property is also removed from the
					// type.
					if( GetChildrenCheckedNodesCount(pn) == 1 )
					{
						wst.WSTypeProperty_Remove( ppi.Name );
					}
					ptit.wstype.WSTypeProperty_Remove( pi.Name );
				}
			}

			PatchFormItem();
			
			// ShowProperties replaces every node, so the selection and expansion are saved around
			// it and matched back by name.
			_PTITreeViewState.SaveState();
			ShowProperties();
			_PTITreeViewState.LoadState();
		}

		private void treeView_properties_AfterSelect(object sender, TreeViewEventArgs e)
		{
			ShowPropertyAlias();
		}

        private void button_addToTopLevel_Click(object sender, EventArgs e)
        {
            OnAdd();
            PatchFormItem();
        }

        private void button_delete_Click(object sender, EventArgs e)
        {
            // Only top-level nodes can be deleted. Unchecking the subtree first fires AfterCheck
            // for each checked node, which takes those types out of the configuration before the
            // nodes are removed.
            TreeNode selectedTreeNode = innovatorTypesTreeView.SelectedNode;
            if (selectedTreeNode == null)
            {
                MessageBox.Show(this, "Please, select node!", "", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            if (selectedTreeNode.Parent != null)
            {
                MessageBox.Show(this, "Please, select top level node!", "", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            UncheckSubTree(selectedTreeNode);
            innovatorTypesTreeView.Nodes.Remove(selectedTreeNode);
            ShowNode();
        }

		private void button_FindCustomAction_Click(object sender, EventArgs e)
		{
			OnFindCustomAction();
		}

		private void button_AddAction_Click(object sender, EventArgs e)
		{
			// An empty text box or no selected type does nothing.
			if (string.IsNullOrEmpty(textBox_CustomAction.Text))
			{
				return;
			}
			if (innovatorTypesTreeView.SelectedNode == null)
			{
				return;
			}

			try
			{
				AddCustomAction(textBox_CustomAction.Text);
			}
			catch (ArgumentException ex)
			{
				MessageBox.Show(this, ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}

			PatchFormItem();
		}

		private void button_save_Click(object sender, EventArgs e)
		{
			// After saving, the configuration is reloaded by the fixed id and revalidated. The
			// first node is then selected with _init_inprogress_f set, so PatchFormItem doesn't
			// save during that selection.
			wsConfiguration.Save();

			Load(WSCItemId);
			if (innovatorTypesTreeView.Nodes.Count > 0)
			{
				_init_inprogress_f = true;
				innovatorTypesTreeView.SelectedNode = innovatorTypesTreeView.Nodes[0];
				innovatorTypesTreeView.Select();
				_init_inprogress_f = false;
			}
		}

		private void button_validate_Click(object sender, EventArgs e)
		{
			// Repeats the validation shown to the user but leaves isValid and the edit state
			// unchanged.
			_errorListPanelMngr.Clear();
            
			string errors = wsConfiguration.Validate();
			if(errors == null)
			{
				_errorListPanelMngr.Hide();
                return;
			}

			_errorListPanelMngr.Show();
			_errorListPanelMngr.LoadXML( errors );
		}

		ErrorFix errorFix;
		private void button_fixConfig_Click(object sender, EventArgs e)
		{
			// The type locks are opened so that ShowTypes' code-driven checks pass BeforeCheck and
			// re-register each type through AfterCheck. Afterwards both locks are set, so later
			// type check changes are cancelled and ignored.
			if(errorFix.Run())
			{
				_errorListPanelMngr.Clear();
				_errorListPanelMngr.Hide();
				PatchFormItem();
				_lock_Types_BeforeCheck = false;
				_lock_Types_AfterCheck	= false;
				ShowTypes();
				_lock_Types_BeforeCheck = true;
				_lock_Types_AfterCheck = true;
				button_fixConfig.Enabled = false;
				button_fixConfig.Visible = false;
			}
		}
		private void textBox_typeAlias_TextChanged(object sender, EventArgs e)
		{
			// Writes the alias only when the change did not come from ShowTypeAlias and a checked
			// type is selected.
			if (textBox_typeAlias_TextChanged_enabled && innovatorTypesTreeView.SelectedNode != null && innovatorTypesTreeView.SelectedNode.Checked)
			{
				WSType wsType = (WSType)innovatorTypesTreeView.SelectedNode.Tag;
				wsType.Alias = textBox_typeAlias.Text;
				PatchFormItem();
			}
		}

		private void textBox_propertyAlias_TextChanged(object sender, EventArgs e)
		{
			// Same gate as the type alias; a checked property node's Tag holds its WSTypeProperty.
			if (textBox_propertyAlias_TextChanged_enabled && treeView_properties.SelectedNode != null && treeView_properties.SelectedNode.Checked)
			{
				WSTypeProperty wsTypeProperty = (WSTypeProperty)treeView_properties.SelectedNode.Tag;
				wsTypeProperty.Alias = textBox_propertyAlias.Text;
				PatchFormItem();
			}
		}

		private void CheckBox_ShowSystemProperties_CheckedChanged(object sender, EventArgs e)
		{
			ShowProperties();
		}

		/// <summary>
		/// Saves directly, without checking _init_inprogress_f.
		/// </summary>
		private void typeAliasLabel_Click(object sender, EventArgs e)
		{
			wsConfiguration.Save();
		}

		/// <summary>
		/// ItemCheck fires before the item's state changes, so the new state is read from
		/// e.NewValue. Custom entries are WSTypeAction items with a null Name, so their ToString
		/// supplies the name used to add or remove them.
		/// </summary>
		private void actionsListBox_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			WSType wsType = (WSType) innovatorTypesTreeView.SelectedNode.Tag;
			
			ActionInfo ai = (ActionInfo) actionsListBox.Items[e.Index];
			String aiName = ai.Name;
			if(aiName==null)
			{
				WSTypeAction wsta = (WSTypeAction) ai;
				aiName	= wsta.ToString();
			}
			if (e.NewValue == CheckState.Checked)
			{
				wsType.WSTypeAction_Add(aiName);
			}
			else
			{
				wsType.WSTypeAction_Remove(aiName);
			}
			PatchFormItem();
		}
		#endregion
	}
	#endregion
}

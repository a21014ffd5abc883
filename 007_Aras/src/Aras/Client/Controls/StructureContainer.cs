using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using Aras.Net;

namespace Aras.Client.Controls
{
	#region Interfaces
	[Guid("62B48AD9-C8DB-4b22-B784-F1D3A42C15AD")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisible(true)]
	public interface IStructureComIncoming
	{
		bool AllowDrop { get; set; }
		bool Editable { get; set; }
		int ExpandCategoryDelay { get; set; }		
		IStructureItemComIncoming GetItem(string id);
		IStructureItemComIncoming GetSelectedItem();
		IStructureItemComIncoming GetRootItem();
		void SetLayout(int layout);
		IStructureItemComIncoming SetRootItem(string label);
		void InitXML(string xml);
		IContextMenuWrapperComIncoming GetMenu();
	}


	[Guid("06F9F7B7-FA1D-4a7a-A3CB-3AAA413CF752")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisible(true)]
	public interface IStructureComEvents
	{
		[DispId(1610743809)]
		void StructureOnMenuClick(string text, IStructureItemComIncoming structureItem);

		[DispId(1610743810)]
		bool StructureOnMenuShow(IPointWrapperComIncoming WhereClicked, IStructureItemComIncoming structureItem);

		[DispId(1610743811)]
		void StructureOnClick(IPointWrapperComIncoming WhereClicked);

		[DispId(1610743812)]
		void StructureOnDbClick(IStructureItemComIncoming structureItem);

		[DispId(1610743813)]
		object StructureOnNameEdit(int mode, IStructureItemComIncoming str, object confirmed);

		[DispId(1610743814)]
		void StructureOnOpenItem(IStructureItemComIncoming structureItem);

		[DispId(1610743815)]
		void StructureOnLoad();
		
		[DispId(1610743816)]
		void DragDrop(object sender, DragEventArgs e);

		[DispId(1610743817)]
		void DragEnter(object sender, DragEventArgs e);	
	}


	[Guid("8C555388-3DC8-4df5-BF04-CBBFEBC015F3")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisible(true)]
	public interface IStructureItemComIncoming
	{
		IStructureItemComIncoming AddChildItem(string label);
		void AddChildItemsFromXML(string childItemsXml);
		IStructureItemComIncoming AddNextItem(string label);
		void Collapse(bool withChildren);
		void EditLabel();
		void Expand(bool withChildren);
		IStructureItemComIncoming GetChildItem();
		IStructureItemComIncoming GetParentItem();
		string GetId();
		string GetLevel();
		string GetUniqueId();
		IStructureItemComIncoming GetItem(string id);
		string GetLabel();		
		IStructureItemComIncoming GetNextItem();		
		IStructureItemComIncoming GetPrevItem();
		string GetUserdata(string key);
		bool GetSelected();		
		string GetXML();
		void UpdateProperties(string bgColor, string selBgColor, string textColor, string selTextColor, string font);
		void Remove();
		void SetId(string value);
		void SetImageID(string value);
		void SetImageSRC(string value);
		void SetLabel(string value);
		void SetUserdata(string key, string value);		
		void SetSelected(bool value);	
		void SetEnabled(bool isEnabled);
		string GetOpenPointCoords();
		string GetPrunePointCoords();
		bool IsOpened();
		string GetBounds();
	}

	[Guid("E24A3EEE-F294-462a-B9D4-9A4FE7FF1917")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisible(true)]
	public interface IDataObjectWrapperComIncoming
	{
		object GetData(string stringFormat);
		bool GetDataPresent(string stringFormat);
		string[] GetFormats();
		void SetData(object data);
		
		string NodeId{get;}
	}

#if false // the same interfaces (same GUIDs) as 008's, which are built
	[Guid("3519B20C-C9D7-478f-B709-FB031156F74A")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisible(true)]
	public interface IContextMenuWrapperComIncoming
	{
		ToolStripMenuItemWrapper Add(string cmdId, string label, [Optional]object image, [Optional]object isEnabled, [Optional]object isChecked);
		ToolStripMenuItemWrapper AddSeparator();
		void RemoveAll();
		int GetItemCount();
		ToolStripMenuItemWrapper GetItemById(string key);
		void Show([Optional]object x, [Optional]object y);
	}

	[Guid("8CC46EF5-E036-4a77-9CDF-343B9B37FD21")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisible(true)]
	public interface IContextMenuBaseWrapperComIncoming
	{
		ToolStripMenuItemWrapper Add(string cmdId, string label, [Optional]object image, [Optional]object isEnabled, [Optional]object isChecked);
		ToolStripMenuItemWrapper AddSeparator();
		void RemoveAll();
		int GetItemCount();
		ToolStripMenuItemWrapper GetItemById(string key);
	}

	[Guid("3E48FCB8-1980-4049-A011-971E4CBCE84D")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisible(true)]
	public interface IPointWrapperComIncoming
	{
		int X { get; }
		int Y { get; }
	}
#endif
	#endregion
	
	[Guid("F50E37A8-30A2-4ef1-99F1-EBAE3158ACBD")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComSourceInterfaces(typeof(IStructureComEvents))]
	[ComVisible(true)]
	public class StructureContainer : UserControl, IStructureComIncoming
	{
		private bool isActiveVar = true;
		/// <summary>
		/// The delay is in milliseconds and is used as the timer interval when a drag hovers over a
		/// node. Timer rejects values below 1.
		/// </summary>
		private int expandCategoryDelay = 300;
		private string currentDragOverNodeId = "";

		public StructureContainer()
		{
		}
		
		/// <summary>
		/// Called from OnLoad rather than the constructor. Until then structure is null, and any
		/// member that uses it would throw.
		/// </summary>
		internal void Init()
		{
			this.InitializeComponent();
			Uri uri = DocumentBase;
			string uriString = uri.AbsoluteUri;
			uriString = uriString.Substring(0, uriString.LastIndexOfAny(new char[] { '/', '\\' }) - 1);
			BaseUri = new Uri(uriString.Substring(0, uriString.LastIndexOfAny(new char[] { '/', '\\' }) + 1));

			structure = new Structure(this);
			// The size is copied once here, so the child does not follow later resizes through
			// this line.
			structure.Size = this.Size;

			this.Dock = DockStyle.Fill;
			this.Controls.Add(structure);
			structure.Init();
			structure.BringToFront();
		}

		private Uri BASEURIVar;
        public Uri BaseUri
        {
            get { return BASEURIVar; }
            set { BASEURIVar = value; }
        }

       	internal Structure structure;
		
		public string GetStructure() {
			return structure.GetStructure();
		}

		public IStructureItemComIncoming GetSelectedItem()
		{
			return structure.selected_item;
		}

		public IContextMenuWrapperComIncoming GetMenu()
		{
			return new ContextMenuWrapper(structure.popupMenu, new EventHandler(structure.OnMenuClick));
		}

		public void SetXmlDoc(string value)
		{
			structure.XMLdoc = value;
		}

		public string GetXmlDoc()
		{
			return structure.XMLdoc;
		}

		// return codebase uri of running assembly
		public virtual Uri DocumentBase	{			
			get {
				System.Reflection.Assembly ca = System.Reflection.Assembly.GetExecutingAssembly();         
				return new Uri(StripFileName(ca.CodeBase)); 
			}
		}

		public int ExpandCategoryDelay 
		{
			get {return expandCategoryDelay;}
			set {expandCategoryDelay = value;}
		}


		internal bool editable = false;
		public bool Editable
		{
			get { return this.editable;}
			set { this.editable = value;}
		}

		#region EVENT HANDLERS delegates

		public delegate void StructureClickDelegate(IPointWrapperComIncoming WhereClicked);
		public event StructureClickDelegate StructureOnClick;

		public delegate void StructureLoadDelegate();
		public event StructureLoadDelegate StructureOnLoad;

		public delegate void StrucutreDoubleClickDelegate(IStructureItemComIncoming structureItem);
		public event StrucutreDoubleClickDelegate StructureOnDbClick;

		public delegate void StrucutreMenuClickDelegate(string text, IStructureItemComIncoming structureItem);
		public event StrucutreMenuClickDelegate StructureOnMenuClick;

		public delegate bool StrucutreMenuShowDelegate(IPointWrapperComIncoming WhereClicked, IStructureItemComIncoming structureItem);
		public event StrucutreMenuShowDelegate StructureOnMenuShow;

		public delegate object StrucutreNameEditDelegate(int mode, IStructureItemComIncoming str, object confirmed);
		public event StrucutreNameEditDelegate StructureOnNameEdit;

		public delegate void StrucutreOpenItemDelegate(IStructureItemComIncoming structureItem);
		public event StrucutreOpenItemDelegate StructureOnOpenItem;


		#endregion

		#region MERHODs

		private Timer _expandNodeTimer;
		/// <summary>
		/// The timer is created on first use. Dispose only releases it if it was ever created.
		/// </summary>
		private Timer ExpandNodeTimer
		{
			get
			{
				if(_expandNodeTimer == null)
				{
					_expandNodeTimer = new Timer();
					_expandNodeTimer.Tick += new EventHandler(ExpandNodeTimer_Tick);
				}
				return _expandNodeTimer;
			}
		}

		private void ExpandNodeTimer_Tick(object sender, EventArgs e)
		{
			// The id is cleared when the cursor leaves a node, so a tick that fires after that
			// expands nothing.
			if(! string.IsNullOrEmpty(currentDragOverNodeId))
				DoOpenItem();

			// Clearing here makes each hover expand at most once per countdown. The timer itself
			// is not stopped, so it keeps ticking at the same interval.
			currentDragOverNodeId = "";
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus (e);
			if(structure != null)
			{
				// Focus is passed to the structure's parent, which lets a host that focuses the
				// container still get keyboard input into the tree.
				if(!structure.Parent.Focused)
				{
					structure.Parent.Focus();
				}
			}
		}

		private void Start()
		{
			isActiveVar = true;
			if(structure!=null)
				structure.OnLoad();
		}

		private void Stop()
		{
			isActiveVar = false;
		}

		public void SetLayout(int layout)
		{
			if (structure.layout != layout)
			{
				structure.layout = layout;
				// Layout changes need a size recalculation before repainting. Setting the same
				// value again does nothing.
				structure.recalculateSize = true;
				structure.Refresh();
				structure.Parent.Focus();
			}
		}

		public void Load(string url)
		{
			structure.Load(url);
	  	}

  		public void Clear()
		{
			structure.Clear();
   		}

		public void InitXML(string xml)
		{
			XmlDocument xmlDoc = Aras.Net.WindowsAuthenticationHelper.CreateXmlDocument();
			xmlDoc.LoadXml(xml);
			// Clearing happens only after the XML has parsed, so malformed input throws and leaves
			// the current tree in place.
			structure.Clear();
			// Only a top-level element named "Item" is used. Any other root makes this null, which
			// is then handed to InitItem.
			XmlElement root = (XmlElement)xmlDoc.SelectSingleNode("Item");
			StructureItem rootItem = new StructureItem(structure); 
			structure.root = rootItem;
			rootItem.InitItem(root); 
			rootItem.AddChildItemsRecursive(root);
			// Forces layout to be recomputed, because the whole tree has been replaced.
			structure.recalculateSize = true;
			structure.Refresh();
		}//InitXML

 		public IStructureItemComIncoming SetRootItem(string label) {
     		return structure.SetRootItem(label);
		}
      
		public IStructureItemComIncoming GetRootItem() {
			return structure.root;
		}

		public StructureItem GetItem(string id) {
			return structure.GetItem(id);
		}

		IStructureItemComIncoming IStructureComIncoming.GetItem(string id)
		{
			return this.GetItem(id);
		}
			
		static string StripFileName(string Path)
		{
			string PathHttp = Path;

			//Strip the file name from the Url
			int i = Path.LastIndexOfAny(new char[] { '/', '\\' }); 
			// With no separator the path is returned unchanged. Otherwise the trailing separator
			// is kept, for example "c:/x/a.dll" becomes "c:/x/".
			if( i > -1 ) PathHttp = Path.Substring(0,i + 1);

			return PathHttp;
		}

		public Image GetImage(Uri p4) {
			return ImageLoader.VaultFileCellImageLoader.GetImageA(p4.AbsoluteUri);
		}

		public Image GetImage(string p4) {
			// Everything up to and including the first separator is dropped. With no separator,
			// indx is -1 and the whole string is appended to BaseUri.
			int indx = p4.IndexOfAny(new char[] { '/', '\\' }, 0);
			string xURL = this.BaseUri.AbsoluteUri + p4.Substring(indx + 1, p4.Length - (indx + 1));
			return ImageLoader.VaultFileCellImageLoader.GetImageA(xURL);
		}

		public Image GetImage(Uri p5, string p6) {
			Bitmap bmp = new Bitmap(p5.AbsolutePath + p6);
			return bmp;
		}

		public bool IsActive() {
			return isActiveVar;
		}

		private void InitializeComponent()
		{
			// 
			// StructureContainer
			// 
			this.BackColor = StructureProperties.bgcolor;
			this.Location = new Point(0, 56);
			this.Name = "StructureContainer";
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			this.Init();
			this.Start();
		}

		protected override void OnDragEnter(DragEventArgs drgevent)
		{
			// The data is wrapped so that handlers receive a DataObjectWrapper, and the effect
			// they choose is copied back to the real event.
			DragEventArgs sargs = new DragEventArgs(
				new DataObjectWrapper(drgevent, this), drgevent.KeyState, drgevent.X, drgevent.Y, 
				drgevent.AllowedEffect, drgevent.Effect);

			base.OnDragEnter(sargs);
			drgevent.Effect = sargs.Effect;
		}

		protected override void OnDragDrop(DragEventArgs drgevent)
		{
			// Subtracts the scroll offset (which is zero or negative) before mapping to client
			// coordinates, so a drop on a scrolled tree is tested against item positions in
			// content space.
			Point screenCoordinate = new Point(drgevent.X - structure.AutoScrollPosition.X, drgevent.Y - structure.AutoScrollPosition.Y);		
			// A drop that misses every item is swallowed. Host handlers never see it and the
			// effect is left unchanged.
			if (this.MouseOverItem(this.PointToClient(screenCoordinate)))
			{
				DragEventArgs sargs = new DragEventArgs(
					new DataObjectWrapper(drgevent, this), drgevent.KeyState, drgevent.X, drgevent.Y, 
					drgevent.AllowedEffect, drgevent.Effect);

				base.OnDragDrop(sargs);
				drgevent.Effect = sargs.Effect;
			}
		}


		protected override void OnDragOver(DragEventArgs drgevent)
		{
			DragEventArgs sargs = new DragEventArgs(
				new DataObjectWrapper(drgevent, this), drgevent.KeyState, drgevent.X, drgevent.Y, 
				drgevent.AllowedEffect, drgevent.Effect);

			// The wrapped copy goes to the base class, and the effect handlers choose on it is
			// copied back to the real event.
			base.OnDragOver(sargs);
			drgevent.Effect = sargs.Effect;

			// Hit testing starts from the most recently pruned item, or from the root when nothing
			// is pruned. The same rule is used in MouseOverItem and GetNodeAt.
			StructureItem lastPrune= structure.prunes.Count > 0 ? structure.prunes[structure.prunes.Count - 1] : structure.root;
			Point p = this.PointToClient(new Point(drgevent.X - structure.AutoScrollPosition.X, drgevent.Y - structure.AutoScrollPosition.Y));
			StructureItem node = structure.GetNodeAt(lastPrune, p);
			// Only a collapsed open point or a pruned prune point under the cursor arms the timer.
			// Anywhere else clears the pending id, so a later tick does nothing.
			if(node != null && (node.IsOpenPoint(ref p) && !node.opened || node.IsPrunePoint(ref p) && node.pruned))
			{
				string itemID = node.GetId();
				// The timer restarts only when the hovered node changes. While the cursor stays on
				// one node, repeated drag-over events keep the first countdown.
				if( itemID != currentDragOverNodeId)
				{
					currentDragOverNodeId = itemID;
					Timer timer = this.ExpandNodeTimer;
					timer.Stop();
					timer.Interval = this.ExpandCategoryDelay;
					timer.Start();
				}
			}
			else
			{
				currentDragOverNodeId = "";
			}
			return;		

		}

		protected override void OnDragLeave(EventArgs e)
		{
			currentDragOverNodeId = "";
			base.OnDragLeave (e);
		}

		private bool MouseOverItem(Point mouseCoordinate)
		{
			StructureItem lastPrune = structure.prunes.Count > 0 ? structure.prunes[structure.prunes.Count - 1] : structure.root;
			return structure.GetNodeAt(lastPrune, mouseCoordinate) != null;
		}

		internal StructureItem GetNodeAt(Point p)
		{
			StructureItem lastPrune = structure.prunes.Count > 0 ? structure.prunes[structure.prunes.Count - 1] : structure.root;				
			return structure.GetNodeAt(lastPrune, p);
		}

		private void DoOpenItem()
		{
			StructureItem item = structure.GetItem(currentDragOverNodeId);	
			if(item != null)
			{
				// An item that is already open and not pruned is left as it is, with no event and
				// no refresh.
				if(!item.opened || item.pruned)
				{
					if(!item.opened)
					{
						// The open event goes to the host before the item opens, so handlers still
						// see the item as closed.
						structure.OnOpenItem(item);			
						item.opened = true;
					}
					else if(item.pruned)
					{
						// Unpruning removes the item from the prune list. This changes which item
						// later hit tests start from.
						structure.prunes.Remove(item);			
						item.pruned = !item.pruned;
					}
					// Opening or unpruning changes the layout, as a click on the same box does.
					structure.recalculateSize = true;
					structure.Refresh();
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_expandNodeTimer!=null)
				{
					this._expandNodeTimer.Dispose();
					this._expandNodeTimer = null;
				}
				// Only marks the control inactive. Event subscribers are not detached here.
				this.Stop();
			}

			base.Dispose(disposing);
		}

        #region Internal functions called in Structure and Item classes

		internal void StructureLoad() 
		{
			if(StructureOnLoad!=null) 
				StructureOnLoad();
    	}

        internal void StructureMenuClick(string text, StructureItem structureItem) 
		{
			if(StructureOnMenuClick!=null)
				StructureOnMenuClick(text, structureItem);
   		}

		internal void StructureClick(System.Drawing.Point WhereClicked)
		{
			if(StructureOnClick!=null) 
				StructureOnClick(new PointWrapper(WhereClicked));
		}

		internal void StructureDoubleClick(StructureItem structureItem)
		{
			if(StructureOnDbClick!=null)
				StructureOnDbClick(structureItem);
		}

		internal bool StructureShowMenu(System.Drawing.Point WhereClicked, StructureItem structureItem) 
		{
			if(StructureOnMenuShow!=null)
				return StructureOnMenuShow(new PointWrapper(WhereClicked), structureItem);
			// Without a subscriber the host is treated as having declined the menu.
			return false;
		}

		internal object StructureNameEdit(params object[] par) 
		{
			if(StructureOnNameEdit!=null) 
				return StructureOnNameEdit((int)par[0],(IStructureItemComIncoming) par[1], par.Length == 2 ? null : par[2]);
			// Without a subscriber this returns boxed false rather than null.
			return false;
		}

		internal void StructureOpenItem(StructureItem structureItem)
		{
			if(StructureOnOpenItem!=null)
				StructureOnOpenItem(structureItem);
		}

		#endregion

		#endregion
	}
}

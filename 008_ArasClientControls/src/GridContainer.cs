/*
 * Wraps an inner Grid control in a WinForms UserControl that COM and script hosts can call. Most
 * public methods and properties forward to the grid inside a try/catch that reports the exception
 * through UnhandledErrorHandler and rethrows it. In the other direction, the grid calls the
 * internal Fire* methods, which raise the host's events through Control.Invoke, most of them
 * inside SuspendLayout/ResumeLayout. The constructor builds the grid through init and CreateGrid,
 * and disposal sets it back to null. Diff mode compares the rows against a baseline container
 * loaded from XML, and mass-change and change-complete notifications drive its refreshes.
 */
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Security.Permissions;
using System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using Aras.Client.Controls.ImageLoader;
using Aras.Diagnostics;
using Aras.Printing;
using Aras.Client.Controls.TableDiff;

namespace Aras.Client.Controls
{
	/// <summary>
	/// COM registration: events are sourced through IGridComEvents, ClassInterfaceType.None stops
	/// an automatic class interface from being generated so COM clients bind to the implemented
	/// interfaces, and the fixed Guid keeps the class identity the same across builds.
	/// </summary>
	[ComSourceInterfaces(typeof(IGridComEvents))]
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	[Guid("5FDF168C-00D6-49fd-BD00-88000EA0F68E")] 
	public class GridContainer : UserControl, IGridComIncoming, IPrintable
	{
		/// <summary>
		/// Runs once per AppDomain before the first instance is built, so the thread exception
		/// handler and visual styles are set up for the whole process and not per control.
		/// </summary>
		static GridContainer()
		{
			UnhandledErrorHandler.AttachThreadExceptionHandler();
			Application.EnableVisualStyles();
		}

		/// <summary>
		/// The Disposed handler is attached before init so the grid reference is dropped when the
		/// control is disposed. Because init is virtual, a derived override runs here before the
		/// derived constructor body.
		/// </summary>
		public GridContainer()
		{
			this.Disposed += new EventHandler(GridContainer_StopEventHandler);
			if (this.grid == null) init();
		}

		/// <summary>
		/// The inner control that almost every member forwards to. CreateGrid sets it, and
		/// GridContainer_StopEventHandler sets it to null after disposal, after which forwarding
		/// members throw and report the exception.
		/// </summary>
		internal Grid grid;
		/// <summary>
		/// A second container that holds the reference rows for diff mode. LoadBaselineXml creates
		/// it and RefreshDiffView reads its grid, so it must be loaded before diff mode is enabled.
		/// </summary>
		internal GridContainer baseLineGrid;
		/// <summary>
		/// Row ID set through SelectedItem and applied once in OnLoad. It starts as an empty
		/// string, which is not null, so OnLoad always attempts a selection.
		/// </summary>
		private string selectedItemID = "";
		/// <summary>
		/// Index of the column last sent to the host's GridSort handler, or -1 for none. LoadXml
		/// reapplies it through SetSort when a reload keeps the same column count.
		/// </summary>
		private int Column = -1;
		/// <summary>
		/// Wrapper that supports Suspend, Resume and Clear. Diff mode subscribes
		/// GridContainer_OnChangeComplete to it and pauses it during mass changes.
		/// </summary>
		private DelegateWrapper OnGridChangeComplete = new DelegateWrapper();

		/// <summary>
		/// Each event below follows the same pattern: a private delegate field with explicit
		/// add/remove accessors. The matching Fire* method checks the field for null and calls it
		/// through Control.Invoke, so handlers run on the control's UI thread.
		/// </summary>
		public delegate void GridLinkClickDelegate(string link);
		private GridLinkClickDelegate GridLinkClickEvent = null;
		public event GridLinkClickDelegate GridLinkClick {
			add { GridLinkClickEvent += value; }
			remove { GridLinkClickEvent -= value; }
		}

		public delegate void GridMenuClickDelegate(
			string menuItem, string menuRowID, int menuColumnPosition);
		private GridMenuClickDelegate GridMenuClickEvent = null;
		public event GridMenuClickDelegate GridMenuClick {
			add { GridMenuClickEvent += value; }
			remove { GridMenuClickEvent -= value; }
		}

		/// <summary>
		/// The bool this returns reaches the grid through FireGridMenuInit. An exception thrown by
		/// the handler becomes false.
		/// </summary>
		public delegate bool GridMenuInitDelegate(string menuRowID,
			int menuColumnPosition, IPointWrapperComIncoming p);
		private GridMenuInitDelegate GridMenuInitEvent = null;
		public event GridMenuInitDelegate GridMenuInit {
			add { GridMenuInitEvent += value; }
			remove { GridMenuInitEvent -= value; }
		}

		public delegate void GridClickDelegate(string rowID, int column);
		private GridClickDelegate GridClickEvent = null;
		public event GridClickDelegate GridClick {
			add { GridClickEvent += value; }
			remove { GridClickEvent -= value; }
		}

		public delegate void GridDoubleClickDelegate(string rowID, int column);
		private GridDoubleClickDelegate GridDoubleClickEvent = null;
		public event GridDoubleClickDelegate GridDoubleClick {
			add { GridDoubleClickEvent += value; }
			remove { GridDoubleClickEvent -= value; }
		}

		/// <summary>
		/// Returns object rather than bool. FireGridKeyPress treats any result that is not a bool
		/// as true.
		/// </summary>
		public delegate object GridKeyPressDelegate(
			IKeyEventArgsWrapperComIncoming e);
		private GridKeyPressDelegate GridKeyPressEvent = null;
		public event GridKeyPressDelegate GridKeyPress {
			add { GridKeyPressEvent += value; }
			remove { GridKeyPressEvent -= value; }
		}

		public delegate void GridInputHelperClickDelegate(
			string rowID, int column);
		private GridInputHelperClickDelegate GridInputHelperClickEvent = null;
		public event GridInputHelperClickDelegate GridInputHelperClick {
			add { GridInputHelperClickEvent += value; }
			remove { GridInputHelperClickEvent -= value; }
		}

		public delegate void GridStartDelegate(bool isSuccess);
		private GridStartDelegate GridStartEvent = null;
		public event GridStartDelegate GridStart {
			add { GridStartEvent += value; }
			remove { GridStartEvent -= value; }
		}

		/// <summary>
		/// The result is interpreted by FireGridEditCell. For type 0 or 2, a true bool also
		/// switches the mouse-input hiding on or off.
		/// </summary>
		public delegate object GridEditCellDelegate(int type, string rowID, int column);
		private GridEditCellDelegate GridEditCellEvent = null;
		public event GridEditCellDelegate GridEditCell {
			add { GridEditCellEvent += value; }
			remove { GridEditCellEvent -= value; }
		}

		public delegate void GridSelectCellDelegate(ICellComIncoming c);
		private GridSelectCellDelegate GridSelectCellEvent = null;
		public event GridSelectCellDelegate GridSelectCell {
			add { GridSelectCellEvent += value; }
			remove { GridSelectCellEvent -= value; }
		}

		public delegate void GridRowSelectDelegate(string rowID, bool multi);
		private GridRowSelectDelegate GridRowSelectEvent = null;
		public event GridRowSelectDelegate GridRowSelect {
			add { GridRowSelectEvent += value; }
			remove { GridRowSelectEvent -= value; }
		}

		public delegate void GridSelectionChangeDelegate(string selectedRowIDs);
		private GridSelectionChangeDelegate GridSelectionChangeEvent = null;
		public event GridSelectionChangeDelegate GridSelectionChange {
			add { GridSelectionChangeEvent += value; }
			remove { GridSelectionChangeEvent -= value; }
		}

		/// <summary>
		/// The host decides the sort. FireGridSort returns this bool, using false when the handler
		/// throws.
		/// </summary>
		public delegate bool GridSortDelegate(int colnum, bool asc, bool saved_order);
		private GridSortDelegate GridSortEvent = null;
		public event GridSortDelegate GridSort {
			add { GridSortEvent += value; }
			remove { GridSortEvent -= value; }
		}

		public delegate void GridDragDelegate(string type, string rowID,
			int columnNum, IPointWrapperComIncoming p);
		private GridDragDelegate GridDragEvent = null;
		public event GridDragDelegate GridDrag {
			add { GridDragEvent += value; }
			remove { GridDragEvent -= value; }
		}

		public delegate void GridXmlLoadedDelegate(bool isSuccess);
		private GridXmlLoadedDelegate GridXmlLoadedEvent = null;
		public event GridXmlLoadedDelegate GridXmlLoaded {
			add { GridXmlLoadedEvent += value; }
			remove { GridXmlLoadedEvent -= value; }
		}

		/// <summary>
		/// Asked by SetSort for the direction to use when a sort is reapplied after a reload. An
		/// exception or a missing handler counts as false.
		/// </summary>
		public delegate bool GridGetOrderDelegate();
		private GridGetOrderDelegate GridGetOrderEvent = null;
		public event GridGetOrderDelegate GridGetOrder {
			add { GridGetOrderEvent += value; }
			remove { GridGetOrderEvent -= value; }
		}

		public delegate void GridVScrollDelegate(int y);
		private GridVScrollDelegate GridVScrollEvent = null;
		public event GridVScrollDelegate GridVScroll {
			add { GridVScrollEvent += value; }
			remove { GridVScrollEvent -= value; }
		}

		/// <summary>
		/// Raised without SuspendLayout, unlike most other events here.
		/// </summary>
		public delegate void GridDragStart(string rowID, IPointWrapperComIncoming p);
		private GridDragStart DragStartEvent = null;
		public event GridDragStart DragStart {
			add { DragStartEvent += value; }
			remove { DragStartEvent -= value; }
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			int val = (int)msg.WParam;			
			// The low 16 bits of WParam carry the virtual key code without modifier flags, so it
			// can be compared against Keys.F directly.
			Keys key = (Keys)(val & 0xffff);

			// Equality with Keys.Control means Ctrl alone is held; Ctrl+Shift+F does not match.
			// The keystroke is consumed (returns true) whether or not a GridKeyPress handler
			// exists or what it returns.
			if ((Control.ModifierKeys == Keys.Control) && (key == Keys.F))
			{
				KeyEventArgs eventArg = new KeyEventArgs(keyData);
				FireGridKeyPress(eventArg);
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		//exported properties
		internal bool MenuInHeaderVar = false;
		/// <summary>
		/// A bool exposed as a string for scripting. The getter yields "true" or "false" in lower
		/// case.
		/// </summary>
		public string MenuInHeader
		{
			get
			{
				return this.MenuInHeaderVar.ToString().ToLower(CultureInfo.InvariantCulture);
			}
			set
			{
				// Matches case-insensitively, so "TRUE" gives true; null, "yes" or "1" give false.
				MenuInHeaderVar = value != null &&
					value.ToLower(CultureInfo.InvariantCulture).Equals("true");
			}
		}

        #region IGridComIncoming Members

        /// <summary>
        /// Shows the error pattern used throughout: the exception is reported to
        /// UnhandledErrorHandler and then rethrown with throw; so the COM caller still gets the
        /// original failure and stack.
        /// </summary>
        public virtual void SetRowTextBold(string value)
		{
			try
			{
				grid.RowTextBold=value;
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public virtual void SetRowTextNormal(string value)
		{
			try
			{
				grid.RowTextNormal=value;
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public IComboBoxWrapperComIncoming GetCombo()
		{
			try
			{
				// A new wrapper is created on every call around the same grid.tfc control, so
				// wrappers from earlier calls stay usable.
				return new ComboBoxWrapper(grid.tfc);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void SetInitWidthsP(string value)
		{
			try
			{
				// The value is split by grid.parseParameter before it is stored. SetInitWidths
				// below does the same for InitWidths.
				grid.InitWidthsPerc=grid.parseParameter(value);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void SetInitWidths(string value)
		{
			try
			{
				grid.InitWidths=grid.parseParameter(value);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public virtual string GetXml([Optional] object useValues,
			[Optional] object withSubRows)
		{
			try
			{
				// useValues only counts when it arrives as a boxed bool. An omitted optional
				// argument or any other type keeps the default of true.
				bool use_val = true;
				if(useValues is bool)
					use_val = (bool)useValues;
				return GridXMLLoader.GetGridXML(grid, use_val);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		/// <summary>
		/// AutoScrollPosition reads back as negative offsets but is set with positive ones, so both
		/// coordinates are negated. pos is expected in the read-back form: with Y at -100,
		/// VScrollTo(-80) sets the position to 80, which scrolls up 20 pixels while keeping X.
		/// </summary>
		public void VScrollTo(int pos)
		{
			grid.Invalidate();
			grid.AutoScrollPosition = new Point(-grid.AutoScrollPosition.X,-pos);
		}

		/// <summary>
		/// Horizontal counterpart of VScrollTo, keeping the vertical offset by negating the current
		/// Y.
		/// </summary>
		private void HScrollTo(int pos)
		{
			grid.Invalidate();
			grid.AutoScrollPosition = new Point(-pos,-grid.AutoScrollPosition.Y);
		}

        #endregion
        ////////////////////////////////////////////////////////////////////////

        #region GridContainerInternalLogic
        internal virtual void init() 
		{
			// Order matters here: base properties first, then the Grid is created, then header
			// colour and menu are set up (both read or write grid), then icons are loaded into
			// grid, and only then is the grid added to Controls.
			InitializeComponent();	// init controls
			String headerstr = null;
			// GetHeader returns an empty string, so Split yields one empty element and the grid
			// starts with a single blank column. Delimeter falls back to "|" here because grid is
			// still null.
			headerstr = GetHeader();

			CreateGrid(headerstr.Split(Delimeter.ToCharArray()));
			// HeaderBGColor reads the grid's current header colour as a string, and parseParameter
			// turns it into the per-cell array that SetCellsBgColor applies to every header cell.
			grid.HeaderRow.SetCellsBgColor(
				grid.parseParameter(HeaderBGColor));
			grid.initMenu("","", grid.parseParameter(""));
			
			//load user bitmaps
			this.LoadCheckboxIcons(this.iconCheckBox0, this.iconCheckBox1);
			// The icon fields still hold their initial empty strings at this point unless a
			// derived class has changed them.
			this.LoadSortIcons(this.iconSortUp, this.iconSortDown);
			
			this.Controls.Add(grid);
		}
		
		internal virtual void CreateGrid(string[] headers)
		{
			// Virtual factory, so a derived container can supply its own Grid. The grid receives
			// this container so it can call back into the Fire* methods.
			grid = new Grid(this, headers);
		}
        #endregion
        ////////////////////////////////////////////////////////////////////////
        #region IOM logic API (Non-Visual accessors)

        public string GetUserControlInfo()
		{
			try
			{
				return Grid.getComponentInfo();
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		#region IFireEvents Members
	
		internal virtual void FireXmlLoaded(bool isSuccess)
		{
			// Control.Invoke needs the window handle to exist and blocks until the handler
			// returns. LoadXml and the row loaders subscribe this method to the loader's
			// completion event.
			if(GridXmlLoadedEvent != null)
			{
				this.SuspendLayout();
				this.Invoke(GridXmlLoadedEvent,new Object[]{isSuccess});
				this.ResumeLayout();
			}
		}

		internal void FireRowSelect(string rowID, bool multi)
		{
			if(GridRowSelectEvent != null)
			{
				this.SuspendLayout();
				this.Invoke(GridRowSelectEvent,new Object[]{rowID,multi});
				this.ResumeLayout();
			}
		}

		internal void FireSelectionChange()
		{
			if(GridSelectionChangeEvent != null)
			{
				// The current selection is sent as one string joined with grid.ext_delim.
				this.Invoke(GridSelectionChangeEvent,new Object[] {this.GetSelectedItemIDs(this.grid.ext_delim) });
			}
		}

		internal void FireVScroll(int y)
		{
			if(GridVScrollEvent != null)
			{
				this.Invoke(GridVScrollEvent,new Object[]{y});
			}
		}

		private void SetSort(int column)
		{
			// Direction comes from the host through GridGetOrder. A missing handler or a failing
			// call leaves it false.
			bool value = false;
			try
			{

				if(this.GridGetOrderEvent != null)
				{
					value = (bool) this.Invoke(this.GridGetOrderEvent);
					}
			}
			catch
			{
				value = false;
			}
			// The grid and the header cell of column are marked as sorted with the host's
			// direction. grid.sort then receives the negated flag: a host answer of true gives
			// grid.sort(column, false). The caller must pass an index that exists in
			// HeaderRow.contents; LoadXml checks this against columns.Length.
			grid.ascending = value;
			grid.sorted = (HeaderCell) grid.HeaderRow.contents[column];
			grid.sorted.sorted = true;
			grid.sorted.ascending = grid.ascending;
			grid.sort(column, !value);
		}

		internal bool FireGridSort(string ColName, bool asc, int column, bool saved_order)
		{
			if(GridSortEvent != null)
			{
				bool result = false;
				try
				{

					// Only column, asc and saved_order are passed to the host. ColName is not part
					// of the event signature.
					result = (bool) this.Invoke(GridSortEvent,new Object[]
						{column,asc, saved_order});
				}
				catch
				{
					result = false;
				}
				// The column is remembered whenever a handler exists, even when it returns false
				// or throws, so a later LoadXml still reapplies it.
				this.Column = column;
				return result;
			}
			return false;
		}

		internal void FireGridClick(string rowID, int column)
		{
			if(GridClickEvent != null)
			{
				this.SuspendLayout();
				this.Invoke(GridClickEvent,new Object[]{rowID, column});
				this.ResumeLayout();
			}
		}

		internal void FireGridDragStart(string rowID, PointWrapper p)
		{
			if(DragStartEvent != null)
				this.Invoke(DragStartEvent,new Object[]{rowID, p});
		}

		internal void FireGridDoubleClick(string rowID, int column)
		{
			if(GridDoubleClickEvent != null)
			{
				this.SuspendLayout();
				this.Invoke(GridDoubleClickEvent,new Object[]{rowID, column});
				this.ResumeLayout();
			}
		}

		internal virtual bool FireGridMenuInit(string menuRowID, int menuColumnPosition,
			PointWrapper p)
		{
			if(GridMenuInitEvent != null)
			{
				this.SuspendLayout();
				bool result = false;
				try
				{
					result = (bool)this.Invoke(GridMenuInitEvent,
						new Object[]{menuRowID, menuColumnPosition, p});
				}
				catch
				{
					result = false;
				}
				this.ResumeLayout();
				return result;		
			}
			return false;
		}

		internal virtual void FireGridMenuClick(string menuItem, string menuRowID,
			int menuColumnPosition)
		{
			if(GridMenuClickEvent != null)
			{
				this.SuspendLayout();
				this.Invoke(GridMenuClickEvent,new object[]
					{menuItem, menuRowID, menuColumnPosition});
				this.ResumeLayout();
			}
		}

		internal bool FireGridEditCell(int type, string rowID, int column)
		{
			// Types above zero mark the data as edited by the user before any handler runs, and
			// GridContainer_OnChangeComplete later uses that flag to decide whether to refresh the
			// diff view.
			if(type>0)
				this.grid.dataWasEditedByUser = true;
			
			if(GridEditCellEvent != null)
			{
				this.SuspendLayout();
				Object result = 
					this.Invoke(GridEditCellEvent,new object[]{type,rowID, column});
				this.ResumeLayout();
				// Example: type 0 with a true result hides mouse input for this handle, and type 2
				// with true restores it; other types only return the bool. A result that is not a
				// bool gives true, and no handler gives false.
				if((result is bool))
				{
					if (type == 0 && (bool)result)
					  Utils.ToHideMouseInput(true, Handle);
					else if (type == 2 && (bool)result)
					  Utils.ToHideMouseInput(false, Handle);
					return((bool)result);
				}
				return true;
			}
			return false;
		}

		internal void FireGridSelectCell(Cell c)
		{
			if(GridSelectCellEvent != null)
			{
				this.SuspendLayout();
				this.Invoke(GridSelectCellEvent,new object[]{c});
				this.ResumeLayout();
			}
		}

		internal void FireGridLinkClick(string link)
		{
			if(GridLinkClickEvent != null)
			{
				this.SuspendLayout();
				this.Invoke(GridLinkClickEvent,new Object[]{link});
				this.ResumeLayout();
			}
		}

		internal bool FireGridKeyPress(KeyEventArgs e)
		{
			if(GridKeyPressEvent != null)
			{
				this.SuspendLayout();
				Object result=this.Invoke(GridKeyPressEvent,
					new Object[]{new KeyEventArgsWrapper(e)});
				this.ResumeLayout();
				// A handler returning null or a non-bool counts as handled (true). With no handler
				// the method returns false.
				return ((result is bool) ?(bool)result:true);
			}
			return false;
		}

		internal void FireGridInputHelperClick(string rowID, int columnNum)
		{
			if(this.GridInputHelperClickEvent != null)
			{
				this.SuspendLayout();
				this.Invoke(GridInputHelperClickEvent,new Object[]{rowID, columnNum});
				this.ResumeLayout();
			}
		}

		internal void FireGridDrag(string type, string rowID,
			int columnNum, PointWrapper p)
		{
			if(GridDragEvent != null)
			{
				this.SuspendLayout();
				this.Invoke(GridDragEvent,new Object[]
					{type, rowID, columnNum, p});
				this.ResumeLayout();
			}
		}

		#endregion 

		/// <summary>
		/// Parses text of the form name='value',name2='value2' into a Hashtable; null input gives
		/// null. A later duplicate name overwrites the earlier value, and parsing stops when no
		/// comma follows a closing quote.
		/// </summary>
		internal static Hashtable getStrParams(string s)
		{
			if(s==null) return null;
			Hashtable hasht=new Hashtable();
			
			int nt=0;
			while(true)
			{
				// Both the '=' search and the name start at nt: 0 for the first pair, otherwise
				// one past the comma.
				int  val=s.IndexOf("=",nt+1);
				int bg=s.IndexOf("\'",val+1);
				int en=bg;
				// A quote preceded by a backslash does not end the value, and the backslash stays
				// in the result. Example: for a='1',b='x\'y' the table gets a→"1" and b→"x\'y".
				do en=s.IndexOf("\'",en+1);
				while (s[en-1]=='\\');
				
				// Input with a missing '=' or missing quote leaves an index at -1, so Substring or
				// the indexer throws.
				string attrname=s.Substring(nt,val-nt).Trim();
				string attrval=s.Substring(bg+1,en-(bg+1));
				hasht[attrname]=attrval;
				nt=s.IndexOf(",",en+1);
				if(nt==-1) break;
				else nt++;
			}
			
			return hasht;
		}
		
		internal void ResizeControl(Size p)
		{
			// Sets the container's size; OnResize then keeps the grid at the same size.
			this.Width=p.Width;
			this.Height=p.Height;
		}
		#endregion
		//to grid

		public void SetPaintEnabled(bool b)
		{
			try
			{
				grid.PaintEnabled=b;
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public virtual string GetSelectedID()
		{
			try
			{
				return grid.SelectedID;
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public int GetRowsNum()
		{
			try
			{
				// Same result as GetRowCount, including its own error reporting.
				return GetRowCount();
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public int GetRowCount()
		{
			try
			{
				int result = 0;
				// Rows in the Delete state are not counted. These include the struck-out rows that
				// diff mode appends. Example: 5 rows with 2 in Delete give 3.
				for (int i = 0; i < grid.rows.Count; i++)
				{
					Row item = (Row) grid.rows[i];
					if (item.State != RowState.Delete)
						result++;
				}
				return result;
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void RequestFocus()
		{
			try
			{
				grid.RequestFocus();
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}
		internal static Hashtable savedGrid = Hashtable.Synchronized(new Hashtable());

		//event handlers

		#region Events Handlers

		protected override void OnLoad(EventArgs e)
		{
			// base.OnLoad raises Load to handlers first. Only after that is the stored selection
			// applied and GridStart fired, so Load handlers see the grid before selection.
			base.OnLoad(e);

			//make selection
			if (this.selectedItemID != null)
			{
				// The flag is cleared just before a selection that asks the grid to show the
				// selected row (show=true).
				grid.vscroll_to0 = false;
				this.SetSelectedRow(selectedItemID, false, true);
			}

			//fire ready event
			if(GridStartEvent != null)
			{
				this.SuspendLayout();
				// Only success (true) is ever reported from here.
				this.Invoke(GridStartEvent, new Object[] {true});
				this.ResumeLayout();
			}
		}

		protected override void OnResize(EventArgs e)
		{
			// The grid size is captured before base.OnResize so that any docking or anchoring
			// resize done by base can be detected.
			Size oldSize = this.grid.Size;
			base.OnResize(e);
			// If base left the grid unchanged, the grid is sized to the container by hand, so it
			// fills the control in either case.
			if(this.grid.Size == oldSize)
				this.grid.Size = new Size(this.Width,this.Height);
		}
		
		protected override void OnHandleDestroyed(EventArgs e)
		{
			// The hook is removed before base.OnHandleDestroyed while Handle is still valid.
			// OnHandleCreated adds it again if the handle is recreated.
			Utils.StopHookingMouseInput(Handle);
			base.OnHandleDestroyed(e);
		}
		
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);

			// Started only after base has created the handle, because the hook is tied to Handle.
			// CheckForHook is the callback.
			Utils.StartHookingMouseInput(false, Handle, new HookEventHandler(CheckForHook));	
		}
		
		private bool CheckForHook(object sender, HookEventArgs e)
		{			
			// The hook gets the grid's answer to TurnEditOff(true); TurnEditOff() below passes
			// false instead.
			return grid.TurnEditOff(true);
		}

		private void GridContainer_StopEventHandler(object sender, EventArgs e)
		{
			// After disposal, every forwarding member fails on grid, reports the exception and
			// rethrows, except the few that check for null.
			grid = null;
		}

		#endregion

		#region Drag&Drop

		protected override void OnDragEnter(System.Windows.Forms.DragEventArgs drgevent)
		{
			// The data object is wrapped in DataObjectWrapper and base gets a copy of the
			// arguments. The Effect chosen by DragEnter handlers on that copy is then written back
			// to the original so the drag source sees it.
			DragEventArgs drgevent2 = new DragEventArgs(
			new DataObjectWrapper(drgevent, this), drgevent.KeyState,
				drgevent.X, drgevent.Y,
				drgevent.AllowedEffect, drgevent.Effect);
			base.OnDragEnter(drgevent2);
			drgevent.Effect = drgevent2.Effect;
		}

		/// <summary>
		/// scrollSize is the number of pixels scrolled per DragOver, and scrollDelta is the width
		/// in pixels of the edge band that triggers scrolling.
		/// </summary>
		const int scrollSize=20;
		const int scrollDelta=15;
		protected override void OnDragOver(System.Windows.Forms.DragEventArgs drgevent)
		{
			// Unlike DragEnter and DragDrop, DragOver handlers receive the original arguments
			// without a wrapper.
			base.OnDragOver(drgevent);

			if(grid.IsVScrollVisible || grid.IsHScrollVisible)
			{
				// Drag coordinates arrive in screen space and are converted to container client
				// coordinates before they are compared with header height and grid client size.
				Point pt=this.PointToClient(new Point(drgevent.X,drgevent.Y));
				int headersHeight = grid.GetAllHeadersHeight();
				if(pt.Y>headersHeight)
				{
					if (pt.Y<grid.ClientSize.Height)
					{
						// Example: headers 25 px, client height 300, scroll Y -60: a point at Y 30
						// lies under 40, so VScrollTo(-40) scrolls up 20. A point above 285
						// scrolls down 20. Scrolling up stops once Y reaches 0.
						if(pt.Y<headersHeight+scrollDelta && grid.AutoScrollPosition.Y<0)
							VScrollTo(grid.AutoScrollPosition.Y+scrollSize);
						else if(pt.Y>grid.ClientSize.Height-scrollDelta)
							VScrollTo(grid.AutoScrollPosition.Y-scrollSize);

						// Horizontal scrolling uses the same scrollDelta band at the left and
						// right edges, only within the client width.
						if(pt.X>0 && pt.X<scrollDelta && grid.AutoScrollPosition.X<0)
							HScrollTo(grid.AutoScrollPosition.X+scrollSize);
						else if(pt.X<grid.ClientSize.Width)
							if(pt.X>grid.ClientSize.Width-scrollDelta)
							HScrollTo(grid.AutoScrollPosition.X-scrollSize);
					}
				}
			}
		}

		protected override void OnDragDrop(System.Windows.Forms.DragEventArgs drgevent)
		{
			// Same wrapping as OnDragEnter, so DragDrop handlers see DataObjectWrapper and their
			// Effect is copied back.
			DragEventArgs drgevent2 = new DragEventArgs(
				new DataObjectWrapper(drgevent, this), drgevent.KeyState,
				drgevent.X, drgevent.Y,
				drgevent.AllowedEffect, drgevent.Effect);
			base.OnDragDrop(drgevent2);
			drgevent.Effect = drgevent2.Effect;
		}

		public void SetUserDragData(object data)
		{
			try
			{
				// Stored on the grid for its drag handling.
				grid.userDragData = data;
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		#endregion

		#region IGridComIncoming Members

		private void InitializeComponent() 
		{
			this.BackColor = System.Drawing.Color.LightGray;
			this.Name = "GridContainer";
		}
        #endregion
        ////////////////////////////////////////////////////////////////////////
        #region VBScript "Property" accessors

        public string Delimeter {
			get
			{
				try
				{
					// Returns "|" when grid is null (as during init) or the stored delimiter is
					// empty. So setting "" stores it, yet the getter still reports "|".
					if(grid==null || string.IsNullOrEmpty(grid.par_delim))
						return "|";
					return grid.par_delim;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}

			set { 	
				try
				{
					if (value != null)
					{
						// Null is ignored. Any other value, including a multi-character one, is
						// stored as it is; callers that split on it use only its first character.
						grid.par_delim=value;
					}
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public string XMLDoc {
			get
			{
				try
				{
					// Only the setter carries data. The getter always returns null.
					return null;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}

			set { 
				try
				{
					// Loading goes through InitXML, so it fires GridXmlLoaded and may reapply the
					// remembered sort.
					if (value != null) InitXML(value);
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public int GetColumnCount()
		{
			try
			{
				return grid.ColumnCount;
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void SetColumnCount(int value)
		{
			try
			{
				int header_size=value;
				// A count of zero or less is ignored. Otherwise the header is replaced with that
				// many empty labels.
				if (header_size>0)
				{
					string[] newheaders = new string[header_size];
					for(int i=0;i<newheaders.Length;i++) 
						newheaders[i]="";
					grid.Header=newheaders;
				}
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public string RowHeight {
			get
			{
				try
				{
					return null;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}

			set { 
				try
				{
					if (value != null) {
						try
						{
							// Text that is not a number fails inside the inner try and is
							// swallowed, as is a height of zero or less, so bad input leaves
							// DefaultRowHeight unchanged without any error.
							int height=Int32.Parse(value);
							if (height > 0) grid.DefaultRowHeight=height;
						}
						catch (Exception) {}
					}
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public void SetHeader(string value)
		{
			try
			{
				// Null is reported and rethrown as ArgumentNullException rather than passed on
				// silently.
				if (value == null)   throw new System.ArgumentNullException("value");
				// Splits only on the first character of Delimeter, so a delimiter of "||" splits
				// on single "|".
				string[] sa = value.Split(Delimeter.ToCharArray(0,1)); 
				if((sa != null)&&(sa.Length!=0))
					if(grid.Header!=null)
					{
						// With an existing header, labels are overwritten pairwise up to the
						// shorter length. Example: 3 columns and "A|B" rename columns 0 and 1 and
						// keep column 2's label; extra labels are dropped.
						for(int i=0;i<grid.Header.Length && i<sa.Length;++i)
							grid.setHeaderCol(i, sa[i]);
					}
					else
						grid.Header=sa;
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public string GetHeader()
		{
			try
			{
				// Always empty; init relies on this to start with one blank header column.
				return "";
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public string SelBGColor {
			get
			{
				try
				{
					return Cell.colorToStr(grid.props.hlBgColor);
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					// The setter keeps the last six characters as RRGGBB hex and adds "ff" for
					// full opacity. Example: "#1A2B3C" gives "ff1A2B3C", which parses as
					// 0xFF1A2B3C for Color.FromArgb. Text that is not hex throws FormatException,
					// which is reported and rethrown.
					if (value != null && value.Length >= 6) {
						value=value.Trim(new char[]{' '});
						string tmp="ff" + value.Substring(value.Length - 6, 6);
						grid.props.hlBgColor = Color.FromArgb(Convert.ToInt32(tmp, 16));
					}
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public string SelTextColor {
			get
			{
				try
				{
					return Cell.colorToStr(grid.props.hlTextColor);
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					if (value != null) {
						// Trimmed before the length check, then the same last-six-hex-digits rule
						// as SelBGColor applies to the selected text colour.
						value=value.Trim(new char[]{' '});
						if (value.Length >= 6) {
							string tmp="ff" + value.Substring(value.Length - 6, 6);
							grid.props.hlTextColor = Color.FromArgb(Convert.ToInt32(tmp, 16));
						}
					}
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public string BGColor {
			get
			{
				try
				{
					return Cell.colorToStr(grid.props.bgColor);
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					if (value != null) {
						// Same RRGGBB conversion as SelBGColor, stored as the grid background
						// colour.
						value=value.Trim(new char[]{' '});
						if (value.Length >= 6) {
							string tmp="ff" + value.Substring(value.Length - 6, 6);
							grid.props.bgColor = Color.FromArgb(Convert.ToInt32(tmp, 16));
						}
					}
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public System.Drawing.Color HeaderBackColor
		{
			get
			{
				// Returns the Color object directly, without the error reporting or string
				// conversion that HeaderBGColor uses.
				return grid.props.headerBgColor;
			}
		}

		public string HeaderBGColor {
			get
			{
				try
				{
					return Cell.colorToStr(grid.props.headerBgColor);
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					if (value != null) {
						// Same RRGGBB conversion. init reads this property back to colour every
						// header cell, so a change made later only updates props.
						value=value.Trim(new char[]{' '});
						if (value.Length >= 6) {
							string tmp="ff" + value.Substring(value.Length - 6, 6);
							grid.props.headerBgColor = Color.FromArgb(Convert.ToInt32(tmp, 16));
						}
					}
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public string TextColor {
			get
			{
				try
				{
					return Cell.colorToStr(grid.props.textColor);
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					if (value != null) {
						// Same RRGGBB conversion, applied to the default text colour.
						value=value.Trim(new char[]{' '});
						if (value.Length >= 6) {
							string tmp="ff" + value.Substring(value.Length - 6, 6);
							grid.props.textColor = Color.FromArgb(Convert.ToInt32(tmp, 16));
						}
					}
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public string BorderGColor {
			get
			{
				try
				{
					return Cell.colorToStr(grid.props.borderColor);
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					if (value != null) {
						// Same RRGGBB conversion, applied to the border colour.
						value=value.Trim(new char[]{' '});
						if (value.Length >= 6) {
							string tmp="ff" + value.Substring(value.Length - 6, 6);
							grid.props.borderColor = Color.FromArgb(Convert.ToInt32(tmp, 16));
						}
					}
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		string IGridComIncoming.Font {
			get
			{
				try
				{
					return grid.FontStr;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					// The string goes to the grid first, and then the grid's resulting Font is
					// copied to the container so both use the same font.
					grid.FontStr=value;
					this.Font=grid.Font;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public string Zebra {
			get
			{
				try
				{
					// Reported as the two colour strings joined by ":".
					return Cell.colorToStr(grid.props.zebraColor1) +
						":" + Cell.colorToStr(grid.props.zebraColor2);
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					if (value != null) {
						// Zebra striping is switched on for any non-null value, even if the
						// colours then fail to parse, because the inner catch swallows those
						// errors.
						grid.zebra=true;
						try {
							value=value.Trim(new char[]{' '});
							// The first colour comes from the first six characters once the text
							// is at least 7 long. The second comes from the last six only when it
							// is at least 14 long; shorter values leave the second colour
							// unchanged.
							if (value.Length >= 7) {
								string tmp="ff" + value.Substring(0,6);
								grid.props.zebraColor1 = Color.FromArgb(Convert.ToInt32(tmp, 16));
							}
							if (value.Length >= 14) {
								string tmp="ff" + value.Substring(value.Length - 6, 6);
								grid.props.zebraColor2 = Color.FromArgb(Convert.ToInt32(tmp, 16));
							}							
						}
						catch  {}
					}
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public bool BGInvert {
			get
			{
				try
				{
					return grid.bg_invert;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					grid.bg_invert = value;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public bool EnterAsTab {
			get
			{
				try
				{
					return grid.enterAsTab;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					grid.enterAsTab = value;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public bool ThinBorder {
			get
			{
				try
				{
					return grid.thin_border;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					grid.thin_border = value;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public bool Justify {
			get
			{
				try
				{
					return grid.justify;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					grid.justify = value;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public bool HeaderFlat {
			get
			{
				try
				{
					return grid.headerFlat;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					grid.headerFlat = value;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public bool HideHeaderSpace {
			get
			{
				try
				{
					// Stored inverted: the grid keeps fillHeaderSpace, so true here means the
					// space is not filled.
					return !grid.fillHeaderSpace;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					grid.fillHeaderSpace = !value;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public void SetMultiselect(bool value)
		{
			try
			{
				// Stored on the grid as it is.
				grid.multiselect = value;
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public bool IsMultiselect()
		{
			try
			{
				return grid.multiselect;
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public string HeaderFont {
			get
			{
				try
				{
					return null;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					if (value != null) {
						// Only the setter carries data. The value is split by parseParameter and
						// applied per header cell; a null parse result is ignored.
						string[] cellsFont = grid.parseParameter(value);
						if (cellsFont != null) grid.HeaderRow.CellsFont=cellsFont;
					}
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public string HeaderTextColor {
			get
			{
				try
				{
					return null;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					if (value != null) {
						// Same as HeaderFont, but for per-header-cell text colours.
						string[] cellsTColors = grid.parseParameter(value);
						if (cellsTColors != null) grid.HeaderRow.CellsTextColor=cellsTColors;
					}
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public bool NoRowSelect {
			get
			{
				try
				{
					// Inverted flag: true here means the grid may not select rows.
					return !grid.may_select_row;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					grid.may_select_row = !value;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public bool HideOnLoad {
			get
			{
				try
				{
					// Shares grid.PaintEnabled with SetPaintEnabled and ShowContent, inverted.
					return !grid.PaintEnabled;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					grid.PaintEnabled = !value;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public bool NoHeader {
			get
			{
				try
				{
					return !grid.show_hrow;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					// Hiding the header also resets hrowShift to 0. Showing it again does not
					// restore the old shift.
					grid.show_hrow = !value;
					if (!grid.show_hrow)
						grid.hrowShift = 0;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public bool DrawGrid {
			get
			{
				try
				{
					return grid.draw_grid;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					grid.draw_grid = value;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public string InputRow {
			get
			{
				try
				{
					return null;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					// Null is ignored; any other string goes to grid.InitInputRow.
					if (value != null)
						grid.InitInputRow(value);
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public string IconCheckBox0 {
			// Getter always returns null. The stored path is read in init and passed to
			// LoadCheckboxIcons.
			get{return null;}
			set 
			{ 
				if(value != null)
					this.iconCheckBox0 = value as string;
			} 
		}
		/// <summary>
		/// Empty by default; LoadCheckboxIcons accepts empty paths.
		/// </summary>
		private string iconCheckBox0 = "";

		public string IconCheckBox1 {
			get{return null;}
			set 
			{ 
				if(value != null)
					this.iconCheckBox1 = value as string;
			}
		}
		private string iconCheckBox1 = "";

		public string IconSortUp {
			get
			{
				try
				{
					return null;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set 
			{ 
				try
				{
					// Stored for init, which passes it to LoadSortIcons.
					if(value != null)
						this.iconSortUp = value as string;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}
		private string iconSortUp = "";

		public string IconSortDown {
			get
			{
				try
				{
					return null;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set 
			{ 
				try
				{
					if(value != null)
						this.iconSortDown = value as string;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
		}
		private string iconSortDown = "";

		public string InitWidthsPerc {
			get
			{
				try
				{
					return null;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					// Unlike SetInitWidthsP, a null parse result is skipped instead of assigned.
					string[] cellsInitWidths = grid.parseParameter(value);
					if (cellsInitWidths != null) grid.InitWidthsPerc=cellsInitWidths;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public string InitWidthsPix {
			get
			{
				try
				{
					return null;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					// Pixel counterpart of InitWidthsPerc, with the same null skip.
					string[] cellsInitWidths = grid.parseParameter(value);
					if (cellsInitWidths != null) grid.InitWidths=cellsInitWidths;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public bool NoSort {
			get
			{
				try
				{
					// Inverted: true means the columns cannot be sorted.
					return !grid.is_sortable;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					grid.is_sortable = !value;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public void SetEditable(bool v)
		{
			try
			{
				// Goes through the Editable property, so the error is reported twice before it
				// reaches the caller.
				this.Editable = v;
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

        #endregion
        ////////////////////////////////////////////////////////////////////////
        #region Diff mode
		private readonly List<string> diffColumnNameList 
			= new List<string>();
		
		internal void FireGridChangeComplete(object sender,EventArgs e)
		{
			// Passes the notification through the wrapper, which diff mode can suspend during mass
			// changes.
			if (OnGridChangeComplete != null) 
				OnGridChangeComplete.Invoke(sender, e);
		}	

		/// <summary>
		/// These two events bracket a bulk change. In diff mode, Begin suspends change-complete
		/// notifications and End resumes them and fires one more.
		/// </summary>
		internal delegate void MassChangeBeginHandler();
		internal delegate void MassChangeEndHandler();
		
		internal event MassChangeBeginHandler OnMassChangeBegin;
		internal event MassChangeEndHandler OnMassChangeEnd;

		internal void FireMassChangeBegin()
		{
			if(OnMassChangeBegin!=null)
				OnMassChangeBegin();
		}

		internal void FireMassChangeEnd()
		{
			if (OnMassChangeEnd != null)
				OnMassChangeEnd();
		}
		
		/// <summary>
		/// Resumes the wrapper, then fires once. The null sender matches neither branch of
		/// GridContainer_OnChangeComplete; other subscribers of the wrapper still receive it.
		/// </summary>
		private void GridContainer_OnMassChangeEnd()
		{
			if (OnGridChangeComplete != null)
				OnGridChangeComplete.Resume();
			FireGridChangeComplete(null, null);
		}

		private void GridContainer_OnMassChangeBegin()
		{
			if (OnGridChangeComplete != null)
				OnGridChangeComplete.Suspend();			
		}
		
		private void GridContainer_OnChangeComplete(object sender,
			EventArgs e)
		{
			// Cell changes refresh only when the user has edited data and the cell is not in the
			// row with ID "input_row". Row changes always refresh, and any other sender is
			// ignored.
			if (sender is Cell)
			{
				if (((Cell) sender).row.grid.dataWasEditedByUser &&
					((Cell) sender).row.row_id != "input_row")
					RefreshDiffView();
				return;
			}
			if (sender is Row)
			{
				RefreshDiffView();
				return;
			}
		}
        
		
		public void LoadBaselineXml(string doc)
		{
			try
			{
				// Replaces any earlier baseline. The diff view is not recomputed here; enabling
				// diff mode or a later change notification runs RefreshDiffView.
				baseLineGrid = new GridContainer();
				baseLineGrid.init();
				baseLineGrid.InitXML(doc);
			}
			catch (Exception exception)
			{
				UnhandledErrorHandler.HandleException(exception);
				throw;
			}
		}

		public void AddColumnToDiffView(string name)
		{
			try
			{
				// Names are matched against columnName in RefreshDiffView. Duplicates may be added
				// and behave like a single entry there.
				diffColumnNameList.Add(name);
			}
			catch (Exception exception)
			{
				UnhandledErrorHandler.HandleException(exception);
				throw;
			}
		}

		public void AddAllColumnsToDiffView()
		{
			try
			{
				// Adds the names of the columns that exist now. Columns added later are not
				// included, and a second call adds duplicates.
				int columnCount = grid.columns.Length;
				for (int columnIndex = 0; columnIndex < columnCount;
					columnIndex++)
				{
					diffColumnNameList.Add(grid.columns[columnIndex].
						columnName);
				}
			}
			catch (Exception exception)
			{
				UnhandledErrorHandler.HandleException(exception);
				throw;
			}
		}

		public bool RemoveColumnFromDiffView(string name)
		{
			try
			{
				// List.Remove drops only the first match, so a name added twice stays in the diff
				// until it is removed twice. It returns false when the name is absent.
				return diffColumnNameList.Remove(name);
			}
			catch (Exception exception)
			{
				UnhandledErrorHandler.HandleException(exception);
				throw;
			}
		}

		public void RemoveAllColumnsFromDiffView()
		{
			try
			{
				diffColumnNameList.Clear();
			}
			catch (Exception exception)
			{
				UnhandledErrorHandler.HandleException(exception);
				throw;
			}
		}

		internal void RefreshDiffView()
		{
			// Does nothing outside diff mode. Inside diff mode it reads baseLineGrid.grid, so
			// LoadBaselineXml must already have run.
			if(!this.grid.is_redlinable)
				return;
			// The current sort column and direction are saved because struck-out rows are appended
			// at the end and the order has to be restored afterwards.
			int oldSortedColumnIndex = -1;
			bool oldSortedOrderIsAsc = false;
			if (this.grid.sorted != null)
			{
				oldSortedColumnIndex = this.grid.sorted.column;
				oldSortedOrderIsAsc = this.grid.sorted.ascending;
			}
			// Struck-out rows from the previous refresh, like any other row in the Delete state,
			// are removed first so they are not compared again or duplicated.
			RemoveAllDeletedRow();
			GridSaver primaryTable = new GridSaver(grid);
			GridSaver baseLineTable = new GridSaver(baseLineGrid.grid);
			List<int> diffColumnIndexes = new List<int>();
			int totalColumnsCount = this.grid.columns.Length;
			for(int columnIndex=0;columnIndex<totalColumnsCount;
				columnIndex++)
			{
				// Names are turned into column indexes of this grid; names with no matching column
				// are skipped.
				if(this.diffColumnNameList.Contains(
					this.grid.columns[columnIndex].columnName))
					diffColumnIndexes.Add(columnIndex);
			}			
			IComparableRow[] diffTable = TableDistance.
				CompareTables(baseLineTable, primaryTable, 
				diffColumnIndexes.ToArray(), this.grid.columns.Length);
			// Position i in the compared result is treated as row i of this grid for NoChange,
			// Edit and New entries.
			RedLineHighLightRows(diffTable, diffColumnIndexes.ToArray());
			if(oldSortedColumnIndex !=-1)
				Sort(oldSortedColumnIndex, oldSortedOrderIsAsc);
			// Refreshes the scroll extent and repaints, since rows may have been appended.
			grid.SetAutoScrollMinSize();
			grid.Refresh();
		}

		private void RedLineHighLightRows(IComparableRow[] rows,int[] checkedColumns)
		{
			for (int rowIndex = 0; rowIndex < rows.Length; rowIndex++)
			{
				// Null entries are skipped. Every other entry sets a row state and its cells'
				// previousGenValue according to its state.
				if (rows[rowIndex] != null)
				{
					if (rows[rowIndex].State == RowState.NoChange)
					{
						// Unchanged rows lose any previous-value mark on the compared columns.
						Row sourceRow = (Row) grid.rows[rowIndex];
							sourceRow.State = RowState.NoChange;
							foreach (int columnIndex in checkedColumns)
							{
								Cell sourceCell;
								try
								{
									sourceCell = (Cell) sourceRow.contents[columnIndex];
								}
								catch (ArgumentOutOfRangeException)
								{
									// A row with fewer cells than the column index is skipped for
									// that column instead of failing.
									continue;
								}
								sourceCell.previousGenValue = "";
							}
						continue;
					}
					if (rows[rowIndex].State == RowState.Edit)
					{
						Row sourceRow = (Row) grid.rows[rowIndex];
						// The compared entry is the baseline row. Its cell values are what get
						// stored as previous values.
						Row destinationRow = (Row)rows[rowIndex];
						sourceRow.State = RowState.Edit;
						foreach (int columnIndex in checkedColumns)
						{
							Cell sourceCell;
							Cell destinationCell;
							try
							{
								sourceCell = (Cell) sourceRow.contents[columnIndex];
								destinationCell = (Cell) destinationRow.contents[columnIndex];
							}
							catch (ArgumentOutOfRangeException)
							{
								continue;
							}
							sourceCell.previousGenValue = "";
							// Only compared columns whose value differs from the baseline keep the
							// baseline value in previousGenValue; equal ones are cleared.
							if (sourceCell.CurrentValue!=destinationCell.CurrentValue)
								sourceCell.previousGenValue = destinationCell.CurrentValue;
						}
						continue;
					}
                   // New rows have previousGenValue cleared on every cell, not only on the
                   // compared columns.
                   if(rows[rowIndex].State == RowState.New)
					{
						Row sourceRow = (Row) grid.rows[rowIndex];
						
						sourceRow.State = RowState.New;

						for (int i = 0; i < sourceRow.contents.Count; i++)
						{
							Cell sourceCell = (Cell)sourceRow.contents[i];
							
							sourceCell.previousGenValue = "";
						}
						continue;
					}
					if (rows[rowIndex].State == RowState.Delete)
					{
						Row destinationRow = (Row)rows[rowIndex];
						// A deleted baseline row is rebuilt in this grid: a new row with the
						// baseline row's ID, struck out, in the Delete state, with every cell
						// holding the baseline value, alignment and red text. It is appended at
						// the end of grid.rows.
						Row newRow = new Row((this.grid), destinationRow.row_id);
						newRow.is_strikeout = true;
						newRow.State = RowState.Delete;
						for (int i = 0; i < destinationRow.contents.Count; i++)
						{
							Cell sourceCell = (Cell) destinationRow.contents[i];
							newRow.AddCell();
							((Cell) newRow.contents[i]).InitValue(sourceCell.CurrentValue);
							((Cell) newRow.contents[i]).SetHorAlign(sourceCell.GetHorAlign());
							((Cell) newRow.contents[i]).SetTextColor("#FF0000");
						}
						grid.rows.Add(newRow);
					}
				}
			}
		}

		private void RemoveAllDeletedRow()
		{
			int rowCount = this.grid.rows.Count;
			for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
			{
				Row row = (Row)this.grid.rows[rowIndex];
				if (row.State == RowState.Delete)
				{
					// After a removal the next row shifts into the same slot, so both the index
					// and the count step back. Example: [D, D, X] removes twice at index 0 and
					// keeps X.
					this.grid.rows.Remove(row);
					rowCount--;
					rowIndex--;
				}
			}
		}
		public bool EnableDiffMode
		{
			get
			{
				try
				{
					return this.grid.is_redlinable;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set
			{
				try
				{
					// Disabling assigns null to both mass-change events, which removes every
					// subscriber and not only this container's. It also clears the wrapper and
					// removes all rows in the Delete state.
					this.grid.is_redlinable = value;
					if (!value)
					{
						//remove diff mode
						OnMassChangeBegin = null;
						OnMassChangeEnd = null;
						OnGridChangeComplete.Clear();
						RemoveAllDeletedRow();
						grid.Refresh();
					}
					else
					{
						//add subscribe for proper update methods
						OnMassChangeBegin += GridContainer_OnMassChangeBegin;
						OnMassChangeEnd += GridContainer_OnMassChangeEnd;
						OnGridChangeComplete += new EventHandler(GridContainer_OnChangeComplete);

						RefreshDiffView();
					}
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
		}
        #endregion
        ////////////////////////////////////////////////////////////////////////
        #region Later added Non-Visual accessors

        public bool IsEditable()
		{
			try
			{
				// Reads the Editable property, which does its own error reporting.
				return Editable;
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public bool Editable {
			get
			{
				try
				{
					// Forwarded directly to the grid's is_editable flag.
					return grid.is_editable;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					grid.is_editable = value;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public void Enable()
		{
			// Uses the standard Control.Enabled, which affects the child grid as well.
			this.Enabled = true;
		}

		public void Disable()
		{
			this.Enabled = false;
		}

		public bool ColumnDraggable {
			get
			{
				try
				{
					return grid.is_coldraggable;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					grid.is_coldraggable = value;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public bool ColumnResizable {
			get
			{
				try
				{
					return grid.is_colresizable;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					grid.is_colresizable = value;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public string ColumnFixed {
			get
			{
				try
				{
					return null;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					if (value != null) {
						try
						{
							// Text that is not a number is swallowed and leaves fixedCols
							// unchanged. No range check is made here.
							grid.fixedCols = Int32.Parse(value);
						}
						catch (Exception) {}
					}
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public bool EnableHTML {
			get
			{
				try
				{
					return grid.enableHtml;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					grid.enableHtml = value;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public bool NoCrosses {
			get
			{
				try
				{
					return !grid.showCrosses;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					grid.showCrosses = !value;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public void SetHorAligns(string value)
		{
			try
			{
				string[] cellsHorAligns = grid.parseParameter(value);
				if (cellsHorAligns != null) grid.HorAligns=cellsHorAligns;
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public string GetHorAligns()
		{
			try
			{
				// Joined with the whole Delimeter string, while the splitting setters use only its
				// first character.
				return string.Join(Delimeter, grid.HorAligns);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public string HeaderAligns {
			get
			{
				try
				{
					return null;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					// Only the setter carries data. The value is parsed and applied to the header
					// alignments; a null parse result is ignored.
					string[] cellsHAligns = grid.parseParameter(value);
					if (cellsHAligns != null) grid.HeaderAligns=cellsHAligns;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public int HeaderHeight {
			get
			{
				try
				{
					// Returns 0 when there is no grid or header row, for example after disposal,
					// instead of throwing.
					if (grid!=null && grid.HeaderRow!=null)
						return grid.HeaderRow.height;
					return 0;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set { 
				try
				{
					grid.HeaderRow.height=value;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public bool SortOnInsert {
			get
			{
				try
				{
					return grid.sortOnInsert;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set 
			{ 
				try
				{
					grid.sortOnInsert = value;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}

		public string SelectedItem {
			get
			{
				try
				{
					return null;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
			set 
			{ 
				try
				{
					// Only stored. OnLoad is the only reader, so a value set after the control has
					// loaded does not change the selection.
					if(value!=null) selectedItemID = value;
				}
				catch(Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			} 
		}
        public int ExpandCategoryDelay
        {
            // Stored with no validation; the default is 300.
            get { return this.expandCategoryDelay; }
            set
            {
                this.expandCategoryDelay = value;
            }
        }
        private int expandCategoryDelay = 300;		
        #endregion
        ////////////////////////////////////////////////////////////////////////
        #region Later added Non-Visual Methods

        public virtual void AddRow(string newID, string text, string action)
		{
			try
			{
				// The cell text is split by parseParameter into per-column values.
				grid.addRow(newID, grid.parseParameter(text), action);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void DeleteRow(string id)
		{
			try
			{
				grid.deleteRow(id);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public ICellComIncoming Cells(string id, int col)
		{
			try
			{
				return grid.cells(id, col);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public ICellComIncoming Cells2(int id, int col)
		{
			try
			{
				return grid.cells2(id, col);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public string GetCellValue(string id, int col)
		{
			try
			{
				// An unknown row or column gives an empty string instead of an error.
				Cell c =  grid.cells(id, col);
				if (c != null)
					return grid.cells(id, col).GetValue();
				else
					return "";
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void SetCellValue(string id, int col, string val)
		{
			try
			{
				Cell c = grid.cells(id, col);
				// An unknown row or column is ignored silently.
				if (c == null)
					return;
				c.SetValue(val);	
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public int GetCellX(string id, int col)
		{
			try
			{
				// Returns 0 when the cell is not found. That cannot be told apart from a cell that
				// really sits at X 0; GetCellY has the same limit.
				Cell c = grid.cells(id, col);
				if(c == null)
					return 0;
				Rectangle r = grid.getCellClientBounds(c);
				return r.X;
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public int GetCellY(string id, int col)
		{
			try
			{
				Cell c = grid.cells(id, col);
				if(c == null)
					return 0;
				Rectangle r = grid.getCellClientBounds(c);
				return r.Y;
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public string GetCellXY(string id, int col)
		{
			try
			{
				Cell c = grid.cells(id, col);
				if(c == null)
					return "";
				Rectangle r = grid.getCellClientBounds(c);
				// Returns the cell centre as "x,y". Example: bounds (10, 20, 100, 30) give
				// "60,35". An unknown cell gives "".
				return (r.Left+r.Width/2) + "," + (r.Top+r.Height/2);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public int GetCellHeight(string id, int col)
		{
			try
			{
				Cell c = grid.cells(id, col);
				// -1 means the cell was not found.
				if(c == null)
					return -1;
				Rectangle r = grid.getCellClientBounds(c);
				return r.Height;
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void SetCellTextColor(string id, int col, string val)
		{
			try
			{
				if (val != null) {
					// Same last-six-hex-digits conversion as the colour properties. The cell is
					// not checked for null here, unlike in GetCellValue.
					val=val.Trim(new char[]{' '});
					if(val.Length >= 6) 
					{
						val = "FF" + val.Substring(val.Length - 6, 6);
						grid.cells(id, col).textColor = Color.FromArgb(Convert.ToInt32(val, 16));
					}
				}
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void SetRowBgColor(string id, string val)
		{
			try
			{
				if (val != null)
				{
					Row r = grid.GetRow(id);
					// Colours are split on the first delimiter character and applied cell by cell.
					// The row from GetRow is used without a null check.
					string[] colors = val.Split(Delimeter.ToCharArray(0,1));
					r.SetCellsBgColor(colors);
				}
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void SetCellLink(string id, int col, string val)
		{
			try
			{
				// The cell is used without a null check; the same holds for SetCellFont,
				// SetCellCombo, CellIsCheckbox and CellWasChanged.
				grid.cells(id, col).SetLink(val);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void SetCellFont(string id, int col, string val)
		{
			try
			{
				grid.cells(id, col).SetFont(val);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void SetCellCombo(string id, int col, string labs, string vals)
		{
			try
			{
				grid.cells(id, col).SetCombo(labs, vals);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public bool CellIsCheckbox(string id, int col)
		{
			try
			{
				return grid.cells(id, col).IsCheckbox();
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public bool CellWasChanged(string id, int col)
		{
			try
			{
				return grid.cells(id, col).WasChanged();
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public string GetSelectedItemIDs(string delim)
		{
			try
			{
				return grid.GetSelectedItemIDs(delim);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public virtual string GetVisibleItemIDs(string delim)
		{
			try
			{
				return grid.GetVisibleItemIDs(delim);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void DeleteSelectedItem()
		{
			try
			{
				grid.deleteSelectedItem();
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public string GetAction(string id)
		{
			try
			{
				return grid.getAction(id);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void SetAction(string id, string action)
		{
			try
			{
				grid.SetAction(id, action);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public bool IsItemExists(string id)
		{
			try
			{
				return grid.IsItemExists(id);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public virtual string GetAllItemIds(string separator)
		{
			try
			{
				return grid.GetAllItemIds(separator);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void MoveRowUp(string id)
		{
			try
			{
				grid.MoveRowUp(id);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void MoveRowDown(string id)
		{
			try
			{
				grid.MoveRowDown(id);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public IContextMenuWrapperComIncoming GetMenu()
		{
			try
			{
				// Each call returns a new wrapper around the same context menu and action handler.
				return new ContextMenuWrapper(grid.contextMenu, grid.actionPerformed);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public IContextMenuWrapperComIncoming Menu()
		{
			try
			{
				// Alias for GetMenu.
				return GetMenu();
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void MenuAdd(string text, [Optional] object image)
		{
			try
			{
				if (grid.contextMenu != null)
				{
					// Items use the grid's actionPerformed handler like the rest of the menu. Name
					// is set to the label so the item can be found by its text.
					ToolStripItem item = new ToolStripMenuItemWrapper(text, null, grid.actionPerformed);
					item.Name = text;
					grid.contextMenu.Items.Add(item);
					
					// The image is loaded only when it is passed as a string path. An omitted
					// optional argument arrives as a non-string and is skipped.
					string tempPath = image as string;
					if(tempPath != null)
						new MenuAddImageLoader(tempPath, item, grid.contextMenu).LoadImages();
				} 
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void MenuAddSeparator()
		{
			try
			{
				if (grid.contextMenu != null)
				{
					grid.contextMenu.Items.Add(new ToolStripSeparator());
				}
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void MenuRemoveAll()
		{
			try
			{
				if (grid.contextMenu != null)
				{
					grid.contextMenu.Items.Clear();
				}
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void MenuSetEnabled(int pos, int flag)
		{
			try
			{
				if (grid.contextMenu != null)
				{
					try {
						// A position out of range is swallowed silently. Any nonzero flag enables
						// the item.
						grid.contextMenu.Items[pos].Enabled=(flag != 0);
					}
					catch (Exception) {}
				}
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public string GetUserData(string id, [Optional] object key)
		{
			try
			{
				Row r = grid.GetRow(id);
				// A string key reads the row's keyed table; an omitted key (which is not a string)
				// reads the row's single user_data value. An unknown row or a missing table gives
				// null.
				if (key is string)
				{
					return (r == null || r.user_datax == null ? null : (string) r.user_datax[key]);
				}
				else
				{
					return (r == null ? null : r.user_data);
				}
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public string GetUserDataX(string id, string key)
		{
			try
			{
				// Always uses the keyed lookup, because key is a string.
				return GetUserData(id, key);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		/// <summary>
		/// When arg3 is a string, arg2 is the key and arg3 its value; otherwise arg2 becomes the row's
		/// single user-data string. Unknown rows are ignored.
		/// </summary>
		public void SetUserData(string arg1, string arg2, [ Optional ] object arg3)
		{
			try
			{
				Row r = grid.GetRow(arg1);
				if (r != null)
				{
					string key = arg3 as string;
					if(key != null)
					{
						r.SetUserdata(arg2, key);
					}
					else
					{
						r.user_data = arg2;
					}
				}
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		/// <summary>
		/// Key and value are passed on in the same order to SetUserData, whose second argument is the
		/// key and third is the value.
		/// </summary>
		public void SetUserDataX(string id, string key, string userData)
		{
			try
			{
				// Only a non-null userData is treated as a value by SetUserData. A null one falls
				// through to setting the single user-data string to key.
				SetUserData(id, key, userData);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void SelectAll()
		{
			try
			{
				grid.selectAll();
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void SetSelectedRow(object rowID,  bool multi , [Optional] object show)
		{
			try
			{
				// Convert.ToString accepts non-string IDs, so a number 42 looks up "42".
				string id = Convert.ToString(rowID);
				int rowNumber = grid.GetRowNumber(id);
				if (rowNumber > -1)
				{
					// An omitted or non-bool show counts as false. With true, the row is also
					// scrolled into view. An unknown ID is ignored.
					if (!(show is bool))
						show = false;
					Row r = (Row) grid.rows[rowNumber];
					grid.setSelectedRow3(r, multi, (bool)show);
					if ((bool)show)
						grid.showSelected(rowNumber);
				}
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}


		public void Deselect()
		{
			try
			{
				grid.Deselect();
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}
		
		public void ShowRow(string rowID)
		{
			try
			{
				// Scrolls to the row without changing the selection; an unknown ID is ignored.
				int rowPos = grid.GetRowNumber(rowID);
				if(rowPos > -1)
				{
					grid.showSelected(rowPos);
				}
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void CopyRowContent(string fromID, string toID)
		{
			try
			{
				grid.copyRowContent(fromID, toID);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void SetHeaderCol(int i, string val)
		{
			try
			{
				grid.setHeaderCol(i, val);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public string GetHeaderCol(int i)
		{
			try
			{
				return grid.getHeaderCol(i);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}
		
		public int GetHeaderIndex(string label)
		{
			try
			{
				return grid.getHeaderIndex(label);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void ShowContent()
		{
			try
			{
				grid.PaintEnabled = true;
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public int GetRowIndex(string rowID)
		{
			try
			{
				return grid.GetRowNumber(rowID);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void InsertRowAt(int index, string newID, string text, string action)
		{
			try
			{
				grid.insertRowAt(index, newID, grid.parseParameter(text), action);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void LoadCheckboxIcons(string image0, string image1)
		{
			try
			{
				// Null paths become empty strings, and the loader always receives exactly two
				// paths in the order given.
				if (image0 == null) image0="";
				if (image1 == null) image1="";

				string[] paths = new string[]{image0, image1};
				
				new CheckBoxImageLoader(paths, grid).LoadImages();
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void LoadSortIcons(string image0, string image1)
		{
			try
			{
				// Same handling as LoadCheckboxIcons, but for the sort indicator images.
				if (image0 == null) image0="";
				if (image1 == null) image1="";

				string[] paths = new string[]{image0, image1};
                
                new SortImageLoader(paths, grid).LoadImages();
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void EnablePopup(bool val)
		{
			try
			{
				grid.popup_enabled = val;
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public string GetRowId(int index)
		{
			try
			{
				return grid.GetRowId(index);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void SetCursor(int c)
		{
		 	try
		 	{
		 		grid.setCursor(c);
		 	}
		 	catch(Exception ex)
		 	{
		 		UnhandledErrorHandler.HandleException(ex);
		 		throw;
		 	}
		}

		public int GetColWidth(int col)
		{
			try
			{
				int[] temp = grid.ColWidths;
				// -1 for an index out of range rather than an exception.
				return col >= 0 && col < temp.Length ? temp[col] : -1;
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public string GetColWidths()
		{
			try
			{
				string[] temp = new string[grid.ColWidths.Length];
				for(int i = 0; i < grid.ColWidths.Length; i++)
				{
					// Each width is stored at its column's display position. Example: widths [50,
					// 80, 30] with orders [2, 0, 1] give "80;30;50". The Order values must cover
					// 0..n-1; a gap leaves an empty entry and a value out of range throws.
					temp[grid.columns[i].Order] = grid.ColWidths[i].ToString();
				}
				return string.Join(";", temp);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void SetColWidth(int col, int width)
		{
			try
			{
				// Negative column or width is ignored. The upper bound is left to
				// grid.setColWidth.
				if (col < 0 || width < 0) return;
				grid.setColWidth(col, width);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public bool IsColumnVisible(int col)
		{
			try
			{
				// No range check: an index outside columns throws, and the exception is reported
				// and rethrown.
				return grid.columns[col].visible;
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void SetColumnVisible(int col, bool visible, int col_width)
		{
			try
			{
				// An index out of range is ignored here, unlike IsColumnVisible.
				if (col >= 0 && col < grid.columns.Length)
				{
					grid.SetColumnVisible(col, visible, col_width);
			    }
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public int GetColumnOrder(int col)
		{
    		try
    		{
    			return col >= 0 && col < grid.columns.Length ? grid.columns[col].Order : -1;
    		}
    		catch(Exception ex)
    		{
    			UnhandledErrorHandler.HandleException(ex);
    			throw;
    		}
		}

		public int GetColumnIndex(string columnName)
		{
			try
			{
				// Returns the first column whose name matches exactly, compared with ordinal
				// string equality (case-sensitive), or -1.
				for (int i = 0; i < grid.columns.Length; i++)
				{
					if (grid.columns[i].columnName == columnName)
					{
						return i;
					}
				}
				return -1;
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}
		
		public string GetColumnName(int columnIdx)
		{
			try
			{
				return grid.columns[columnIdx].columnName;
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public string GetLogicalColumnOrder()
		{
			try
			{
				string[] temp = new string[grid.columns.Length];
				// For each display position, finds the column with that Order. Example: names [A,
				// B, C] with orders [2, 0, 1] give "B;C;A". A position with no column becomes an
				// empty entry.
				for(int i = 0; i < grid.columns.Length; i++)
				{
					for(int j = 0; j < grid.columns.Length; j++)
					{
						if(grid.columns[j].Order == i)
						{
							temp[i] = grid.columns[j].columnName;
							break;
						}
					}
				}
				return string.Join(";", temp);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}		

		public void SetColumnOrder(int col, int newPos)
		{
			try
			{
				if (col < 0 || col >= grid.columns.Length || newPos < 0 || newPos >= grid.columns.Length) return;
				// Moving a column right adds one to newPos before calling the grid; moving left
				// passes it unchanged. Example: a column at Order 1 moved to 3 is passed as 4.
				if(newPos > grid.columns[col].Order) ++newPos;
				grid.setColumnOrder(col, newPos);
		    }
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void SetColumnProperties(string s, int index)
		{
			try
			{
				grid.setColumnProperties(s, index);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public virtual void InitXML(string doc)
		{
			try
			{
				LoadXml(doc, false);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		internal virtual void LoadXml(string xml, bool reloadDataOnly)
		{
			// The column count is recorded before loading so the remembered sort column can be
			// dropped if the column set changes.
			int previousColumnsLength = this.grid.columns.Length;
			GridXMLLoader xmlLoader = new GridXMLLoader(this, xml);
			
			//subscrin to load event
			xmlLoader.GridLoaderXmlLoaded += new GridLoaderXmlLoadedDelegate(FireXmlLoaded);
			xmlLoader.Run();
			// Example: 5 columns before and after with Column 2 calls SetSort(2), which asks the
			// host for the direction. A change to 6 columns resets Column to -1.
			if (this.grid.columns.Length != previousColumnsLength)
				this.Column = -1;
			else if (this.Column > -1 && this.grid.columns.Length > this.Column)
				SetSort(this.Column);
			this.Refresh();
		}

		public virtual void InitXMLRows(string doc)
		{
			try
			{
				// Loader mode 1. Unlike InitXML, the remembered sort is not reapplied and the
				// column count is not checked; AddXMLRows does the same with mode 2.
				GridXMLLoader loader = new GridXMLLoader(this, doc, 1);
				//subscrin to load event
				loader.GridLoaderXmlLoaded += new GridLoaderXmlLoadedDelegate(FireXmlLoaded);
				loader.Run();
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public virtual void AddXMLRows(string doc)
		{
			try
			{
				GridXMLLoader loader = new GridXMLLoader(this, doc, 2);
				//subscrin to load event
				loader.GridLoaderXmlLoaded += new GridLoaderXmlLoadedDelegate(FireXmlLoaded);
				loader.Run();
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void Clear()
		{
			try
			{
				// Does nothing when grid is null, for example after disposal, instead of throwing.
				if(grid!=null) grid.Clear();
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void StretchColumnWidths()
		{
			try
			{
				grid.stretchColumnWidths();
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public virtual void EditCell(string rowID, int col)
		{
			try
			{
				grid.editCell(rowID, col);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void EditCellX(ICellComIncoming c)
		{
			try
			{
				grid.editCell(c);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void SetComboList(string s, int i)
		{
			try
			{
				grid.setComboList(grid.parseParameter(s), i);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void Sort(int column, bool asc)
		{
			try
			{
				// Sorts and then invalidates so the new order is painted. RefreshDiffView calls
				// this to restore the saved order.
				grid.sort(column, asc);
				grid.Invalidate();
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void DisableSortingByColumn()
		{
			try
			{
				// Only forgets the remembered column so later reloads do not resort. The rows
				// already displayed keep their current order.
				this.Column = -1;
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void SortEx(int column, int asc)
		{
			try
			{
				// Any nonzero asc counts as ascending.
				grid.SortEx(column, asc != 0);
				grid.Invalidate();
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public int GetColumnAt(int x)
		{
			try
			{
				return grid.GetColumnAt(x);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public string GetRowAt(int y)
		{
			try
			{
				Row r = grid.GetRowAt(y);
				// Returns null when no row lies at that Y position.
				return r == null ? null : r.row_id;
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void ScrollToColumn(int index)
		{
			try
			{
				grid.scrollToColumn(index);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void AddColumn(string headerText, string columnProperties)
		{
			try
			{
				grid.addColumn(headerText, columnProperties);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void DeleteColumn(int index)
		{
			try
			{
				grid.DeleteColumn(index);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void TurnEditOff()
		{
			try
			{
				// Passes false; the mouse hook callback calls the same method with true.
				grid.TurnEditOff(false);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void ShowInputRow(bool b)
		{
			try
			{
				grid.ShowInputRow(b);
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public bool IsInputRowVisible()
		{
			try
			{
				return grid.show_input_row;
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public ICellComIncoming GetSelectedCell()
		{
			try
			{
				return grid.GetSelectedCell();
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void RemoveAllRows()
		{
			try
			{
				grid.removeAllRows();
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public int GetCurRow()
		{
			try
			{
				int res = -1;
				// -1 when no row is selected.
				if(grid.selected_row != null)
					res = grid.GetRowNumber(grid.selected_row);
				return res;
			}
			catch(Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		#endregion
		////////////////////////////////////////////////////////////////////////

		public System.Drawing.Printing.PrintDocument GetPrintDocument(Aras.Printing.PageSettings pageSettings)
		{
			// Part of IPrintable. Unlike most members, it has no error reporting wrapper.
			return grid.GetPrintDocument(pageSettings);
		}
	}
}

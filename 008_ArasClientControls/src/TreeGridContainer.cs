/*
 * Wraps a tree-structured grid in a COM-visible WinForms control. TreeGridContainer forwards most
 * public calls to its TreeGrid, and logs any exception through UnhandledErrorHandler before
 * rethrowing it to the caller. Rows form a linked tree of TreeRow objects, each holding parent,
 * first-child, last-child and sibling links, with the tree column in its first cell.
 * TreeGridXMLLoader builds that tree from XML by keeping a cursor row that descends on each nested
 * tr element and climbs back on its end tag, and GetGridXML writes the same nesting back out.
 * During drag-and-drop a timer opens a node once the pointer has rested on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;
using Aras.Diagnostics;
namespace Aras.Client.Controls
{
    /// <summary>
    /// Exposes the container to COM with ITreeGridComEvents as its event source and no generated
    /// class interface, so COM clients reach it only through the interfaces it implements.
    /// </summary>
    [ComVisible(true), ComSourceInterfaces(typeof(ITreeGridComEvents)), ClassInterface(ClassInterfaceType.None)]
    [Guid("87867C89-A535-4bda-A0C7-6CCB9DEC61ED")]
    public class TreeGridContainer : GridContainer, ITreeGridComIncoming
    {
        //Constructors
        static TreeGridContainer()
        {
            // A static constructor runs once, before the first instance is built, so the thread
            // exception handler and visual styles are in place before any grid control is created.
            Aras.Diagnostics.UnhandledErrorHandler.AttachThreadExceptionHandler();
            Application.EnableVisualStyles();
        }
        #region Events
        /// <summary>
        /// The three delegates carry row ids as strings; for TreeGridClick the meaning of the three
        /// arguments is set by whatever calls FireTreeGridClick.
        /// </summary>
        public delegate void TreeGridOpenNodeDelegate(string rowID);
        public delegate void TreeGridCloseNodeDelegate(string rowID);
        public delegate void TreeGridClickDelegate(string arg0, string arg1, string arg2);

        /// <summary>
        /// Declared new, these hide the same-named events of the base container, and the Fire
        /// methods below raise only these; a handler attached through a GridContainer reference
        /// goes to the hidden base event instead.
        /// </summary>
        public new event TreeGridOpenNodeDelegate TreeGridOpenNode;
        public new event TreeGridCloseNodeDelegate TreeGridCloseNode;
        public new event TreeGridClickDelegate TreeGridClick;

        /// <summary>
        /// Created lazily by ExpandNodeTimer and released in Dispose; it stays null until the first
        /// drag over an expandable row.
        /// </summary>
        private Timer _expandNodeTimer = null;
        /// <summary>
        /// Id of the expandable row under the dragged pointer. OnDragLeave sets it to the empty
        /// string, and the tick handler sets it to null after opening that row.
        /// </summary>
        private string currentDragOverRowId = "";

        #endregion
        public TreeGridContainer()
        {
        }

        /// <summary>
        /// Lets the base set up the control first, then replaces the name the base gives it.
        /// </summary>
        internal override void init()
        {
            base.init();
            Name = "TreeGridContainer";
        }

        /// <summary>
        /// Builds the timer on first use and wires Tick to ExpandNodeTimer_Tick once, so restarting
        /// it for a new row never adds a second handler.
        /// </summary>
        private Timer ExpandNodeTimer
        {
            get
            {
                if (_expandNodeTimer == null)
                {
                    _expandNodeTimer = new Timer();
                    _expandNodeTimer.Tick += new EventHandler(ExpandNodeTimer_Tick);
                }
                return _expandNodeTimer;
            }
        }

        #region IGridTreeComIncoming Members

        /// <summary>
        /// Forwards to the base grid's COM Font, so the tree interface and the grid interface share
        /// one font value. Errors are logged, then rethrown with the original stack.
        /// </summary>
        string ITreeGridComIncoming.Font
        {
            get
            {
                try
                {
                    return ((IGridComIncoming)this).Font;
                }
                catch (Exception ex)
                {
                    UnhandledErrorHandler.HandleException(ex);
                    throw;
                }
            }
            set
            {
                try
                {
                    ((IGridComIncoming)this).Font = value;
                }
                catch (Exception ex)
                {
                    UnhandledErrorHandler.HandleException(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// The node checkbox icons: a page that gives them wants checkboxes on the nodes.
        /// </summary>
        string ITreeGridComIncoming.IconCheckBox0
        {
            get { return IconCheckBox0; }
            // Assigning any value, null included, turns checkboxes on; neither setter turns them
            // off.
            set { IconCheckBox0 = value; ((TreeGrid)grid).chk_enable = true; }
        }

        string ITreeGridComIncoming.IconCheckBox1
        {
            get { return IconCheckBox1; }
            set { IconCheckBox1 = value; ((TreeGrid)grid).chk_enable = true; }
        }
        #endregion

        /// <summary>
        /// Fires after the drag has rested on one expandable row for the delay set in OnDragOver.
        /// Because the id is cleared afterwards, a later drag-over event on the same row no longer
        /// matches it and restarts the countdown; ticks in between find no id and do nothing.
        /// </summary>
        private void ExpandNodeTimer_Tick(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(currentDragOverRowId))
                OpenItem(currentDragOverRowId);
            currentDragOverRowId = null;
        }

        /// <summary>
        /// Number of top-level rows as kept by the TreeGrid.
        /// </summary>
        public int GetRootItemsCount()
        {
            try
            {
                return ((TreeGrid)grid).RootItemsCount;
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Hands the string straight to TreeGrid.RowHasChildren; it is not parsed here.
        /// </summary>
        public void SetRowHasChildren(string value)
        {
            try
            {
                ((TreeGrid)grid).RowHasChildren = value;
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Arms the expand timer when the drag moves onto a different row that can be opened.
        /// </summary>
        protected override void OnDragOver(DragEventArgs drgevent)
        {
            // DragEventArgs gives screen coordinates. AutoScrollPosition.Y is zero or negative, so
            // subtracting it adds the scrolled distance: if the view is scrolled down 50 pixels
            // and the pointer is at client y 20, the row is looked up at content y 70.
            Point p = this.PointToClient(new Point(drgevent.X, drgevent.Y));
            string row = GetRowAt(p.Y - grid.AutoScrollPosition.Y);
            if (row != null && row.Length > 0)
            {
                TreeRow draggedRow = (TreeRow)grid.GetRow(row);
                if (draggedRow != null)
                {
                    // A row counts as expandable when it already has a child row or carries the
                    // has_children flag.
                    if (draggedRow.i_child != null || draggedRow.has_children)
                    {
                        // Moving within the same row leaves the running countdown alone; only a
                        // change of row restarts it with the full ExpandCategoryDelay.
                        if (currentDragOverRowId != row)
                        {
                            currentDragOverRowId = row;
                            Timer t = this.ExpandNodeTimer;
                            t.Stop();
                            t.Interval = ExpandCategoryDelay;
                            t.Start();
                        }
                    }
                }
            }
            // The base handler runs for every drag-over event, whether or not the timer was
            // touched.
            base.OnDragOver(drgevent);
        }
        protected override void OnDragLeave(System.EventArgs e)
        {
            // Forgets the hovered row, so a pending tick opens nothing.
            currentDragOverRowId = "";
            base.OnDragLeave(e);
        }

        /// <summary>
        /// Called by the base container to build its grid. This path keeps the given headers, while
        /// the XML loader's createGrid passes null.
        /// </summary>
        internal override void CreateGrid(string[] headers)
        {
            grid = new TreeGrid(this, headers);
        }

        /// <summary>
        /// Turns root lines on, then refills the grid from its root row with isMemInit false.
        /// </summary>
        internal void AdvancedInit()
        {
            TreeGrid grid = (TreeGrid)this.grid;

            grid.hideRootLines = false;

            bool isMemInit = false;

            grid.FillGrid(grid.root, isMemInit);
        }

        /// <summary>
        /// Icons are used only when both arrive as strings. If either is missing, including an
        /// omitted COM argument, or is of another type, both are passed as null, so a lone icon is
        /// dropped.
        /// </summary>
        public virtual void InsertNewChild(string parent_id, string new_id, string text, string action,
            [Optional]object icon0, [Optional]object icon1)
        {
            try
            {
                string icon0_ = icon0 as string;
                string icon1_ = icon1 as string;

                if (icon0_!=null && icon1_!=null)
                {
                    ((TreeGrid)grid).InsertNewChild(parent_id, new_id, text, action, icon0_, icon1_);
                }
                else
                {
                    ((TreeGrid)grid).InsertNewChild(parent_id, new_id, text, action, null, null);
                }
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Same icon rule as InsertNewChild, forwarded to TreeGrid.InsertNewNext.
        /// </summary>
        public virtual void InsertNewNext(string parent_id, string new_id, string text, string action, [Optional]object icon0, [Optional]object icon1)
        {
            try
            {
                string icon0_ = icon0 as string;
                string icon1_ = icon1 as string;

                if (icon0_!=null && icon1_!=null)
                {    
                    ((TreeGrid) grid).InsertNewNext(parent_id, new_id, text, action, icon0_, icon1_);
                }
                else
                {
                    ((TreeGrid) grid).InsertNewNext(parent_id, new_id, text, action, null, null);
                }
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Same icon rule as InsertNewChild, but the row is given no parent id.
        /// </summary>
        public virtual void InsertRoot(String new_id, string text, string action, [Optional]object icon0, [Optional]object icon1)
        {
            try{
            string icon0_ = icon0 as string;
            string icon1_ = icon1 as string;

            if (icon0_ != null && icon1_ != null)
            {
                ((TreeGrid)grid).InsertRoot(new_id, text, action, icon0_, icon1_);
            }
            else
            {
                ((TreeGrid) grid).InsertRoot(new_id, text, action, null, null);
            }
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }


        /// <summary>
        /// Rows added through the base-grid API become top-level tree rows with no icons.
        /// </summary>
        public override void AddRow(String new_id, String text, String action)
        {
            try
            {
                ((TreeGrid)grid).InsertRoot(new_id, text, action, null, null);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }         
        }

        public virtual bool IsRowBold(String id)
        {
            try
            {
                return ((TreeGrid) grid).IsRowBold(id);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Unlike the insert methods, passes both icons on unchanged, nulls included.
        /// </summary>
        public virtual void SetRowIcons(String id, String icon1, String icon2)
        {
            try
            {
                ((TreeGrid) grid).SetRowIcons(id, icon1, icon2);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// The filtered overload is chosen only when _parent is a string and all is a boxed bool.
        /// Otherwise the ids are collected with the separator alone, and whichever of the two
        /// arguments was supplied is ignored.
        /// </summary>
        public virtual string GetCheckedItemIds(string separator, [Optional]object _parent, [Optional]object all)
        {
            try{
            string _parent_ = _parent as string;
            if (_parent_ != null && all is bool)
            {
                return ((TreeGrid) grid).GetCheckedItemIds(separator, _parent_, (bool) all);
            }
            return ((TreeGrid)grid).GetCheckedItemIds(separator);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// The child argument is used only when it arrives as a boxed int; any other value, or
        /// none, selects the two-argument overload.
        /// </summary>
        public virtual void SetChecked(string _id, bool value, [Optional]object _child)
        {
            try
            {
                if (_child is int)
                {
                    ((TreeGrid)grid).SetChecked(_id,value, (int)_child);
                }
                else
                {

                    ((TreeGrid)grid).SetChecked(_id, value);
                }
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        public virtual bool IsChecked(string _id)
        {
            try
            {
                return ((TreeGrid)grid).IsChecked(_id);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        public virtual String GetParentId(String _id)
        {
            try
            {
                return ((TreeGrid) grid).GetParentId(_id);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        public virtual String GetChildId(String _id)
        {
            try
            {
                return ((TreeGrid) grid).GetChildId(_id);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        public virtual String GetPrevId(String _id)
        {
            try
            {
                return ((TreeGrid) grid).GetPrevId(_id);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        public virtual String GetNextId(String _id)
        {
            try
            {
                return ((TreeGrid) grid).GetNextId(_id);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Takes an object so COM callers can pass a number or a string. Convert.ToString turns it
        /// into the row id, and a null becomes an empty string. The expand timer also calls this
        /// with the hovered row id.
        /// </summary>
        public virtual void OpenItem(Object id)
        {
            try
            {
                String id_ = Convert.ToString(id);
                ((TreeGrid)grid).OpenItem(id_);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        public virtual void CloseItem(String id)
        {
            try
            {
                ((TreeGrid) grid).CloseItem(id);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        public virtual String GetOpenedItems(String d)
        {
            try
            {
                return ((TreeGrid) grid).GetOpenedItems(d);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns whatever TreeGrid.GetVisibleItems collects. Unlike most members here it has no
        /// logging wrapper, so an exception reaches the caller unlogged.
        /// </summary>
        public ReadOnlyCollection<Row> GetAllExpandedItems()
        {
            return ((TreeGrid) grid).GetVisibleItems();
        }

        public ReadOnlyCollection<Row> GetAllItems()
        {
            return grid.GetAllItems();
        }

        /// <summary>
        /// An unknown id yields false rather than an error.
        /// </summary>
        public bool IsOpen(String id)
        {
            try
            {
                TreeRow item = (TreeRow) grid.GetRow(id);
                return item != null && item.Expanded;
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the expand-cross position of the first cell as "x,y", computed by the cell from
        /// its client bounds, or an empty string for an unknown id.
        /// </summary>
        public String GetPlusMinusXY(String id)
        {
            try
            {
                TreeRow row = (TreeRow) grid.GetRow(id);
                if (row == null)
                {
                    return "";
                }
                Rectangle r = grid.getCellClientBounds(row.cell0());
                Point point = row.cell0().GetCrossXY(r);
                return point.X + "," + point.Y;
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Centre of the first cell's client rectangle as "x,y", using integer division: a cell at
        /// left 10, top 40, width 100 and height 20 gives "60,50". An unknown id gives an empty
        /// string.
        /// </summary>
        public String GetLabelXY(String id)
        {
            try{	    
            TreeRow row = (TreeRow)grid.GetRow(id);
            if (row == null){
                return "";
            }
            Rectangle r = grid.getCellClientBounds(row.cell0());
            return r.Left + r.Width / 2 + "," + (r.Top + r.Height / 2);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Label text of the tree column, or an empty string for an unknown id.
        /// </summary>
        public String GetLabelById(String id)
        {
            try
            {
                TreeRow row = (TreeRow) grid.GetRow(id);
                if (row == null)
                {
                    return "";
                }
                return row.cell0().getLabel();
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        public bool IsSelected(String id)
        {
            try
            {
                TreeRow row = (TreeRow) grid.GetRow(id);
                return row != null && row.selected;
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// A row counts as visible when the vertical middle of its first cell lies strictly between
        /// the bottom of the headers and the grid height. With headers 20 high and a grid 300 high,
        /// a cell at top 290 with height 20 has its middle at 300, so it counts as hidden.
        /// </summary>
        public bool IsVisible(String id)
        {
            try
            {
                TreeRow row = (TreeRow) grid.GetRow(id);
                if (row == null)
                {
                    return false;
                }
                Rectangle r = grid.getCellClientBounds(row.cell0());
                int i1 = r.Top + r.Height / 2;
                return i1 > grid.GetAllHeadersHeight() && i1 < grid.Size.Height;
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// The looked-up row is passed to TreeGrid even when the id is unknown, in which case it is
        /// null.
        /// </summary>
        public int GetChildItemsCount(String id)
        {
            try
            {
                return ((TreeGrid) grid).GetChildItemsCount((TreeRow) grid.GetRow(id));
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        public string GetChildItemsId(String id, bool all, String separator)
        {
            try
            {
                return ((TreeGrid) grid).GetChildItemsId((TreeRow) grid.GetRow(id), all, separator);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Builds the tree with a loader whose cursor starts at null, so top-level tr elements have
        /// no parent row. FireXmlLoaded is subscribed before Run so the loader's completion notice
        /// reaches the container.
        /// </summary>
        public override void InitXML(String doc)
        {
            try
            {
                TreeGridXMLLoader gl = new TreeGridXMLLoader(this, doc, null);
                gl.GridLoaderXmlLoaded += new GridLoaderXmlLoadedDelegate(FireXmlLoaded);
                gl.Run();
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Arguments that are not boxed bools, including omitted COM arguments, fall back to
        /// useValues true and withSubRows false, so by default every row is written flat, without
        /// nested children.
        /// </summary>
        public override string GetXml([Optional] object useValues, [Optional] object withSubRows)
        {
            try
            {
                bool gil_ = true;
                bool wsr_ = false;

                if (useValues is bool)
                {
                    gil_ = (bool) useValues;
                }

                if (withSubRows is bool)
                {
                    wsr_ = (bool)withSubRows;
                }

                return TreeGridXMLLoader.GetGridXML(grid, gil_, wsr_);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        public void PasteRow(string id, string pid, bool after)
        {
            try
            {
                ((TreeGrid)grid).PasteRow(id, pid, after);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns -1 when no row has the id.
        /// </summary>
        public int GetLevel(string id)
        {
            try
            {
                TreeRow tr = ((TreeRow) grid.GetRow(id));
                return tr != null ? tr.Level : -1;
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        public string FindRowByLabel(string label)
        {
            try
            {
                return ((TreeGrid) grid).FindRowByLabel(label);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        #region Fire events for TreeCells
        /// <summary>
        /// Each Fire method raises its event only when a handler is attached. It suspends layout
        /// around the call, so layout changes a handler makes are applied together when layout
        /// resumes.
        /// </summary>
        internal void FireTreeGridClick(string arg0, string arg1, string arg2)
        {
            if (TreeGridClick != null)
            {
                SuspendLayout();
                TreeGridClick(arg0, arg1, arg2);
                ResumeLayout();
            }
        }
        internal void FireTreeGridOpenNode(string rowID)
        {
            if (TreeGridOpenNode != null)
            {
                SuspendLayout();
                TreeGridOpenNode(rowID);
                ResumeLayout();
            }
        }

        internal void FireTreeGridCloseNode(string rowID)
        {
            if (TreeGridCloseNode != null)
            {
                SuspendLayout();
                TreeGridCloseNode(rowID);
                ResumeLayout();
            }
        }
        #endregion
        #region New Expand/Collapse All  functions for Requirements module

        /// <summary>
        /// Expands every row not already expanded; DoExpandCollapseAll decides the order.
        /// </summary>
        public void ExpandAll()
        {
            try
            {
                DoExpandCollapseAll(true);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        public void CollapseAll()
        {
            try
            {
                DoExpandCollapseAll(false);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Takes all ids from the grid joined by semicolons and pushes each row whose Expanded
        /// state differs from the target, so only rows that need to change reach RowOpenClose. An
        /// empty id list does nothing.
        /// </summary>
        private void DoExpandCollapseAll(bool expand)
        {
            string all = grid.GetAllItemIds(";");
            if (all.Length > 0)
            {
                Stack stack = new Stack();
                TreeRow row = null;

                if (expand)
                {
                    // Pushing in reverse puts the first id on top, so rows are handled in list
                    // order. For ids a;b;c, all collapsed, a and b are opened with the false
                    // argument, and c comes last through the one-argument call.
                    string[] idst = all.Split(new Char[] { ';' });
                    for (int i = (idst.Length - 1); i >= 0; i--)
                    {
                        row = (TreeRow)grid.GetRow(idst[i]);
                        if (!row.Expanded)
                            stack.Push(row);
                    }
                }
                else
                {

                    // Pushing in list order puts the last id on top, so rows are closed from last
                    // to first. For a;b;c, all expanded, c and b get the false argument and a gets
                    // the one-argument call.
                    foreach (string s in all.Split(new Char[] { ';' })) // id
                    {
                        row = (TreeRow)grid.GetRow(s);
                        if (row.Expanded)
                            stack.Push(row);
                    }
                }
                // Every row but the last one popped is passed with false; only the final row uses
                // the one-argument overload of RowOpenClose.
                if (stack.Count > 0)
                {
                    while (stack.Count > 1)
                    {
                        ((TreeGrid)grid).RowOpenClose((TreeRow)stack.Pop(), false);
                    }
                    ((TreeGrid)grid).RowOpenClose((TreeRow)stack.Pop());
                }
            }
        }
        #endregion


        /// <summary>
        /// Disposes the drag timer only on an explicit dispose, and clears the field so the timer
        /// is not disposed twice; the base is called in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_expandNodeTimer != null)
                {
                    _expandNodeTimer.Dispose();
                    _expandNodeTimer = null;
                }
            }
            base.Dispose(disposing);
        }
    }

    // ================================= TreeGridXMLLoader =================
    internal class TreeGridXMLLoader : GridXMLLoader
    {
        /// <summary>
        /// Cursor for the row being read. AddRow places each new row under it and makes the new row
        /// the cursor, and the end of a tr element moves the cursor back to that row's parent.
        /// </summary>
        internal TreeRow root_row;
        /// <summary>
        /// Set from the table's EXPANDALL attribute in initGrid and read by initRow for each row
        /// processed afterwards.
        /// </summary>
        bool ExpandAll = false;

        internal TreeGridXMLLoader(TreeGridContainer c, String doc, TreeRow root_row)
            : base(c, doc)
        {
            this.root_row = root_row;
        }
        
        /// <summary>
        /// Replaces the container's grid with a tree grid built without headers, which the XML then
        /// fills.
        /// </summary>
        internal override void createGrid()
        {
			container.grid = new TreeGrid(container, null);
        }

		/// <summary>
		/// Example: for tr a holding tr b, followed by tr c, a is placed under the starting cursor
		/// and b under a. Closing b returns the cursor to a, and closing a moves it to a's
		/// i_parent, where c is then inserted.
		/// </summary>
		internal override Row AddRow(string id)
		{
			root_row = ((TreeGrid)container.grid).InsertNewChild(root_row, id);
			return root_row;
		}

		/// <summary>
		/// The base reads the common attributes first; the rest applies only when the current row
		/// is a TreeRow.
		/// </summary>
		internal override void initRow(Dictionary<string, string> attr)
        {
			base.initRow(attr);
			TreeRow row = cur_row as TreeRow;
			if (row == null) 
				return;

			string val;
			// TryGetValue leaves the string null when the attribute is missing, and SetIcons then
			// reuses ICON0 for the second icon when ICON1 is absent.
			attr.TryGetValue("ICON0",								out val);
			string val2;
			attr.TryGetValue("ICON1",								out val2);

			row.SetIcons(val, val2);

			// Either the row's own EXPANDED attribute or the table's EXPANDALL opens the row;
			// Status updates both the row flag and its tree cell.
			bool bExpanded = InitVariable("EXPANDED", attr);
			if (ExpandAll || bExpanded) row.Status = true;

        }

        protected override void initGrid(Dictionary<string, string> attr)
        {
            base.initGrid(attr);
            TreeGrid grid = container.grid as TreeGrid;
            if (grid == null) return;
            string val;
            // Reads up to four grid icons, ICON0 to ICON3, and registers each under its index as
            // the string key "0" to "3"; absent ones are skipped.
            for (int i = 0; i <= 3; i++)
            {
                if (attr.TryGetValue("ICON" + i, out val))
                    grid.AddIcon(val, i.ToString());
            }
            int iVal;
            // The tree-line setting changes only for a present, non-empty value that parses as an
            // int; otherwise the grid keeps its current setting.
            if (attr.TryGetValue("TREELINES", out val) && !String.IsNullOrEmpty(val) && Int32.TryParse(val, out iVal))
                grid.treelines = iVal;
            ExpandAll = InitVariable("EXPANDALL", attr);
        }

        // Returns string - XML value, which generate grid with rows.
        internal static String GetGridXML(Grid grid, bool useValues, bool getSubrows)
        {
            // With sub-rows, children nest as tr inside tr, which is the shape the loader's cursor
            // turns back into parent and child rows.
            StringBuilder sb = new StringBuilder();

            sb.Append("<table ");
            sb.Append(GetGridAttributesXML(grid));
            sb.Append(">");

			sb.Append(getGridHeadXML(grid,useValues));

            for (int i = 0; i < grid.rows.Count; i++)
            {
                // With sub-rows each top-level row writes its whole subtree, so the rows shown
                // under an open node are not written twice.
                if (!getSubrows || ((TreeRow)grid.rows[i]).i_parent == null)
                    sb.Append(GetRowXML((TreeRow)grid.rows[i], useValues, getSubrows));
            }

            sb.Append("</table>");

            return sb.ToString();
        }
        /// <summary>
        /// Writes one tr element holding its attributes, every cell in contents from index 0, one
        /// userdata element per user_datax entry with key and value escaped, and, with sub-rows,
        /// each child's tr element nested before the closing tag.
        /// </summary>
        internal static String GetRowXML(TreeRow row, bool useValues, bool getSubrows)
        {
            StringBuilder sb = new StringBuilder();
            String tagName = "tr";
            sb.Append("<");
            sb.Append(tagName);
            sb.Append(GetRowAttributesXML(row));
            sb.Append(">");

            for (int i = 0; i < row.contents.Count; i++)
			{
				// starts with 0, because of tree column
				sb.Append(getCellXML(row.cell(i), useValues));
			}

            if (row.user_datax != null)
            {
                // Keys and values are cast to string here, so user_datax must hold strings for
                // this to succeed.
                IEnumerator keyEnumerator = row.user_datax.Keys.GetEnumerator();
                while (keyEnumerator.MoveNext())
                {
                    String key = (String)keyEnumerator.Current;
                    sb.Append("<userdata key=\"");
                    sb.Append(escapeXML(key));
                    sb.Append("\" value=\"");
                    sb.Append(escapeXML((String)row.user_datax[key]));
                    sb.Append("\"/>");
                }
            }

            if (getSubrows)
            {
                // Walks the children through first-child and next-sibling links, recursing so the
                // whole subtree is written in sibling order.
                for (TreeRow child = row.i_child; child != null; child = child.i_next)
                {
                    sb.Append(GetRowXML(child, useValues, getSubrows));
                }
            }
            sb.Append("</" + tagName + ">");
            return sb.ToString();
        }

        /// <summary>
        /// Tag names are compared in lower case with the invariant culture, so TR and Table match
        /// too. The end of the table element finishes tree setup once all rows exist, and a tr end
        /// tag with no cursor changes nothing.
        /// </summary>
        public override void onEndTag(String name)
        {
            base.onEndTag(name);
            name = name.ToLower(CultureInfo.InvariantCulture);
            if (name.Equals("tr") && root_row != null)
            {
                root_row = root_row.i_parent;
            }
            else if (name.Equals("table"))
            {
				((TreeGrid)container.grid).InitializeTreeGrid();
            }
        }
    } // end of TreeGridXMLLoader

    //======================================================================
    //======================================================================
    //======================================================================
    internal class TreeRow : Row
    {
        /// <summary>
        /// Placement kinds for the constructor: CHILD appends the row as its parent's last child,
        /// and ONELEVEL inserts it directly after the given row as a sibling.
        /// </summary>
        internal const int CHILD=0;
        internal const int ONELEVEL=1;
        /// <summary>
        /// Tree links: parent, first and last child, and next and previous sibling. i_lastchild
        /// lets a CHILD insertion append without walking the sibling list.
        /// </summary>
        internal TreeRow i_parent;
        internal TreeRow i_child;
        internal TreeRow i_lastchild;
        internal TreeRow i_next;
        internal TreeRow i_prev;

        /// <summary>
        /// Write-only. Keeps the row's Expanded flag and its tree cell's expanded flag in step,
        /// which setting Expanded alone does not do.
        /// </summary>
        internal bool Status
        {
            set { 
				Expanded = value;
				cell0().expanded = value; 

            }
        }

        /// <summary>
        /// Setting a level renumbers the whole subtree: giving 2 to a row whose child has its own
        /// child sets them to 3 and 4. Both the row and its tree cell keep the value.
        /// </summary>
        internal int Level
        {
            get { 
				return level; 
			}
            set
            {
                level = value;
                cell0().level = value;

                for (TreeRow child = i_child; child != null; child = child.i_next)
                    child.Level = value + 1;
            }
        }

        /// <summary>
        /// Write-only; the value goes to the tree cell's type.
        /// </summary>
        internal int Type
        {
            set { 
				cell0().setType(value); 
			}
        }

		/// <summary>
		/// Check state lives in the tree cell; the row keeps no copy.
		/// </summary>
		internal bool Checked
        {
            get { return cell0().IsChecked(); }
            set { cell0().SetChecked(value); }
        }

        internal int CheckState
        {
            set { cell0().CheckState=value; }
        }

        private bool _expanded;
        internal bool Expanded
        {
            get
            {
                return _expanded;
            }
            set
            {
                _expanded = value;
            }
        }

        /// <summary>
        /// Read by OnDragOver, together with i_child, to decide whether the pointer resting on the
        /// row should open it.
        /// </summary>
        internal bool has_children;

		internal int level;
		internal string text;
		/// <summary>
		/// Count of cells already handed out by AddCell; it starts at 0.
		/// </summary>
		internal int	cell_added;

        /// <summary>
        /// The tree cell is placed in slot 0 before any linking. With a null parent, or a type
        /// other than CHILD or ONELEVEL, the row stays unlinked. The level is taken as given, not
        /// derived from the parent.
        /// </summary>
        internal TreeRow(String text, String action, string id,
            TreeRow parent, int type, Control gparent, int level)
            : base(gparent, id)
        {
            this.level = level;
            this.text = text;
            this.Action = action;
            contents[0] = new TreeCell(this, text, level);

            if (parent == null)
            {
                return;
            }
            if (type == CHILD)
            { //child
                i_parent = parent;
                if (parent.i_child == null)
                {
                    parent.i_child = this;
                    parent.i_lastchild = this;
                }
                else
                {
                    // Appended after the current last child, so children keep their insertion
                    // order.
                    TreeRow _tmp = parent.i_lastchild;
                    _tmp.i_next = this;
                    i_prev = _tmp;
                    parent.i_lastchild = this;
                }
            }
            if (type == ONELEVEL)
            { // =next
                // For ONELEVEL, parent is the sibling to insert after. When that sibling is the
                // last one, the new row becomes last and the shared parent's i_lastchild moves to
                // it.
                if (parent.i_next == null)
                {
                    parent.i_next = this;
                    i_parent = parent.i_parent;
                    i_prev = parent;
                    if (i_parent != null)
                    {
                        i_parent.i_lastchild = this;
                    }
                }
                else
                {
                    // Otherwise the row is spliced between parent and its old next sibling, and
                    // the last-child link stays as it is because the new row is not last. Example:
                    // inserting b after a in the siblings a, c gives a, b, c, with b.i_prev set to
                    // a and c.i_prev set to b.
                    i_next = parent.i_next;
                    parent.i_next = this;
                    i_prev = parent;
                    i_next.i_prev = this;
                    i_parent = parent.i_parent;
                }
            }
        }

        /// <summary>
        /// Returns the already created cells in order instead of making new ones; the first call
        /// yields the tree cell made in the constructor.
        /// </summary>
        internal override Cell AddCell()
        {
            return (Cell)contents[cell_added++];
        }

        internal void SetIcon(int i, String im)
        {
            cell0().setIcon(i, im);
        }

        /// <summary>
        /// A null second icon reuses the first, so one icon fills both slots.
        /// </summary>
        internal void SetIcons(String i1, String i2)
        {
            cell0().setIcon(0, i1);
            cell0().setIcon(1, (i2 == null) ? i1 : i2);
        }
        /// <summary>
        /// The cast relies on the constructor storing a TreeCell in slot 0.
        /// </summary>
        internal TreeCell cell0()
        {
            return (TreeCell)cell(0);
        }
    } // end of TreeRow

    //======================================================================
    /// <summary>
    /// This class is used to work with Rectangle object in ITreeGrid over COM.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    [Guid("DA4C1E89-720F-4d03-AF5B-B08ABB680079")]
    public class RectangleWrapper : IRectangleWrapperComIncoming
    {
        /// <summary>
        /// Rectangle is a struct, so the wrapper holds its own copy, and later changes to the
        /// source rectangle do not show through.
        /// </summary>
        private Rectangle rect;

        internal RectangleWrapper(Rectangle rect)
        {
            this.rect = rect;
        }

        /// <summary>
        /// X - coordinate of Rectangle.
        /// </summary>
        public int x
        {
            // Each getter returns one field of that copy, wrapped in the same logging as the rest
            // of the COM surface.
            get
            {
                try
                {
                    return rect.X;   
                }
                catch (Exception ex)
                {
                    UnhandledErrorHandler.HandleException(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Y - coordinate of Rectangle.
        /// </summary>
        public int y
        {
            get
            {
                try
                {
                    return rect.Y;   
                }
                catch (Exception ex)
                {
                    UnhandledErrorHandler.HandleException(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Width of Rectangle.
        /// </summary>
        public int width
        {
            get
            {
                try
                {
                    return rect.Width;   
                }
                catch (Exception ex)
                {
                    UnhandledErrorHandler.HandleException(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Height of Rectangle.
        /// </summary>
        public int height
        {
            get
            {
                try
                {
                    return rect.Height;   
                }
                catch (Exception ex)
                {
                    UnhandledErrorHandler.HandleException(ex);
                    throw;
                }
            }
        }
    }

    //======================================================================
    /// <summary>
    /// This class is used to work with KeyEventArgs object in ITreeGrid over COM.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    [Guid("C765B3CA-8FA1-49ad-842C-FF6AA6FED66F")]
    public class KeyEventArgsWrapper : IKeyEventArgsWrapperComIncoming
    {
        /// <summary>
        /// Holds the event args passed at construction; the members below read them on every call.
        /// </summary>
        private KeyEventArgs ev;

        internal KeyEventArgsWrapper(KeyEventArgs ev)
        {
            this.ev = ev;
        }

        /// <summary>
        /// Returns KeyCode of key.
        /// </summary>
        public int keyCode
        {
            // The COM-style properties call the method forms below, so both routes share the same
            // logging.
            get {
                try
                {
                    return (int)getKeyCode(); 
                }
                catch (Exception ex)
                {
                    UnhandledErrorHandler.HandleException(ex);
                    throw;
                }
            }
        }
        /// <summary>
        /// Test if Control key was pressed.
        /// </summary>
        public bool Control
        {
            get { 
                try
                {
                    return isControlDown(); 
                }
                catch (Exception ex)
                {
                    UnhandledErrorHandler.HandleException(ex);
                    throw;
                }
            }
        }
        /// <summary>
        /// Test if Shift key was pressed.
        /// </summary>
        public bool Shift
        {
            get {
                try
                {
                    return isShiftDown();
                }
                catch (Exception ex)
                {
                    UnhandledErrorHandler.HandleException(ex);
                    throw;
                }
            }
        }

        public int getKeyCode()
        {
            try
            {
                // KeyCode holds the key without modifier flags; Shift and Control are reported
                // separately.
                return (int) ev.KeyCode;
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        public bool isShiftDown()
        {
            try
            {
                return ev.Shift;
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        public bool isControlDown()
        {
            try
            {
                return ev.Control;
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }
    }

}

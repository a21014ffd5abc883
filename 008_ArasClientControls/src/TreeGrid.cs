/*
 * A grid whose rows form a tree of TreeRow objects linked through i_parent, i_child, i_lastchild,
 * i_prev and i_next; root is the first top-level row, and its siblings follow through i_next. The
 * flat rows list holds only the visible rows in pre-order. Structural edits rebuild it with
 * GetAllExpandedChildren, while expanding and collapsing patch it in place through insertRowsAt
 * and removeRowsAt. rowsDictionary maps each id to a queue of rows so that duplicate ids can
 * exist, and lookups return the oldest. Icons load asynchronously into icons, and open, close and
 * click events go out through the TreeGridContainer.
 */
using System;

using System.Collections;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Aras.Client.Controls;
using Aras.Client.Controls.Public;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Aras.Client.Controls.ImageLoader;
using Aras.Utils;

/// <summary>
/// Client TreeGrid
/// </summary>

namespace Aras.Client.Controls
{
    internal class TreeGrid : Grid
    {
        /// <summary>
        /// The first top-level row, or null for an empty tree; the other top-level rows hang off it
        /// through i_next.
        /// </summary>
        internal TreeRow root;

        //legacy switch
        internal bool save_mem = false;
        /// <summary>
        /// When set, FillGrid and RowOpenClose recompute parent boldness through BoldStatus.
        /// </summary>
        internal bool auto_bold_control = false;
        /// <summary>
        /// When false, every checkbox query returns false or an empty string, and SetChecked does
        /// nothing.
        /// </summary>
        internal bool chk_enable = false;

        internal bool hideRootLines = false;

        /// <summary>
        /// Rows with the same id queue up behind each other. GetRow peeks at the front, and removal
        /// always dequeues the front.
        /// </summary>
        internal Dictionary<string, Queue<TreeRow>> rowsDictionary = new Dictionary<string, Queue<TreeRow>>();
        /// <summary>
        /// Images keyed by icon ID and filled by IconImageLoader once loading finishes.
        /// </summary>
        internal Dictionary<string, Image> icons = new Dictionary<string, Image>();

        #region Constructor
        public TreeGrid(GridContainer container, string[] headers)
            : base(container, headers)
        {

        }
        #endregion Constructor

        /// <summary>
        /// Rebuilds the whole display. Each row's first cell gets a type from its place in the
        /// tree, then the visible rows are collected from root and the scroll size is recomputed.
        /// With exproot set, the first top-level row is marked expanded first.
        /// </summary>
        internal void FillGrid(TreeRow root, bool exproot)
        {
            if (root == null) return;

            if (exproot) root.Status = true;

            ArrayList v = new ArrayList();
            GetAllChildren(root, v);

            //Reset TreeCells
            for (int i = 0; i < v.Count; i++)
            {
                TreeRow row = (TreeRow)v[i];
                TreeCell cell0 = (TreeCell)row.contents[0];

                if (row.i_parent == null)
                {
                    if (row.i_child != null)
                    {
                        //Pre-Root
                        cell0.setType(3);
                    }
                    else
                    {
                        //Root
                        cell0.setType(0);
                    }
                }
                else
                {
                    //Child
                    if (row.i_child != null)
                    {
                        // Closed node with children
                        cell0.setType(1);
                    }
                    else
                    {
                        // Terminal node without children 
                        cell0.setType(2);
                    }
                }
                //RemoteCache Problems
                if (row.has_children)
                {
                    // A row flagged has_children always shows as type 1, even at top level, so a
                    // row whose children are not loaded yet can still be opened.
                    cell0.setType(1);
                }
            }

            //Fill Rows
            rows.Clear();
            GetAllExpandedChildren(root, rows);

            container.grid.SetAutoScrollMinSize();


            if (auto_bold_control)
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    // Each assignment runs the BoldStatus setter for one visible row.
                    BoldStatus = (TreeRow)rows[i];
                }
            }
        }

        /// <summary>
        /// Sets the scrollable area to the total column width by the header plus row heights.
        /// Nothing happens while painting is disabled.
        /// </summary>
        internal override void SetAutoScrollMinSize()
        {
            if (!PaintEnabled)
            {
                return;
            }
            int minWidth = 0;
            int minHeight = 0;

            if (VerticalScroll.Visible || HorizontalScroll.Visible)
            {
                AutoScrollMinSize = new System.Drawing.Size(HorizontalScroll.Visible ? int.MaxValue : 0,
                    VerticalScroll.Visible ? int.MaxValue : 0);
            }

            //count the width of all columns
            for (int column = 0; column < columns.Length; column++)
            {
                minWidth += columns[column].Width;
            }

            //count the height of the header
            minHeight += GetAllHeadersHeight();

            //count the height of all rows
            for (int row = 0; row < rows.Count; row++)
            {
                minHeight += ((Row)rows[row]).height;
            }

            int requiredWidth = 0;
            // A single-column tree sizes its column to the widest row content. For example,
            // content of 300 pixels with a 17-pixel scrollbar on a 250-pixel-wide grid gives a
            // column and min width of 317; content that fits gives a min width of Width - 17, with
            // the column filling the client area.
            if (col_num == 1 && rows.Count > 0)
            {
                //find the width of a content
                for (int row = 0; row < rows.Count; row++)
                {
                    int tmp = ((Row)rows[row]).GetWidth();
                    if (tmp > requiredWidth)
                        requiredWidth = tmp;
                }

                if (requiredWidth + SystemInformation.VerticalScrollBarWidth > Width)
                {
                    //the width of the column is equal or greater than the width of a content
                    minWidth = requiredWidth + SystemInformation.VerticalScrollBarWidth;
                    AutoScrollMinSize = new System.Drawing.Size(minWidth, minHeight);
                    columns[0].Width = minWidth;
                }
                else
                {
                    //the width of the column is the width of the grid minus width of the vertical scrollbar width
                    minWidth = Width - SystemInformation.VerticalScrollBarWidth;
                    AutoScrollMinSize = new System.Drawing.Size(minWidth, minHeight);
                    columns[0].Width = this.ClientRectangle.Width;
                }
            }
            else
            {
                AutoScrollMinSize = new System.Drawing.Size(minWidth, minHeight);
            }

            Refresh();
        }

        internal int treelines = 1;

        #region Methods
        /// <summary>
        /// Initializes all rows of TreeGrid
        /// </summary>
        internal void InitializeTreeGrid()
        {
            // Used after any relinking of rows; the root's expanded state is left as it is.
            FillGrid(root, false);
            Refresh();
        }
        /// <summary>
        /// Inserts (if possible) a new child row to the specified row of the TreeGrid
        /// </summary>
        /// <param name="p_row">the row to insert into</param>
        /// <param name="id">the ID of the new row</param>
        /// <returns>newly created row</returns>
        internal TreeRow InsertNewChild(TreeRow p_row, string id)
        {
            if (p_row == null)
            {
                // With no parent, the row becomes a new top-level row.
                return InsertRoot(id);
            }

            // The child's level is one below its parent's.
            TreeRow row = new TreeRow("", "", id, p_row, 0, this, p_row.Level + 1);
            AddRowToRowsDictionary(row);

            // The parent becomes expandable: type 1 when it has a parent itself, or type 3 when it
            // is top-level.
            if (p_row.i_parent != null)
            {
                //Child
                p_row.Type = 1;
            }
            else
            {
                //PreRoot
                p_row.Type = 3;
            }

            return row;
        }

        private void AddRowToRowsDictionary(TreeRow new_row)
        {
            Queue<TreeRow> queueRows;            
            // The first row for an id creates its queue. Later rows with the same id wait behind
            // it, so GetRow keeps returning the first.
            if(rowsDictionary.TryGetValue(new_row.row_id, out queueRows))
            {
                if (queueRows == null)
                {
                    queueRows = new Queue<TreeRow>();
                }
            }
            else
            {
                queueRows = new Queue<TreeRow>();
                rowsDictionary.Add(new_row.row_id, queueRows);
            }
            queueRows.Enqueue(new_row);
        }

        /// <summary>
        /// Inserst a new child into the specified parent row of the TreeGrid
        /// </summary>
        /// <param name="parent_id">the ID of the row to insert into</param>
        /// <param name="new_id">the ID of the new row</param>
        /// <param name="text">the value of the first cell</param>
        /// <param name="action">the action of the new row</param>
        /// <param name="icon0">the icon of the new row</param>
        /// <param name="icon1">the second icon of the new row</param>
        internal void InsertNewChild(string parent_id, string new_id, string text, string action, string icon0, string icon1)
        {
            //insert the new row
            TreeRow new_row = InsertNewChild((TreeRow)GetRow(parent_id), new_id);
            new_row.SetValues(parseParameter(text));
            new_row.Action = action;
            new_row.SetIcons(icon0, icon1);

            if (sortOnInsert)
            {
                SortRow(new_row);
            }

            //Fill Rows
            rows.Clear();
            // The visible list is rebuilt from root, but the repaint happens only while painting
            // is enabled.
            GetAllExpandedChildren(root, rows);

            SetAutoScrollMinSize();
            
            if(PaintEnabled)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Inserts a new node next to the specified node
        /// </summary>
        /// <param name="parent_id">the ID of the specified node</param>
        /// <param name="new_id">the ID of the new node</param>
        /// <param name="text">the value of the first cell</param>
        /// <param name="action">the action of the new row</param>
        /// <param name="icon0">the first icon of the new node</param>
        /// <param name="icon1">the second icon of the new node</param>
        internal void InsertNewNext(string parent_id, string new_id, string text, string action, string icon0, string icon1)
        {
            TreeRow new_row;
            TreeRow row0 = (TreeRow)GetRow(parent_id);

            // Nothing is inserted for an unknown id or for a top-level row.
            if (row0 == null) return;

            //Must be a child
            if (row0.i_parent == null) return;

            // A closed parent is opened and then closed again, and an open one is closed, so it is
            // always collapsed while the new sibling is linked. The final Expand puts the sibling
            // into the visible list, and the parent ends expanded.
            if (!row0.i_parent.Expanded)
            {
                Expand(row0.i_parent, true);
            }

            Expand(row0.i_parent, false);

            // The new row gets the same level as the row it is placed next to.
            new_row = new TreeRow("", action, new_id, row0, 1, this, row0.Level);
            AddRowToRowsDictionary(new_row);
            new_row.SetValues(parseParameter(text));
            new_row.SetIcons(icon0, icon1);

            if (sortOnInsert)
            {
                SortRow(new_row);
            }

            Expand(row0.i_parent, true);

            Refresh();
        }

        internal void InsertRoot(string id, string text, string action, string icon0, string icon1)
        {
            // Appends a new top-level row after the last existing one, then fills its cells,
            // action and icons.
            TreeRow r = InsertRoot(id);
            r.SetValues(parseParameter(text));
            r.Action = action;
            r.SetIcons(icon0, icon1);

            if (sortOnInsert)
            {
                SortRow(r);
            }

            //Fill Rows
            rows.Clear();
            GetAllExpandedChildren(root, rows);

            SetAutoScrollMinSize();

            Refresh();
        }

        /// <summary>
        /// Inserts a row at the parent in the corresponding location
        /// and fills it with the appropriate data
        /// </summary>
        /// <param name="id">ID of the node</param>
        /// <returns>the newly created node</returns>
        internal TreeRow InsertRoot(string id)
        {
            TreeRow r;
            // The first row of an empty tree becomes root. Otherwise the top-level chain is walked
            // to its last row, which the new row is linked after.
            if (root == null)
            {
                r = new TreeRow("", "", id, null, 1, this, 0);
                AddRowToRowsDictionary(r);
                root = r;
            }
            else 
            {
                r = root;
                while (r.i_next != null)
                {
                    r = r.i_next;
                }
                r = new TreeRow("", "", id, r, 1, this, 0);
                AddRowToRowsDictionary(r);
            }

            r.Type = 0;

            return r;
        }

        /// <summary>
        /// Unlinks the row from its siblings and its parent (or from root), drops it and all its
        /// descendants from the selection and from rowsDictionary, then refreshes the visible rows.
        /// The affected parent is collapsed during the change and reopened afterwards if it was
        /// open.
        /// </summary>
        internal override void DeleteRow(Row row0)
        {
            TreeRow row = (TreeRow)row0;
            bool expanded_flag = false;

            if (row == null)
            {
                return;
            }

            TreeRow p = row.i_parent;
            TreeRow c = row.i_prev;

            if (p != null)
            {
                if (p.Expanded)
                {
                    Expand(p, false);
                    expanded_flag = true;
                }

                // If the deleted row was the last child, the previous sibling takes over; this is
                // null when it was the only child.
                if (p.i_lastchild == row)
                {
                    p.i_lastchild = c;
                }

                // If the deleted row was the first child, the parent's first child becomes the
                // next sibling.
                if (p.i_child == row)
                {
                    p.i_child = row.i_next;
                    if (row.i_next != null)
                    {
                        row.i_next.i_prev = c;
                    }
                }
                else
                {
                    c.i_next = row.i_next;
                    if (row.i_next != null)
                    {
                        row.i_next.i_prev = c;
                    }
                }

                // A non-top-level parent left with no children becomes a leaf (type 2); a
                // top-level parent keeps its type.
                if (p.i_child == null && p.i_parent != null)
                {
                    p.Type = 2;
                }

            }
            else
            {
                // Root's open state is remembered only when a row other than root is deleted.
                expanded_flag = row != root && root.Expanded;
                Expand(root, false);

                if (row == root)
                {
                    // Deleting root promotes the next top-level row, which is cleared of any
                    // previous or parent link.
                    root = row.i_next;
                    if (row.i_next != null)
                    {
                        row.i_next.i_prev = null;
                        row.i_next.i_parent = null;
                    }
                }
                else
                {
                    c.i_next = row.i_next;
                    if (row.i_next != null)
                    {
                        row.i_next.i_prev = c;
                    }
                }
            }

            //Import
            deleteFromSelectedList(row);

            RemoveRowFromRowsDictionary(row);
            if (row.i_child != null)
            {
                // Descendants leave the selection and the dictionary along with the row.
                DeleteAllChildren(row.i_child);
            }

            row = null;

            if (p != null)
            {
                if (expanded_flag)
                {
                    Expand(p, true);
                }
            }
            else
            {
                if (expanded_flag)
                {
                    // For a top-level deletion, the visible list is rebuilt from root instead of
                    // reopening a parent.
                    root.Status = true;
                }
                rows.Clear();
                GetAllExpandedChildren(root, rows);

            }
            Refresh();
        }

        private void RemoveRowFromRowsDictionary(TreeRow row)
        {
            Queue<TreeRow> q = null;
            // The front entry for the id is dequeued, and the key is dropped once its queue is
            // empty, or if it was already empty or null.
            if (rowsDictionary.TryGetValue(row.row_id, out q))
            {
                if (q != null && q.Count > 0)
                {
                    q.Dequeue();

                    if (q.Count == 0)
                    {
                        rowsDictionary.Remove(row.row_id);
                    }
                }
                else
                {
                    rowsDictionary.Remove(row.row_id);
                }
            }
        }

        /// <summary>
        /// Walks the sibling chain starting at row, depth first, and removes each row from the
        /// selection and the dictionary; the links themselves are left as they are.
        /// </summary>
        private void DeleteAllChildren(TreeRow row)
        {
            while (row != null)
            {
                //Selected List
                deleteFromSelectedList(row);

                RemoveRowFromRowsDictionary(row);

                if (row.i_child != null)
                {
                    DeleteAllChildren(row.i_child);
                }
                row = row.i_next;
            }
        }
        /// <summary>
        /// Marks collapsed ancestors as expanded, walking upward until it finds an already expanded
        /// ancestor or reaches top level, and returns that row. For example, with collapsed A &gt;
        /// B &gt; C and row C, both B and A become expanded and A is returned. row must not be
        /// null. The rows list is not updated here.
        /// </summary>
        internal TreeRow ExpandToFirstExpandedParent(TreeRow row)
        {
            TreeRow p = null;
            while (row != null)
            {
                p = row.i_parent;
                if (p == null || p.Expanded)
                {
                    break;
                }
                p.Expanded = true;
                row = p;
            }

            if (p == null)
            {
                row.Expanded = true;
                return row;
            }
            return p;
        }

        /// <summary>
        /// A pre-order walk of the sibling chain that descends only into expanded rows, which gives
        /// the display order. For example, expanded A (children A1, A2) and collapsed B (child B1)
        /// give A, A1, A2, B.
        /// </summary>
        private void GetAllExpandedChildren(TreeRow row, ArrayList v)
        {
            while (row != null)
            {
                v.Add(row);

                if (row.Expanded)
                {
                    GetAllExpandedChildren(row.i_child, v);
                }

                row = row.i_next;
            }
        }

        /// <summary>
        /// The same pre-order walk, but it descends into collapsed rows too; starting at root it
        /// covers the whole tree.
        /// </summary>
        internal void GetAllChildren(TreeRow row, ArrayList v)
        {
            while (row != null)
            {
                v.Add(row);

                GetAllChildren(row.i_child, v);

                row = row.i_next;
            }
        }

        /// <summary>
        /// Includes row itself but not its siblings. With all set it gathers the whole subtree;
        /// otherwise it gathers row and its direct children only.
        /// </summary>
        internal void GetChildren(TreeRow row, ArrayList v, bool all)
        {
            if (row == null) return;

            v.Add(row);

            row = row.i_child;
            while (row != null)
            {
                if (all)
                {
                    GetChildren(row, v, all);
                }
                else
                {
                    v.Add(row);
                }
                row = row.i_next;
            }
        }

        internal override Row GetRow(string id)
        {
            Queue<TreeRow> q = null;
            if (id == null)
            {
                return null;
            }
            // The header row and, when shown, the input row are found by id before the dictionary
            // is consulted.
            if (id.Equals("header_row"))
            {
                return HeaderRow;
            }
            if (show_input_row && InputRow != null && id.Equals(InputRow.row_id))
            {
                return InputRow;
            }

            if (rowsDictionary.TryGetValue(id, out q))
            {
                if (q != null && q.Count > 0)
                {
                    return q.Peek();
                }
                else
                    return null;
            }
            else
                return null;
        }

        public override string GetVisibleItemIDs(string delim)
        {
            StringBuilder sb = new StringBuilder();
            // Skips rows in the Delete state and rows whose parent is collapsed, and puts delim
            // before each id.
            for (int i = 0; i < rows.Count; i++)
            {
                TreeRow r = (TreeRow)rows[i]; if (RowState.Delete != r.State)
                {
                    if (r.i_parent == null || r.i_parent.Expanded)
                    {
                        sb.Append(delim);
                        sb.Append(r.row_id);
                    }
                }

            }
            // The first character is cut to drop the leading delimiter. For example, ",a,b"
            // becomes "a,b".
            return sb.Length == 0 ? "" : sb.ToString(1, sb.Length - 1);
        }

        internal string FindRowByLabel(string label)
        {
            if (label == null)
            {
                return null;
            }
            ArrayList v = new ArrayList();
            GetAllChildren(root, v);
            for (int i = 0; i < v.Count; i++)
            {
                TreeRow row = (TreeRow)v[i];
                // The first row in pre-order whose first cell text matches exactly, with case,
                // wins.
                if (label.Equals(row.cell0().CurrentValue))
                {
                    return row.row_id;
                }
            }
            return null;
        }

        internal override string GetAllItemIds(string separator)
        {
            ArrayList v = new ArrayList();
            GetAllChildren(root, v);

            int n = v.Count;
            int delLength = separator.Length;
            int itemLength = 32;
            // This only sizes the buffer up front, assuming about 32 characters per id. For
            // example, 3 rows with "," give 32 * 4 - 1 = 127.
            int length = itemLength * (n + delLength) - delLength;

            StringBuilder ids = new StringBuilder(length);

            for (int i = 0; i < n; i++)
            {
                ids.Append(((TreeRow)v[i]).row_id);
                if ((n - 1) != i)
                {
                    ids.Append(separator);
                }
            }

            return ids.ToString();
        }

        internal override bool IsItemExists(string id)
        {
            return GetRow(id) != null;
        }

        internal override void SortRowsBy(int c, bool ascending)
        {
            // Every sibling chain in the tree is sorted, then the visible list is rebuilt.
            QuickSort(root, c, ascending);
            rows.Clear();
            GetAllExpandedChildren(root, rows);
            Refresh();
        }

        internal void QuickSort(TreeRow row, int i, bool ascending)
        {
            QuickSort(row, i, ascending, true);
        }

        /// <summary>
        /// Collects the sibling chain starting at row; with nested set, each row's children are
        /// sorted first. The sort keys are computed per column type, qsortN or qsortS orders an
        /// index array, and the chain is relinked in that order.
        /// </summary>
        internal void QuickSort(TreeRow row, int i, bool ascending, bool nested)
        {
            if (row == null)
            {
                return;
            }
            ArrayList v = ArrayList.Synchronized(new ArrayList());

            while (row != null)
            {
                if (nested)
                {
                    QuickSort(row.i_child, i, ascending);
                }
                v.Add(row);
                row = row.i_next;
            }
            int n = v.Count;
            // With fewer than two siblings there is nothing to relink.
            if (n < 2)
            {
                return;
            }
            int[] indexes = new int[n];
            for (int idx = 0; idx < indexes.Length; idx++)
            {
                indexes[idx] = idx;
            }

            if (columns[i].isNumeric)
            {
                double[] values = new double[n];
                if (columns[i].inputFormat != null)
                {
                    for (int j = 0; j < values.Length; j++)
                    {
                        try
                        {
                            if (columns[i].inputLocale == null)
                            {
                                values[j] = Convert.ToDouble(((Cell)((Row)v[j]).contents[i]).GetValue());
                            }
                            else
                            {
                                values[j] = Convert.ToDouble(((Cell)((Row)v[j]).contents[i]).GetValue(), (IFormatProvider)columns[i].inputLocale);
                            }
                        }
                        catch (Exception)
                        {
                            // Numbers that fail to parse sort as 0.
                            values[j] = 0;
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < values.Length; j++)
                    {
                        try
                        {
                            values[j] = double.Parse(((Cell)((Row)v[j]).contents[i]).GetValue());
                        }
                        catch (Exception)
                        {
                            values[j] = 0;
                        }
                    }
                }
                qsortN(indexes, values, ascending);
            }
            else if (columns[i].isDate)
            {
                double[] values = new double[n];
                for (int j = 0; j < values.Length; j++)
                {
                    try
                    {
                        string value = ((Cell)((Row)v[j]).contents[i]).GetValue();
                        if (!string.IsNullOrEmpty(columns[i].inputFormat))
                        {
                            values[j] = DateTime.ParseExact(value, columns[i].inputFormat, (IFormatProvider)columns[i].inputLocale).Ticks;
                        }
                        else if (columns[i].inputLocale == null)
                        {
                            values[j] = DateTime.Parse(value).Ticks;
                        }
                        else
                        {
                            values[j] = DateTime.Parse(value, (IFormatProvider)columns[i].inputLocale).Ticks;
                        }
                    }
                    catch (Exception)
                    {
                        // Dates that fail to parse sort as 0 ticks.
                        values[j] = 0;
                    }
                }
                qsortN(indexes, values, ascending);
            }
            else
            {
                string[] values = new string[n];
                for (int j = 0; j < values.Length; j++)
                {
                    values[j] = ((Cell)((Row)v[j]).contents[i]).GetValue();
                }
                qsortS(indexes, values, ascending);
            }

            // The middle rows get both neighbours from the sorted index order, then the two ends
            // are fixed. For example, n = 3 with order [2, 0, 1] gives v[2] first, v[0] in the
            // middle and v[1] last.
            for (int idx = 1; idx < n - 1; idx++)
            {
                row = (TreeRow)v[indexes[idx]];
                row.i_prev = (TreeRow)v[indexes[idx - 1]];
                row.i_next = (TreeRow)v[indexes[idx + 1]];
            }
            row = (TreeRow)v[indexes[0]];
            row.i_prev = null;
            row.i_next = (TreeRow)v[indexes[1]];
            row = (TreeRow)v[indexes[n - 1]];
            row.i_prev = (TreeRow)v[indexes[n - 2]];
            row.i_next = null;
            // All siblings share one parent, so the last row's parent gets the new first and last
            // child; a top-level chain updates root instead.
            row = row.i_parent;
            if (row != null)
            {
                row.i_child = (TreeRow)v[indexes[0]];
                row.i_lastchild = (TreeRow)v[indexes[n - 1]];
            }
            else
            {
                root = (TreeRow)v[indexes[0]];
            }
        }

        internal override void SortEx(int col)
        {
        }

        /// <summary>
        /// Re-sorts only the chain of siblings that holds row, not their children, and does nothing
        /// when no column is sorted.
        /// </summary>
        internal override void SortRow(Row row)
        {
            if (sorted == null)
            {
                return;
            }

            TreeRow r = (TreeRow)row;
            if (r.i_parent == null)
            {
                QuickSort(root, sorted.column, ascending, false);
            }
            else
            {
                QuickSort(r.i_parent.i_child, sorted.column, ascending, false);
            }
        }

        internal void RowOpenClose(TreeRow row, bool doRefresh)
        {
            ArrayList v = new ArrayList();
            if (!row.Expanded)
            {
                Cursor = Cursors.WaitCursor;
                try
                {
                    // Opening: the visible descendants are collected before Status is set, then
                    // inserted after the row's position in rows, with a wait cursor shown
                    // meanwhile.
                    GetAllExpandedChildren(row.i_child, v);
                    row.Status = true;
                    insertRowsAt(v, rows.LastIndexOf(row));
                }
                finally
                {
                    Cursor = Cursors.Default;
                }
                if (doRefresh)
                {
                    OnOpenNode(row.row_id);
                }
            }
            else
            {
                // Closing: exactly as many rows as are currently visible below the row are removed
                // after its position.
                GetAllExpandedChildren(row.i_child, v);
                row.Status = false;
                removeRowsAt(v.Count, rows.IndexOf(row));
                if (doRefresh)
                {
                    OnCloseNode(row.row_id);
                }
            }

            // The toggled row and all the rows just shown or hidden have their boldness
            // recomputed.
            if (auto_bold_control)
            {
                BoldStatus = row;
                for (int i = 0; i < v.Count; i++)
                {
                    BoldStatus = (TreeRow)v[i];
                }
            }
            if (is_editable)
            {
                TurnEditOff();
            }
        }

        internal void RowOpenClose(TreeRow row)
        {
            RowOpenClose(row, true);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // x and y are turned into content coordinates. Clicks on the header keep the raw y,
            // because the header does not scroll vertically.
            int x = e.X - AutoScrollPosition.X, y = 0;
            if (e.Y <= GetAllHeadersHeight())
            {
                y = e.Y;
            }
            else
            {
                y = e.Y - AutoScrollPosition.Y;
            }
            TreeRow row = (TreeRow)GetRowAt(y);
            if (e.Y > GetAllHeadersHeight() && ((row != null) && (GetColumnAt(x) == 0)))
            {                
                Point p = new Point(x, y);
                Point p2 = gridToCell(ref p);
                // In the tree column, a click on the open point toggles the row, and a click on
                // the checkbox refreshes it. Both return without raising a click event or calling
                // the base handler.
                if (row.i_child != null || row.has_children)
                {
                    if (row.cell0().isOpenPoint(ref p2))
                    {
                        RowOpenClose(row);
                        return;
                    }
                }
                if (row.cell0().isCheckBox(ref p2))
                {
                    row.refresh();
                    return;
                }
            }
            if (row != null)
            {
                string item_id = "";
                string act = "";
                string pos = "";
                // The click event receives the first three action parts, with empty strings for
                // missing ones. For example, an action of "id1,open,3" gives ("id1", "open", "3").
                if (row.action_params.Contains(0))
                {
                    item_id = (string)row.action_params[0];
                }
                if (row.action_params.Contains(1))
                {
                    act = (string)row.action_params[1];
                }
                if (row.action_params.Contains(2))
                {
                    pos = (string)row.action_params[2];
                }
                ((TreeGridContainer)container).FireTreeGridClick(item_id, act, pos);
            }
            base.OnMouseDown(e);
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            MouseEventArgs args = GetMouseEventArgs(e);
            if (args.Y > GetAllHeadersHeight())
            {
                int y = args.Y - AutoScrollPosition.Y, x = args.X - AutoScrollPosition.X;
                TreeRow row = (TreeRow)GetRowAt(y);
                Point p = new Point(x, y);
                Point p2 = gridToCell(ref p);
                if (row != null)
                {
                    if (row.i_child != null || row.has_children)
                    {
                        // A double click on the open point is ignored here, because OnMouseDown
                        // already toggles rows clicked there.
                        if (!row.cell0().isOpenPoint(ref p2))
                        {
                            RowOpenClose(row);
                        }
                    }
                }
            }
        }

        private void Expand(TreeRow row, bool flag)
        {
            // This is true when the row is already in the requested state, so nothing changes.
            if (row.Expanded && flag != false || !row.Expanded && !flag)
            {
                return;
            }

            ArrayList v = ArrayList.Synchronized(new ArrayList());
            GetAllExpandedChildren(row.i_child, v);

            // Opening sets Status before inserting the visible descendants after the row; closing
            // removes them first and then clears Status.
            if (flag)
            {
                row.Status = true;
                insertRowsAt(v, rows.IndexOf(row));
            }
            else
            {
                removeRowsAt(v.Count, rows.IndexOf(row));
                row.Status = false;
            }
        }

        internal virtual bool IsRowBold(string id)
        {
            TreeRow row = (TreeRow)GetRow(id);

            return row != null && row.IsRowBold();
        }

        internal virtual TreeRow BoldStatus
        {
            set
            {
                // Leaves and rows that are bold themselves are unchanged. An open parent is shown
                // in normal text, and a closed one turns bold when any descendant is bold, without
                // setting its own bold flag.
                if (value.i_child == null || value.IsRowBold())
                {
                    return;
                }

                if (value.Expanded)
                {
                    value.SetTextNormal();
                    return;
                }
                ArrayList v = new ArrayList(10);
                GetAllChildren(value.i_child, v);

                for (int i = 0; i < v.Count; i++)
                {
                    if (((TreeRow)v[i]).IsRowBold())
                    {
                        value.SetTextBold();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The aligns are stored and applied to every row in the tree, including hidden ones.
        /// </summary>
        internal override string[] HorAligns
        {
            set
            {
                hor_aligns = value;
                ArrayList v = new ArrayList(10);
                GetAllChildren(root, v);

                for (int i = 0; i < v.Count; i++)
                {
                    ((Row)v[i]).HorAligns = hor_aligns;
                }
                Refresh();
            }
        }

        internal override ArrayList DataRows
        {
            get
            {
                // A new list of every row in pre-order on each read.
                ArrayList v = ArrayList.Synchronized(new ArrayList(10));
                GetAllChildren(root, v);
                return v;
            }
        }

        internal virtual void SetRowIcons(string id, string icon1, string icon2)
        {
            //get the Row object
            TreeRow row = (TreeRow)GetRow(id);

            //sanity check
            if (row == null)
            {
                return;
            }

            //set icons
            row.SetIcons(icon1, icon2);

            //update the UI
            Refresh();
        }

        internal virtual bool IsChecked(string _id)
        {
            TreeRow r = (TreeRow)GetRow(_id);
            return chk_enable && r != null && r.Checked;
        }

        internal virtual string GetCheckedItemIds(string separator)
        {
            return GetCheckedItemIds(separator, root, true);
        }

        internal virtual string GetCheckedItemIds(string separator, string _parent, bool all)
        {
            return GetCheckedItemIds(separator, (TreeRow)GetRow(_parent), all);
        }

        /// <summary>
        /// With all set and the parent being root, the whole tree is searched; otherwise the search
        /// covers the parent plus its subtree or its direct children. Checked ids are joined with
        /// the separator between them, for example "b;d".
        /// </summary>
        internal virtual string GetCheckedItemIds(string separator, TreeRow _parent, bool all)
        {
            String result = "";
            int i = 0;
            if (!chk_enable || _parent == null)
            {
                return result;
            }
            ArrayList v = new ArrayList();
            if (all && _parent == root)
            {
                GetAllChildren(_parent, v);
            }
            else
            {
                GetChildren(_parent, v, all);
            }
            for (int q = 0; q < v.Count; q++)
            {
                TreeRow r = (TreeRow)v[q];
                if (r.Checked)
                {
                    result += (i++ == 0 ? "" : separator) + r.row_id;
                }
            }
            return result;
        }

        internal virtual void SetChecked(string _id, bool value)
        {
            SetChecked(_id, value, 0);
        }

        internal virtual void SetChecked(string _id, bool value, int _child)
        {
            TreeRow r = (TreeRow)GetRow(_id);
            if (!chk_enable || r == null)
            {
                return;
            }
            ArrayList v = ArrayList.Synchronized(new ArrayList(10));
            // _child selects the scope: 0 is the row only, 1 is the row and its whole subtree, 2
            // is the row and its direct children. Any other value changes nothing, but the grid
            // still repaints.
            if (_child == 0)
            {
                v.Add(r);
            }
            else if (_child == 1)
            {
                GetChildren(r, v, true);
            }
            else if (_child == 2)
            {
                GetChildren(r, v, false);
            }
            for (int i = 0; i < v.Count; i++) 
            { 
                ((TreeRow)v[i]).Checked = value;
            }
            Refresh();
        }


        /// <summary>
        /// This and the three lookups below return null for an unknown id or when the neighbour
        /// does not exist.
        /// </summary>
        internal virtual string GetParentId(string _id)
        {
            TreeRow r = (TreeRow)GetRow(_id);
            if (r != null)
            {
                r = r.i_parent;
            }
            return r != null ? r.row_id : null;
        }

        internal virtual string GetChildId(string _id)
        {
            TreeRow r = (TreeRow)GetRow(_id);
            if (r != null)
            {
                r = r.i_child;
            }
            return r != null ? r.row_id : null;
        }

        internal virtual string GetPrevId(string _id)
        {
            TreeRow r = (TreeRow)GetRow(_id);
            if (r != null)
            {
                r = r.i_prev;
            }
            return r != null ? r.row_id : null;
        }

        internal virtual string GetNextId(string _id)
        {
            TreeRow r = (TreeRow)GetRow(_id);
            if (r != null)
            {
                r = r.i_next;
            }
            return r != null ? r.row_id : null;
        }

        internal override void DoOpen(bool flag)
        {
            TreeRow row = (TreeRow)selected_row;
            // Toggles the selected row only when its state differs from flag and it has, or is
            // flagged to have, children.
            if (row != null && row.Expanded != flag && (row.i_child != null || row.has_children))
            {
                RowOpenClose(row);
            }
        }

        /// <summary>
        /// Counts the top-level chain; an empty tree gives 0.
        /// </summary>
        internal virtual int RootItemsCount
        {
            get
            {
                TreeRow row = root;
                int count = 0;
                while (row != null)
                {
                    row = row.i_next;
                    count++;
                }
                return count;
            }
        }

        internal virtual string RowHasChildren
        {
            set
            {
                TreeRow row = (TreeRow)GetRow(value);
                if (row != null)
                {
                    // Makes a row expandable before its children are loaded.
                    row.has_children = true;
                    row.cell0().setType(1);
                }
            }
        }

        internal void OpenItems(string[] v)
        {
            if (v == null)
            {
                return;
            }
            for (int i = 0; i < v.Length; i++)
            {
                TreeRow row = (TreeRow)GetRow(v[i]);
                // Only rows with children already linked are opened, and each one fires an open
                // event.
                if (row != null && !row.Expanded && row.i_child != null)
                {
                    RowOpenClose(row);
                }
            }
        }

        internal void OpenItem(string rowID)
        {
            TreeRow row = (TreeRow)GetRow(rowID);
            if (row != null && !row.Expanded && row.i_child != null)
            {
                RowOpenClose(row);
            }
        }

        internal void CloseItem(string rowID)
        {
            TreeRow row = (TreeRow)GetRow(rowID);
            if (row != null && row.Expanded && row.i_child != null)
            {
                RowOpenClose(row);
            }
        }

        internal string GetOpenedItems(String d)
        {
            // Ids of expanded rows in pre-order, descending only into expanded rows. For example,
            // ",A,A1" becomes "A,A1" once the leading character is removed.
            string result = GetOpenedItems(d, root);
            if (result.Length > 0)
            {
                result = result.Substring(1);
            }
            return result;
        }

        private string GetOpenedItems(String delimiter, TreeRow row)
        {
            StringBuilder result = new StringBuilder();
            while (row != null)
            {
                if (row.Expanded)
                {
                    result.Append(delimiter);
                    result.Append(row.row_id);
                    result.Append(GetOpenedItems(delimiter, row.i_child));
                }
                row = row.i_next;
            }
            return result.ToString();
        }

        internal int GetChildItemsCount(TreeRow r)
        {
            int n = 0;
            if (r != null)
            {
                r = r.i_child;
                while (r != null)
                {
                    r = r.i_next;
                    n++;
                }
            }
            return n;
        }

        internal string GetChildItemsId(TreeRow r, bool all, String separator)
        {
            string result = "";
            if (r != null)
            {
                r = r.i_child;
                while (r != null)
                {
                    // Each child is prefixed with the separator, and with all set the child's own
                    // subtree follows it. For example, A with children B (child C) and D gives
                    // ",B,C,D", trimmed to "B,C,D".
                    result += separator + r.row_id;
                    if (all)
                    {
                        string append = GetChildItemsId(r, all, separator);
                        if (append.Length > 0)
                            result += separator + append;
                    }
                    r = r.i_next;
                }
            }
            if (result.Length > 0)
            {
                result = result.Substring(separator.Length);
            }
            return result;
        }

        public override System.Collections.ObjectModel.ReadOnlyCollection<Row> GetVisibleItems()
        {
            List<Row> result = new List<Row>();
            for (int i = 0; i < rows.Count; i++)
            {
                TreeRow r = (TreeRow)rows[i];
                // Uses the same filter as GetVisibleItemIDs, but returns the rows themselves.
                if (RowState.Delete != r.State && (r.i_parent == null || r.i_parent.Expanded))
                {
                    result.Add(r);
                }
            }
            return new System.Collections.ObjectModel.ReadOnlyCollection<Row>(result);
        }

        internal override void Clear()
        {
            base.Clear();
            rowsDictionary.Clear();
            root = null;
            // Clear also drops the loaded icons; removeAllRows keeps them.
            icons.Clear();
        }

        internal override void removeAllRows()
        {
            base.removeAllRows();
            rowsDictionary.Clear();
            root = null;
        }

        internal void AddIcon(string im)
        {
            AddIcon(im, im);
        }

        internal void AddIcon(string im, string ID)
        {
            // Loading starts only for an ID not yet in icons, and the image appears once the
            // loader assigns it.
            if (ID != null && im != null && icons.ContainsKey(ID) == false)
            {
                new IconImageLoader(im, ID, this).LoadImages();
            }
        }
        #endregion

        #region reordering

        internal override void MoveRowUp(string id)
        {
            TreeRow r = (TreeRow)GetRow(id);
            // Swaps the row with its previous sibling by relinking the two rows and their outer
            // neighbours. Each old link is read before it is overwritten.
            if (r != null && r.i_prev != null)
            {
                if (r.i_next != null)
                {
                    r.i_next.i_prev = r.i_prev;
                }

                if (r.i_prev.i_prev != null)
                {
                    r.i_prev.i_prev.i_next = r;
                }

                r.i_prev.i_next = r.i_next;
                r.i_next = r.i_prev;
                r.i_prev = r.i_prev.i_prev;
                r.i_next.i_prev = r;

                // The row becomes the parent's first child, or root at top level, when it reaches
                // the front.
                if (r.i_prev == null)
                {
                    if (r.i_parent != null)
                    {
                        r.i_parent.i_child = r;
                    }
                    else
                    {
                        root = r;
                    }
                }

                // The row it passed becomes the parent's last child when it is now at the end;
                // top-level chains have no last-child link.
                if (r.i_next.i_next == null && r.i_parent != null)
                {
                    r.i_parent.i_lastchild = r.i_next;
                }

                InitializeTreeGrid();
            }
        }

        internal override void MoveRowDown(string id)
        {
            TreeRow r = (TreeRow)GetRow(id);
            // The mirror of MoveRowUp: the row swaps with its next sibling.
            if (r != null && r.i_next != null)
            {
                if (r.i_prev != null)
                {
                    r.i_prev.i_next = r.i_next;
                }

                if (r.i_next.i_next != null)
                {
                    r.i_next.i_next.i_prev = r;
                }

                r.i_next.i_prev = r.i_prev;
                r.i_prev = r.i_next;
                r.i_next = r.i_next.i_next;
                r.i_prev.i_next = r;

                if (r.i_prev.i_prev == null)
                {
                    if (r.i_parent != null)
                    {
                        r.i_parent.i_child = r.i_prev;
                    }
                    else
                    {
                        root = r.i_prev;
                    }
                }

                if (r.i_next == null && r.i_parent != null)
                {
                    r.i_parent.i_lastchild = r;
                }

                InitializeTreeGrid();
            }
        }

        internal void PasteRow(string id, string pid, bool after)
        {
            // Moves row id to sit just before or after row pid, taking over pid's parent and
            // level. Both rows must exist and differ.
            TreeRow row = (TreeRow)GetRow(id);
            TreeRow parentRow = (TreeRow)GetRow(pid);
            if (row == null || parentRow == null || row == parentRow)
            {
                return;
            }
            // A sole child leaves its parent childless, and the parent becomes type 0 at top level
            // or type 2 otherwise.
            if (row.i_prev == null && row.i_next == null && row.i_parent != null)
            {
                row.i_parent.has_children = false;
                row.i_parent.i_child = null;
                row.i_parent.i_lastchild = null;
                row.i_parent.cell0().setType(row.i_parent.i_parent == null ? 0 : 2);
            }
            else
            {
                // Otherwise the row is unlinked from its siblings, and the parent's first or last
                // child, or root, is fixed up as needed.
                if (row.i_prev != null)
                {
                    row.i_prev.i_next = row.i_next;
                }
                else if (row.i_parent != null)
                {
                    row.i_parent.i_child = row.i_next;
                }
                else
                {
                    root = row.i_next;
                }
                if (row.i_next != null)
                {
                    row.i_next.i_prev = row.i_prev;
                }
                else if (row.i_parent != null)
                {
                    row.i_parent.i_lastchild = row.i_prev;
                }
            }

            if (after)
            {
                // After: the row is linked between pid and pid's old next sibling, and becomes the
                // last child when pid was the last.
                row.i_next = parentRow.i_next;
                row.i_prev = parentRow;
                row.i_parent = parentRow.i_parent;
                if (parentRow.i_next != null)
                {
                    parentRow.i_next.i_prev = row;
                }
                else if (parentRow.i_parent != null)
                {
                    parentRow.i_parent.i_lastchild = row;
                }
                parentRow.i_next = row;
            }
            else
            {
                // Before: the row is linked between pid's old previous sibling and pid, and
                // becomes the first child or root when pid was first.
                row.i_prev = parentRow.i_prev;
                row.i_next = parentRow;
                row.i_parent = parentRow.i_parent;
                if (parentRow.i_prev != null)
                {
                    parentRow.i_prev.i_next = row;
                }
                else if (parentRow.i_parent != null)
                {
                    parentRow.i_parent.i_child = row;
                }
                else
                {
                    root = row;
                }
                parentRow.i_prev = row;
            }
            row.Level = parentRow.Level;
            InitializeTreeGrid();
        }

        internal void OnOpenNode(string rowID)
        {
            ((TreeGridContainer)container).FireTreeGridOpenNode(rowID);
        }

        internal void OnCloseNode(string rowID)
        {
            ((TreeGridContainer)container).FireTreeGridCloseNode(rowID);
        }

        #endregion

        internal override void InitData()
        {
            InitializeTreeGrid();
        }

        internal override void DeleteColumn(int index)
        {
            // Column 0 holds the tree cells, so a request to delete it is ignored.
            if (index == 0)
            {
                return;
            }
            base.DeleteColumn(index);
        }

    }
}

/*
 * A scrollable, owner-drawn table control. It is a Panel that holds a header row, an optional
 * input row and a list of data rows, paints them itself, and turns mouse, keyboard and scroll
 * input into selection, in-place editing, column resizing and reordering, sorting and
 * drag-and-drop. User actions are reported through the GridContainer given to the constructor, and
 * several of its Fire... calls return a bool that decides whether the grid goes on, such as
 * whether editing may end or whether the grid sorts itself. Row and column positions are worked
 * out on each call from the row heights, the column widths and the orderCol display order, and
 * SetAutoScrollMinSize turns those totals into the scrollable area. Selection lives in
 * selected_row, the selected_rows table and the selected and edit cells. Editing goes through
 * editCell and TurnEditOff, which show or hide the shared text box, combo box and multi-value list
 * that Initialize creates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Aras.Client.Controls.Public;
using System.Windows.Forms;

namespace Aras.Client.Controls
{

	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	public class Grid : System.Windows.Forms.Panel, IInvalidatingControl
	{
		/// <summary>
		/// Context menu shown on right-click. initMenu rebuilds its items, and each item's Name is
		/// sent back through FireGridMenuClick together with menu_r and menu_c.
		/// </summary>
		internal System.Windows.Forms.ContextMenuStrip contextMenu;
		/// <summary>
		/// Receives every Fire... notification. The constructor rejects null and subscribes to its
		/// Resize event, so column rescaling follows the container's size.
		/// </summary>
		internal GridContainer container;
		/// <summary>
		/// In-place text editor. Initialize creates it hidden, it is shown while a cell is edited,
		/// and TurnEditOff or HideWidgets hide it again.
		/// </summary>
		internal System.Windows.Forms.TextBox tf;
		/// <summary>
		/// In-place combo editor. Initialize creates it with handlers for index changes and for
		/// Enter/Escape.
		/// </summary>
		internal GridComboBox tfc;
		/// <summary>
		/// Multi-value list editor. Its PopupComboBox is the control actually shown, focused and
		/// hidden.
		/// </summary>
		internal MVList mvList = null;

		internal bool is_editable;
		internal bool is_coldraggable;
		internal bool is_redlinable;
		/// <summary>
		/// Display order: orderCol[position] is the data column shown at that position, and
		/// Column.Order holds the reverse mapping. setColumnOrder keeps both in step. Example:
		/// moving column 2 to the front of {0,1,2} gives {2,0,1}.
		/// </summary>
		internal int[] orderCol;
		/// <summary>
		/// When true, the selection is also kept in selected_rows, Shift extends a range and Ctrl
		/// toggles single rows.
		/// </summary>
		internal bool multiselect;
		internal bool draw_grid;
		internal bool thin_border;
		internal bool teoFlag;
		/// <summary>
		/// Re-entrancy guard for TurnEditOff. It is set while FireGridEditCell runs, so a nested
		/// TurnEditOff from the container's handler returns true at once.
		/// </summary>
		internal bool justify;
		internal bool headerFlat;
		internal bool zebra;
		/// <summary>
		/// When true, addRow moves each appended row into place with SortRow, using the current
		/// single-column sort.
		/// </summary>
		internal bool sortOnInsert;
		internal bool dataWasEditedByUser = false;

		/// <summary>
		/// Initial column widths as percentages of the control width, parsed by InitWidthsPerc.
		/// Initialize uses them only when initcw is null.
		/// </summary>
		internal int[] initcwperc;
		/// <summary>
		/// Initial column widths in pixels, parsed by InitWidths. Initialize prefers them over
		/// initcwperc, and OnResize rescales only when they are null.
		/// </summary>
		internal int[] initcw;
		internal string[] hor_aligns;
		/// <summary>
		/// Number of columns. The Header setter sets it, addColumn raises it and DeleteColumn
		/// lowers it. At zero, painting and row invalidation do nothing.
		/// </summary>
		internal int col_num;
		internal int cursor_type;
		/// <summary>
		/// How many rows the Shift+arrow end of the selection lies from selected_row, negative
		/// going up. setSelectedRow3 resets it to 0.
		/// </summary>
		internal int shiftSelectRowCount;
		/// <summary>
		/// Count of leading columns summed by FixedColWidth and skipped when scrollToColumn
		/// measures the scroll offset.
		/// </summary>
		internal int fixedCols;
		/// <summary>
		/// When true, clicks and menus find rows with GetRowAtEx, which maps rows covered by a row
		/// span to the spanning row, and cell selection is kept across clicks.
		/// </summary>
		internal bool use_rowspan;

		/// <summary>
		/// Win32 message ids handled in WndProc. The scroll messages end editing, and the
		/// context-menu message goes straight to DefWndProc when the menu has no items.
		/// </summary>
		private const int WM_HSCROLL = 0x0114;
		private const int WM_VSCROLL = 0x0115;
		private const int WM_CONTEXTMENU = 0x007b;

		/// <summary>
		/// Selected rows keyed by row_id, filled only in multiselect mode. selected_row is kept in
		/// it as the range anchor.
		/// </summary>
		internal System.Collections.Hashtable selected_rows = System.Collections.Hashtable.Synchronized(new System.Collections.Hashtable());
		internal System.Collections.Hashtable images = System.Collections.Hashtable.Synchronized(new System.Collections.Hashtable());

		/// <summary>
		/// Data rows in display order. The list reports each row's invalidation to
		/// OnChildInvalidated. Rows in RowState.Delete stay in the list and still take up height,
		/// but GetRow, GetRowAt and the selection code skip them.
		/// </summary>
		internal InvalidationArrayList<Row> rows;
		/// <summary>
		/// Per-column settings indexed by data column, not by display position. A hidden column has
		/// visible false and width 0.
		/// </summary>
		internal Column[] columns;
		/// <summary>
		/// Whether the header row is drawn. When false, GetHeaderHeight returns 0 and the data area
		/// starts at the top.
		/// </summary>
		internal bool show_hrow = true;
		internal bool vscroll_to0 = true;
		/// <summary>
		/// When false, showMenu returns without showing the context menu.
		/// </summary>
		internal bool popup_enabled = true;
		/// <summary>
		/// Starts at 1 and is raised or lowered as the input row is shown or removed.
		/// </summary>
		internal int hrowShift = 1;
		internal bool fillHeaderSpace = true;
		internal bool bg_invert = true;
		internal bool copyToClipboardAllowed = true;
		internal bool enableHtml = true;
		internal GridProperties props = new GridProperties();

        /// <summary>
        /// Scroll target set by MakeCellVisible. DoPaint applies it again after the paint has
        /// recomputed the scroll area, then resets it to Empty.
        /// </summary>
        internal System.Drawing.Point desiredAutoScrollPositionAfterOnPaint = System.Drawing.Point.Empty;

		/// <summary>
		/// Only the first character is used, as the split character in parseParameter.
		/// </summary>
		internal string par_delim = "$";
		internal string ext_delim = "|";
		/// <summary>
		/// row_id given to the input row. GetRow, editCell, editNextRow and the drag code compare
		/// ids against it.
		/// </summary>
		internal string input_row_id = "input_row";
		internal string input_row_bgcolor = "#E6E6E6";
		/// <summary>
		/// When true, Enter in an editor moves editing to the next column, as Tab does, instead of
		/// the next row.
		/// </summary>
		internal bool enterAsTab = true;
		internal bool is_sortable = true;
		internal bool is_colresizable = true;
		internal bool may_select_row = true;
		internal bool showCrosses = true;
		/// <summary>
		/// When false, painting, row and cell invalidation and SetAutoScrollMinSize do nothing.
		/// Bulk selection turns it off around its loop and repaints once at the end.
		/// </summary>
		private bool paintEnabled = true;

		/// <summary>
		/// Column under the last right-click, or -1. It is sent with FireGridMenuClick together
		/// with menu_r.
		/// </summary>
		internal int menu_c = -1;
        /// <summary>
        /// While true, the AutoScrollPosition property reads and writes only myAutoScrollPosition.
        /// TryToRestoreAutoScrollPosition uses this to run paints without moving the real scroll
        /// bars.
        /// </summary>
        private bool fakeAutoScrollPosition = false;
        /// <summary>
        /// Last known scroll position, kept in the getter's sign convention (non-positive offsets).
        /// The setter stores the negated argument to match what the base property returns.
        /// </summary>
        private System.Drawing.Point myAutoScrollPosition = System.Drawing.Point.Empty;
        internal int sb_width = 15; //scrollbar width
        /// <summary>
        /// Height of the strip drawn under the input row. It is counted in the header height
        /// whenever the input row is shown.
        /// </summary>
        internal int grayline_width = 4;

		/// <summary>
		/// Cleared each time TurnEditOff runs.
		/// </summary>
		internal string tfc_search = "";

		/// <summary>
		/// Data column whose right edge is being dragged, or -1. It is set on a header press and
		/// reset on mouse-up.
		/// </summary>
		internal int resizing_col = -1;
		internal int pressed_col = -1;
		/// <summary>
		/// Columns of the current sort, primary key first. sort resets it to one column, and SortEx
		/// appends further keys.
		/// </summary>
		internal System.Collections.Generic.List<int> sortCols = new System.Collections.Generic.List<int>();
		internal int lastDragColumn = -1;

		internal Aras.I18NUtils.I18NConverter converter2N = new Aras.I18NUtils.I18NConverter();

		/// <summary>
		/// TickCount of the previous single press. OnMouseDown compares it with
		/// SystemInformation.DoubleClickTime to raise OnDoubleClick for a quick second press on an
		/// already selected row.
		/// </summary>
		private int _previousClick = SystemInformation.DoubleClickTime;
		/// <summary>
		/// Next value returned by getUniqueId, so ids run "1", "2", ...
		/// </summary>
		private long uniqueId = 1L;

		/// <summary>
		/// Subscribers to IInvalidatingControl.OnInvalidate, called by FireOnInvalidate.
		/// </summary>
		private InvalidatingControl.InvalidateHandler invalidateHandlers;
		/// <summary>
		/// Set by SuspendInvalidation and cleared by ResumeInvalidation. Each call checks that the
		/// calls alternate.
		/// </summary>
		private bool suspended;
		private IInvalidatingControl parentContainer;

		private HeaderRow _hrow;

		/// <summary>
		/// The setter moves the invalidation subscription and the container link from the old
		/// header row to the new one, so only the current header reports to OnChildInvalidated.
		/// </summary>
		internal HeaderRow HeaderRow {
			get { return _hrow; }
			set {
				if(_hrow != null) {
					((IInvalidatingControl)_hrow).OnInvalidate -= OnChildInvalidated;
					((IInvalidatingControl)_hrow).Container = null;
				}

				_hrow = value;

				if(value != null) {
					((IInvalidatingControl)_hrow).OnInvalidate += OnChildInvalidated;
					((IInvalidatingControl)_hrow).Container = this;
				}
			}
		}

		/// <summary>
		/// Current row, and the anchor from which Shift ranges and Shift+arrow moves are measured.
		/// </summary>
		internal Row selected_row;
		private Cell selectedCell_var = null;
		internal Cell edit_cell_var = null;
		/// <summary>
		/// Last cell touched by a click, selection or edit. setExCell ignores null, so a press
		/// outside any cell keeps the previous value.
		/// </summary>
		internal Cell ex_cell;

		/// <summary>
		/// row_id under the last right-click, or null. It is sent with FireGridMenuClick.
		/// </summary>
		internal string menu_r;

		/// <summary>
		/// Combo lists stored by index. setComboList pads the list with null entries up to that
		/// index before storing.
		/// </summary>
		internal System.Collections.ArrayList comboList = null;
		internal System.Collections.ArrayList comboListValues = null;

		/// <summary>
		/// Whether Initialize has run since the last header or input-row change. DoPaint calls
		/// Initialize while it is false.
		/// </summary>
		private bool initialized = false;

		private Row _input_row;
		private Row _saved_input_row;

		internal bool show_input_row = false;

		/// <summary>
		/// Same hand-over as HeaderRow: only the current input row is subscribed to invalidation
		/// and linked to this grid.
		/// </summary>
		internal Row InputRow {
			get { return _input_row; }
			set {
				if(_input_row != null) {
					((IInvalidatingControl)_input_row).OnInvalidate -= OnChildInvalidated;
					((IInvalidatingControl)_input_row).Container = null;
				}

				_input_row = value;

				if(value != null) {
					((IInvalidatingControl)_input_row).OnInvalidate += OnChildInvalidated;
					((IInvalidatingControl)_input_row).Container = this;
				}
			}
		}

		/// <summary>
		/// Input row kept while ShowInputRow(false) hides it, so ShowInputRow(true) can bring back
		/// the same row with its contents. It is not subscribed to invalidation while saved.
		/// </summary>
		internal Row SavedInputRow {
			get { return _saved_input_row; }
			set { _saved_input_row = value; }
		}

        /// <summary>
        /// Three sources for DefaultRowHeight, in order: an explicit value, the height from the
        /// font set through FontStr, and the height from the constructor's default font.
        /// </summary>
        private int? _defaultRowHeight = null;
        private int? _rowHeightSetFromFont = null;
        private int? _rowHeightSetFromDefaultFont = null;
		/// <summary>
		/// True while the pointer is within 2 pixels of a resizable column's right edge in the
		/// header. OnMouseMove recomputes it on each move.
		/// </summary>
		internal bool resizing = false;
		internal bool ascending = false;

		internal int x_pos = 0;

		internal HeaderCell pressed = null;
		internal HeaderCell sorted = null;
        internal HeaderCell hcell1 = null;

		/// <summary>
		/// Set by the first left-button move, which reports drag code "0". Mouse-up reports "2"
		/// with the drop position and clears it.
		/// </summary>
		internal bool eventDragging = false;
		/// <summary>
		/// Set once the left button is pressed on a column edge, so later moves keep resizing even
		/// off the edge.
		/// </summary>
		internal bool eventResizing = false;
		/// <summary>
		/// Object passed to DoDragDrop when a row drag leaves the control; the container is passed
		/// when it is null. Mouse-up clears it.
		/// </summary>
		internal object userDragData = null;

		internal bool rowDragging = false; // true - начинается или происходит процесс перетаскивания, false - процесса перетаскивания нет
		/// <summary>
		/// Row id and column last reported to FireGridDrag. They are used to send move code "1"
		/// only when the target cell changes.
		/// </summary>
		internal string lastDragRow = null;
        internal string lastDragRowID = null;

		/// <summary>
		/// Re-entrancy guard for textValueChanged, which can set tf.Text and so raise TextChanged
		/// again.
		/// </summary>
		internal bool flag_tvc = false;

		/// <summary>
		/// Last press, in content coordinates (scroll offset removed). It is used to detect when a
		/// row drag or a header drag should start.
		/// </summary>
		private Point lastMouseDownPoint = new Point();

		public Grid(GridContainer container, string[] headers)
		{
			// The grid can't work without a container, since every notification and the resize
			// hook go through it.
			if(container == null)
			{
				throw new Exception("argument 'container' is null");
			}

			rows = new InvalidationArrayList<Row>((IInvalidatingControl)this, OnChildInvalidated, 10);
			this.container = container;

			// User painting with double buffering and all painting in WM_PAINT. ResizeRedraw is
			// off, so a resize does not invalidate the whole control by itself.
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			this.SetStyle(ControlStyles.Opaque | ControlStyles.ResizeRedraw, false);
			this.BackColor = props.bgColor;
			this.AutoScroll = true;
			this.Dock = DockStyle.Fill;
			this.Font = SystemFonts.IconTitleFont;
			// Fallback height for DefaultRowHeight. It is always set here, so DefaultRowHeight has
			// a value even when no other source is set.
			_rowHeightSetFromDefaultFont = GetRowHeightFromFont(this.Font);

			// The Header setter builds col_num, columns, orderCol and the header row from the
			// titles.
			this.Header = headers;
			// Column rescaling follows the container's Resize, not the grid's own OnResize
			// override.
			this.container.Resize += OnResize;

			// The grid starts with an empty ContextMenuStrip, so right-clicks do nothing visible
			// until initMenu adds items.
			var wrapper = new ContextMenuWrapper(null, null);
			wrapper.Menu = new ContextMenuStrip();
			contextMenu = wrapper.Menu;

			hcell1 = new HeaderCell(this.HeaderRow);
		}

		/// <summary>
		/// Routes a child's invalidation. RowInvalidateEventArgs names one cell, and only that cell
		/// is repainted, immediately if asked. Any other args repaint the sender's whole row. It
		/// returns true in both cases.
		/// </summary>
		internal bool OnChildInvalidated(object sender, EventArgs e)
		{
			RowInvalidateEventArgs args = e as RowInvalidateEventArgs;
			if(args == null)
			{
				InvalidateRow((Row)sender);
			}
			else
			{
				InvalidateCell(args.Cell, args.IsImmediateRepaint);
			}
			return true;
		}

		/// <summary>
		/// Disposes the context menu. While this grid is not yet disposed, it also calls
		/// ImageLoaderManager.Break with this grid before the base dispose.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(contextMenu != null && !contextMenu.IsDisposed)
			{
				contextMenu.Dispose();
			}
			if(!this.IsDisposed)
			{
				Aras.Client.Controls.ImageLoader.ImageLoaderManager.Break(this);
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// On container resize, rescales columns in proportion when no pixel widths were given
		/// (initcw null). Each column keeps its integer percent of the current total. The new unit
		/// is 1% of the grid width, less a scrollbar when rows exceed a page. Example: widths 100
		/// and 300 are 25% and 75%; at width 815 with no scrollbar the unit is 8.15, giving 203 and
		/// 611. No column goes below 10 pixels.
		/// </summary>
		private void OnResize(object sender, EventArgs e)
		{
			Size size = this.Size;
			int[] percents = new int[col_num];
			int width = getWidth();
			if(width > 0)
			{
				for(int i = 0; i < col_num; i++)
				{
					// Integer division truncates, so the percentages can add up to less than 100
					// and the columns shrink slightly on each rescale.
					percents[i] = columns[i].Width * 100 / width;
				}

				if(initcw == null)
				{
					// A vertical scrollbar is assumed when there are more rows than pageSize()+1,
					// and its width is taken off before dividing.
					double ccw = (size.Width - (rows.Count > (pageSize() + 1) ? sb_width : 0)) / (double)100;

					for(int i = 0; i < col_num; i++)
					{
						columns[i].Width = (int)(ccw * ((i < percents.Length) ? percents[i] : 10));
						if(columns[i].Width < 10)
						{
							columns[i].Width = 10;
						}
					}
					SetAutoScrollMinSize();
				}
			}
		}

		/// <summary>
		/// Row lookup that respects row spans in the column under x. x and y are content
		/// coordinates. When a cell spans n rows, the n-1 rows after it report the spanning row.
		/// Example: a cell in row 4 with rowspan 3 makes hits in rows 5 and 6 return row 4. It
		/// falls back to GetRowAt when x is on no column. Unlike GetRowAt, deleted rows are not
		/// skipped.
		/// </summary>
		internal Row GetRowAtEx(int x, int y)
		{
			int col = GetColumnAt(x);
			if(col == -1)
			{
				return GetRowAt(y);
			}

            int headerHeight = GetAllHeadersHeight();
            y -= headerHeight;

			if(y < 0)
			{
				return null;
			}

            // Bottom of the visible area in content coordinates: the scroll offset is
            // non-positive, so subtracting it adds the scrolled distance. The scan stops once the
            // summed height passes it.
            int visibleHeight = this.Size.Height - headerHeight - AutoScrollPosition.Y;
            int height = 0;

            int shift = 0;
            Row shiftedRow = null;
			for(int i = 0; i < rows.Count && height < visibleHeight; i++)
			{
				Row row = (Row)this.rows[i];

                if(i >= 0)
                {
                    if(y >= height && y <= height + row.height)
                    {
                        if(shift > 0)
                        {
                            row = shiftedRow;
                        }
                        return row;
                    }
                    else
                    {
                        height += row.height;
                    }
                }

                // The span is read only after the row missed, so it affects the rows that follow.
                // Each later row without a span uses up one step of the shift.
                int rowset = row.cell(col).rowspan;
                if(rowset > 1)
				{
                    shift = rowset - 1;
                    shiftedRow = row;
				}
                else if(shift > 0)
                {
                    shift--;
                }
			}

			return null;
		}

		/// <summary>
		/// Finds the row at content y by summing heights below the headers. Deleted rows take up
		/// height but are never returned. A y exactly on a boundary belongs to the upper row
		/// because of &lt;=. Returns null above the first row or below the last.
		/// </summary>
		internal Row GetRowAt(int y)
		{
			y -= GetAllHeadersHeight();

			int height = 0;

			for(int i = 0; i < rows.Count; i++) {
				Row r = (Row)this.rows[i];

				if (r.State == RowState.Delete) {
                    height += r.height;
				}
				else if(y >= height && y <= height + r.height)
				{
					return r;
				} else {
					height += r.height;
				}

			}

			return null;
		}

		/// <summary>
		/// Like GetRowAt, but a y inside the header band returns the input row (including its gray
		/// strip) when below the header row, else the header row. Example: header 20, input row 20,
		/// strip 4: y 30 gives the input row, y 10 the header.
		/// </summary>
		internal Row GetAnyRowAt(int y)
		{
			int height = GetAllHeadersHeight();
			if(y < height)
			{
				if(show_input_row && InputRow != null)
				{
					 height -= InputRow.height + grayline_width;
					if (y > height)
					{
						return InputRow;
					}
				}

				return this.HeaderRow; 
			}

			return GetRowAt(y);
		}

		/// <summary>
		/// Maps content x to a data column by walking columns in display order. Returns -1 on an
		/// exact column edge (the comparisons are strict) or past the last column. Example:
		/// orderCol {1,0} with widths columns[1]=80 and columns[0]=50: x 30 gives 1, x 100 gives 0,
		/// x 80 gives -1.
		/// </summary>
		internal int GetColumnAt(int x)
		{
			int width = 0;

            for (int curCol = 0; curCol < this.HeaderRow.contents.Count; curCol++) {
				int col = this.orderCol[curCol];
				int shift = 0;
				if(x > (width + shift) && x < (width + columns[col].Width + shift)) {
					return col;
				}
				width += columns[col].Width;
			}

			return -1;
		}

        #region Row deletion and edit mode

		internal void deleteSelectedItem()
		{
			DeleteRow(selected_row);
		}

		/// <summary>
		/// GetRow hides deleted rows, so a deleted row counts as not existing.
		/// </summary>
		internal virtual bool IsItemExists(string id)
		{
			return (GetRow(id) == null) ? false : true;
		}

        //deletes the specified row
		internal void deleteRow(string id)
		{
			DeleteRow(GetRow(id));
		}

        //deletes the specified row
		internal virtual void DeleteRow(Row row)
		{
			if(row == null)
			{
				return;
			}

			if(row.State == RowState.Delete)
			{
				return;
			}

			if(edit_cell != null && object.ReferenceEquals(edit_cell.row, row) && !TurnEditOff())
			{
				return;
			}

			deleteFromSelectedList(row);
			rows.Remove(row);

			if (is_redlinable)
			{
				container.FireGridChangeComplete(row, null);
			}
			else
			{
				this.Refresh();
			}
		}

		/// <summary>
		/// Ends in-place editing. For an editable cell the container is asked with FireGridEditCell
		/// code 2, and a false answer keeps the editor open, gives focus back to the visible editor
		/// when FocusRecover is set, and returns false. On success the cell leaves edit mode, the
		/// editors are hidden and the grid takes focus. Callers treat false as a veto and abandon
		/// their action.
		/// </summary>
		internal bool TurnEditOff(bool FocusRecover)
		{
			tfc_search = "";

			if(teoFlag == true)
			{
				return true;
			}

			if(edit_cell != null)
			{
				bool b = true;
				if(edit_cell.IsEditable())
				{
					teoFlag = true;
					try
					{
						b = container.FireGridEditCell(2, edit_cell.row.row_id, edit_cell.column);
					}
					finally
					{
						teoFlag = false;
					}
				}

				if(b == true)
				{
					// edit_cell is checked again because the container call ran in between.
					if(edit_cell != null) { edit_cell.setEdit(false); }
					edit_cell = null;
					if(tf != null && tf.Visible)
					{
						Ime.EmptyComposition(tf.Handle);
						tf.Hide();
					}
					if(tfc != null && tfc.Visible)
					{
						Ime.EmptyComposition(tfc.Handle);
						tfc.Hide();
					}
					if(mvList != null && mvList.PopupComboBox.Visible)
					{
						Ime.EmptyComposition(mvList.PopupComboBox.Handle);
						mvList.PopupComboBox.Hide();
					}
					this.Focus();
				}
				else
				{
					if(FocusRecover)
					{
						if(tf != null && tf.Visible)
						{
							tf.Focus();
						} else if(tfc != null && tfc.Visible)
						{
							tfc.Focus();
						} else if(mvList != null && mvList.PopupComboBox.Visible)
						{
							mvList.PopupComboBox.Focus();
						} else
						{
							this.Focus();
						}
					}
					return false;
				}
			}
			return true;
		}

		internal bool TurnEditOff()
		{
			return TurnEditOff(true);
		}

        #endregion

        #region Processing of mouse events (Mouse Down / Up / Move / Double Click)

		private void setExCell(Cell new_ex_cell)
		{
			if(new_ex_cell != null)
			{
				ex_cell = new_ex_cell;
			}
		}

		/// <summary>
		/// Handles every press. It converts to content coordinates and finds the row (span-aware
		/// when use_rowspan) and the cell, then branches. The right button ends editing, selects
		/// and opens the context menu. Presses in the header band either edit an input-row cell or
		/// press, resize or drag a header cell. Presses on data rows handle input helpers,
		/// checkboxes, editing, links and selection.
		/// </summary>
		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			if(!Focused)
			{
				Focus();
			}
			base.OnMouseDown(e);

			int x = e.X; //real x
			int y = e.Y; //real y

			// Content coordinates: AutoScrollPosition is non-positive, so subtracting it adds the
			// scrolled distance.
			int xx = x - AutoScrollPosition.X; //x for referring cell
			int yy = y - AutoScrollPosition.Y; //y for referring cell

			lastMouseDownPoint = new Point(xx, yy);

			Cell ex_cell1 = null;
			Row r = null;

			int col = GetColumnAt(xx);

			// Compared in client coordinates, since the header band does not scroll vertically.
			if(e.Y > GetAllHeadersHeight())
			{
				r = this.use_rowspan ? GetRowAtEx(xx, yy) : GetRowAt(yy);
				if(r != null)
				{
					ex_cell1 = cells(r.GetRowId(), col);
				}
			}

			// Captured before the selection changes, so the timing check at the end fires only for
			// a row that was already selected.
			bool is_selected = (r != null && r.selected);

			if(e.Button == System.Windows.Forms.MouseButtons.Right)
			{
				if(!TurnEditOff()) { return; }

				setExCell(ex_cell1);
				if(may_select_row && r != null && r.selected == false)
				{
					SetSelectedRow1(r);
				}

				if(use_rowspan && ex_cell1 != null)
				{
					SetSelectedCell(ex_cell1);
				}

				// No context menu over deleted rows; a press on empty space can still show one.
				if(r == null || r.State != RowState.Delete) {
					showMenu(e.X, e.Y);
				}

				return;
			}

			if(e.Y < GetAllHeadersHeight())
			{
				// Between the bottom of the header row and the bottom of the header band lies the
				// input row.
				if(show_input_row && e.Y > (show_hrow ? HeaderRow.height : 0))
				{
					if(col < 0) { return; }
					Deselect();
					setExCell(ex_cell1);
					Cell c = (Cell)InputRow.contents[col];

					// A press in the right-hand strip as wide as the cell's InputHelper goes to
					// FireGridInputHelperClick instead of opening the editor. Example: a cell 100
					// wide at client x 40 with a helper 16 wide reacts at x 124 to 139.
					if (c.InputHelperEnabled)
					{
						Rectangle rectangle = getCellClientBounds(c);
						int diffX = x - rectangle.X;
						int beginX = rectangle.Width - c.InputHelper.Width;
						if (rectangle.Contains(x, y) && (diffX >= beginX))
						{
							container.FireGridInputHelperClick(InputRow.GetRowId(), col);
							return;
						}
					}

					editCell(c);
					return;
				}

				x_pos = e.X - AutoScrollPosition.X;
				// The column containing the point 2 pixels to the left, which is the column whose
				// right edge was pressed when the press is on an edge.
				resizing_col = GetColumnAt(xx - 2);

				// A press on a column edge (col -1) or while the resize cursor is active presses
				// no header cell.
				if(col < 0 || resizing)
				{
					return;
				}

				HeaderCell hc = (HeaderCell)this.HeaderRow.contents[col];
				hc.pressed = true;
				this.Refresh();
				pressed = hc;
				pressed_col = col;

				if(is_coldraggable)
				{
					HeaderRow.BeginDrag(pressed_col, e.X);
				}

				x_pos = -AutoScrollPosition.X;
                for (int curCol = 0; curCol < col; curCol++) {
					x_pos += columns[orderCol[curCol]].Width;
				}

				return;
			}

			if(r != null)
			{
				if(is_editable)
				{
					if(col >= 0)
					{
						Point p = new Point(xx, yy);
						// Cell-relative coordinates, needed by the checkbox hit test.
						Point p1 = gridToCell(ref p);
						Cell c = (Cell)r.contents[col];

						if (c.InputHelperEnabled)
						{
							Rectangle rectangle = getCellClientBounds(c);
							int diffX = x - rectangle.X;
							int beginX = rectangle.Width - c.InputHelper.Width;
							if (rectangle.Contains(x, y) && (diffX >= beginX))
							{
								container.FireGridInputHelperClick(r.GetRowId(), col);
								return;
							}
						}

                        if (c.IsEditable())
						{
							// A press on a checkbox area ends editing, selects the row and reports
							// code 1, as textValueChanged does after each edit, instead of opening
							// an editor.
							if(c.isCheckBox(ref p1))
							{
								if(!TurnEditOff()) { return; }

								setExCell(ex_cell1);
								if(may_select_row && r.selected == false) { SetSelectedRow1(r); }
								r.refresh();
								container.FireGridEditCell(1, r.row_id, col);
								return;
							}
							// Only a press on the row that is already selected opens the editor;
							// the first press just selects the row.
							if(object.ReferenceEquals(r, selected_row) && !c.IsCheckbox())
							{
								editCell(c);
							}
						}
					}

					// Editing ends unless the press landed on the cell already being edited in the
					// selected row.
					if(!object.ReferenceEquals(r, selected_row) || col < 0 || !object.ReferenceEquals(edit_cell, ((Cell)r.contents[col])))
					{
						if(!TurnEditOff()) { return; }
					}
				}

				setExCell(ex_cell1);

				if(ex_cell1 != null && ex_cell1.link != null)
				{
					onLinkClick(ex_cell1.link);
				}

				if(may_select_row)
				{
					// Shift with multiselect extends a range from selected_row; otherwise Ctrl
					// decides whether the row is toggled or selected alone.
					bool multi = ((Control.ModifierKeys & Keys.Shift) == Keys.Shift);

					if(multiselect && multi && selected_row != null)
					{
						shiftSelect(r);
					}
					else
					{
						bool multiCtrl = ((Control.ModifierKeys & Keys.Control) == Keys.Control);
						setSelectedRow2(r, multiCtrl);
					}
				}
				else if(ex_cell != null) {
					Cell nextCell = ex_cell;
                    if (!object.ReferenceEquals(SelectedCell, nextCell)) {
						SetSelectedCell(nextCell);
					}
					else
					{
                        MakeCellVisible(SelectedCell);
                        this.editCell(SelectedCell);
					}
				}

                // The selected cell is reset before the click is reported, except in rowspan mode
                // where cell selection persists.
                onClick(r, col, !this.use_rowspan);
			}
			else
			{
				if(is_editable)
				{
					if(!TurnEditOff()) { return; }
				}
				setExCell(ex_cell1);
			}

			// e.Clicks is 2 for a system double click, which the base class raises itself. For
			// single presses the grid does its own timing.
			if(e.Clicks != 2)
			{
				int curTick = Environment.TickCount;
				if(curTick - _previousClick <= SystemInformation.DoubleClickTime)
				{
					if(is_selected) { OnDoubleClick(e); }
				}
				_previousClick = curTick;
			}
		}

		/// <summary>
		/// Selects the run of rows between the anchor selected_row and row, keeps the anchor
		/// selected and skips deleted rows. Painting is off during the loop, and one Refresh runs
		/// at the end. Example: anchor 2 and row 5 add rows 3 to 5; anchor 5 and row 2 add rows 2
		/// to 4.
		/// </summary>
		private void shiftSelect(Row row)
		{
			if(row.State == RowState.Delete)
			{
				return;
			}

			paintEnabled = false;
			try
			{
				// Clears the previous range but leaves the anchor selected and in the table.
				if(selected_rows.Count != 0)
				{
					IEnumerator it = selected_rows.Values.GetEnumerator();
					while(it.MoveNext())
					{
						Row oneRow = (Row)it.Current;
						if(oneRow != null && !object.ReferenceEquals(oneRow, selected_row))
						{
							oneRow.Select = false;
						}
					}
					selected_rows.Clear();
					selected_rows[selected_row.row_id] = selected_row;
				}

				int from = GetRowNumber(selected_row);
				int to = GetRowNumber(row);
				// For the anchor itself, the finally still repaints, but FireSelectionChange is
				// skipped.
				if(from == to)
				{
					return;
				}

				if(to > from)
				{
					from++;
				}
				else
				{
					int tmp = to;
					to = from - 1;
					from = tmp;
				}

				for(int i = from; i <= to; i++)
				{
					Row r = (Row)rows[i];
					if(r.State != RowState.Delete)
					{
						r.Select = true;
						selected_rows[r.row_id] = r;
					}
				}
			}
			finally
			{
				paintEnabled = true;
				this.Refresh();
			}

			container.FireSelectionChange();
		}

        /// <summary>
        /// Ends drag and resize state and reports a row drag's drop position with code "2". It
        /// completes a header press: when the button is released over the same sortable header
        /// cell, the column is sorted. Header drags end through EndDrag.
        /// </summary>
        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e) {
            base.OnMouseUp(e);
            this.eventResizing = false;
            this.rowDragging = false;
            this.userDragData = null;

            resizing_col = -1;

            if (eventDragging) {
                Row r = GetRowAt(e.Y - AutoScrollPosition.Y);
                string lastDragRow = (r == null) ? null : r.row_id;
                int lastDragCell = this.GetColumnAt(e.X - this.AutoScrollPosition.X);
                this.lastDragRow = lastDragRow;
                this.lastDragColumn = lastDragCell;
                container.FireGridDrag("2", lastDragRow, lastDragCell, new PointWrapper(new Point(e.X, e.Y)));
                eventDragging = false;
            }

            //HeaderRow
            if (show_hrow && pressed != null) {
                if (is_sortable && HeaderRow.dragging == false) {
                    int col = GetColumnAt(e.X - AutoScrollPosition.X);
                    if (col < 0)
                        return;
                    HeaderCell hc1 = (HeaderCell)this.HeaderRow.contents[col];
                    if (columns[col].sortable && object.ReferenceEquals(pressed, hc1)) {
                        bool multiCtrl = ((Control.ModifierKeys & Keys.Control) == Keys.Control);
                        // The container can take over sorting. When FireGridSort returns true,
                        // only the header indicators and sortCols are updated and the rows keep
                        // their order. Otherwise the grid sorts itself, and Ctrl adds the column
                        // as a further key through SortEx.
                        if (!container.FireGridSort(container.GetHeaderCol(col).ToLower(CultureInfo.InvariantCulture), hc1.ascending, col, multiCtrl)) {
                            if (multiCtrl) {
                                SortEx(col, !hc1.ascending);
                            }
                            else {
                                sort(col, !hc1.ascending);
                            }
                        } else {
                            for (int i = 0, len = sortCols.Count; i < len; i++) {
                                int ii = sortCols[i];
                                ((HeaderCell)this.HeaderRow.contents[ii]).sorted = false;
                            }
                            hc1.sorted = true;
                            ascending = !hc1.ascending;
                            hc1.ascending = !hc1.ascending;
                            sortCols.Clear();
                            sortCols.Add(col);
                        }
                    }
                }
                if (is_coldraggable) {
                    HeaderRow.EndDrag(e.X - AutoScrollPosition.X);
                }
                pressed.pressed = false;
                pressed = null;
                this.Refresh();
            }
        }

        /// <summary>
        /// Sets the cursor: resize arrows at header column edges and a hand over link cells. With
        /// the left button held, it starts or continues a row drag, reports drag moves to the
        /// container, resizes a column or drags a header cell.
        /// </summary>
        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e) {
            base.OnMouseMove(e);

            bool isRowLinkHovering = false;
            System.Windows.Forms.Cursor newMouseCursor = System.Windows.Forms.Cursors.SizeWE;

            resizing = false;

            //Change mouse cursor for params with 'link' event.
            if (show_hrow && (e.Y < HeaderRow.height || eventResizing)) {  // HeaderRow
                int mw = 0;
                int mx1 = e.X - AutoScrollPosition.X;
                if (is_colresizable && !eventDragging) {
                    for (int j = 0; j < this.HeaderRow.contents.Count; j++) {
                        if (j >= columns.Length)
                            break;
                        int jj = orderCol[j];
                        if (jj >= columns.Length)
                            break;
                        mw += columns[jj].Width;
                        int ws = 0;
                        if (Math.Abs(mx1 - mw - ws) <= 2 && columns[jj].resizable) {
                            isRowLinkHovering = true;
                            resizing = true;
                            if (e.Button == System.Windows.Forms.MouseButtons.Left) {
                                eventResizing = true;
                            }
                        }
                        //resize only current column if eventResizing occurs during resizing process
                        if (eventResizing && resizing_col > -1) {
                            resizing = true;
                        }
                    }
                }
            }
            else // row
            {
                // In the data area, finds the cell under the pointer with a 2-pixel margin from
                // column edges, for the hand cursor over link cells.
                Row currentRow = GetRowAt(e.Y - AutoScrollPosition.Y);
                Cell currentCell = null;
                int mX = (e.X - AutoScrollPosition.X);
                int mw = 0;
                if (currentRow != null) {
                    for (int j = 0; j < this.HeaderRow.contents.Count; j++) {
                        if (j >= columns.Length)
                            break;
                        int jj = orderCol[j];
                        if (jj >= columns.Length)
                            break;
                        int ws = 0;
                        if (mX > mw + 2 + ws && mX < mw + columns[jj].Width - 2 + ws) {
                            currentCell = (Cell)currentRow.contents[jj];
                            break;
                        }
                        mw += columns[jj].Width;
                    }
                }

                if (currentCell != null && currentCell.link != null) {
                    isRowLinkHovering = true;
                    newMouseCursor = Cursors.Hand;
                }
            }

            if (isRowLinkHovering) {
                this.Cursor = newMouseCursor;
            }
            else {
                this.Cursor = Cursors.Default;
            }

            // Everything below needs the left button held.
            if (e.Button != System.Windows.Forms.MouseButtons.Left) {
                this.rowDragging = false;
                return;
            }

            //Begin drag
            if (!this.rowDragging) //not in drag state, but MouseMove event should start drag
            {
                Row rw = GetRowAt(lastMouseDownPoint.Y);
                if (rw != null) {
                    // A row drag starts only once the pointer differs from the press point on both
                    // axes.
                    if (Math.Abs(lastMouseDownPoint.X - e.X) < 1 || Math.Abs(lastMouseDownPoint.Y - e.Y) < 1) {
                        return;
                    }

                    this.rowDragging = true;
                    string st = rw.row_id;
                    lastDragRowID = st;
                    container.FireGridDragStart(st, new PointWrapper(new Point(e.X, e.Y)));

                    // Once the pointer leaves the client rectangle, drag-and-drop starts with
                    // userDragData or the container as data. DoDragDrop returns only when the drop
                    // ends, so rowDragging is cleared afterwards. The input row is never dragged
                    // out.
                    if (st != null && !input_row_id.Equals(st)) {
                        var r = this.ClientRectangle;
                        if (!r.Contains(new Point(e.X, e.Y))) {
                            if (userDragData != null)
                                this.DoDragDrop(userDragData, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link | DragDropEffects.Scroll);
                            else
                                this.DoDragDrop(container, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link | DragDropEffects.Scroll);
                            this.rowDragging = false;
                        }
                    }
                }
            }
            else
            {
                if (lastDragRowID != null) {
                    if (!this.ClientRectangle.Contains(new Point(e.X, e.Y))) {
                        if (userDragData != null)
                            DoDragDrop(userDragData, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link | DragDropEffects.Scroll);
                        else
                            DoDragDrop(container, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link | DragDropEffects.Scroll);
                        rowDragging = false;
                    }
                }
            }

            //Continue drag
            if (!this.eventDragging && !this.eventResizing) {
                eventDragging = true;
                Row r = GetRowAt(e.Y - AutoScrollPosition.Y);
                string lastDragRow = (r == null) ? null : r.row_id;
                int lastDragCell = this.GetColumnAt(e.X - this.AutoScrollPosition.X);
                this.lastDragRow = lastDragRow;
                this.lastDragColumn = lastDragCell;
                Point p = new Point(e.X, e.Y);
                container.FireGridDrag("0", lastDragRow, lastDragCell, new PointWrapper(this.gridToCell(ref p)));
            }
            else {
                int currentColumn = this.GetColumnAt(e.X - this.AutoScrollPosition.X);
                Row currentRow = GetRowAt(e.Y - AutoScrollPosition.Y);
                string currentRowID = (currentRow == null) ? null : currentRow.row_id;
                // Two null ids count as the same row.
                bool rowChanged = !((lastDragRow == null && currentRowID == null) || (lastDragRow != null && lastDragRow.Equals(currentRowID)));
                if ((rowChanged || lastDragColumn != currentColumn) || currentColumn == -1) {
                    lastDragRow = currentRowID;
                    lastDragColumn = currentColumn;
                    container.FireGridDrag("1", currentRowID, currentColumn, new PointWrapper(new Point(e.X, e.Y)));
                }
            }

            if (!show_hrow) {
                return;
            }

            int mx = e.X - AutoScrollPosition.X;

            // aw is the client x of the resized column's left edge: the negative scroll offset
            // plus the widths of the columns before it in display order. The new width is the
            // distance to the pointer, with a floor of 10. Example: left edge at 120 and pointer
            // at 185 give width 65.
            if (resizing) {
                this.Cursor = Cursors.SizeWE;
                if (resizing_col < 0 || resizing_col >= columns.Length)
                    return;
                int aw = AutoScrollPosition.X;
                for (int j = 0; j < this.HeaderRow.contents.Count; j++) {
                    if (j >= columns.Length)
                        break;
                    int jj = orderCol[j];
                    if (jj >= columns.Length || resizing_col == jj)
                        break;
                    aw += columns[jj].Width;
                }
                int nw = Math.Abs(e.X - aw);
                if (nw <= 10) {
                    columns[resizing_col].Width = 10;
                    this.Refresh();
                    return;
                }
                columns[resizing_col].Width = nw;
                x_pos = mx;
                SetAutoScrollMinSize();
                this.Refresh();
                return;
            }

            //drag
            if ((HeaderRow.dragging == true) ||
                //drag start
                (is_coldraggable && (pressed != null) && (Math.Abs(e.X - lastMouseDownPoint.X) > 5))) {
                HeaderRow.dragging = true;
                HeaderRow.DragTo(mx);
                this.Refresh();
            }
        }

        /// <summary>
        /// A double click on a column edge fits that column to the widest preferred width of its
        /// header and all rows. In the data area it scrolls the cell into view and reports
        /// FireGridDoubleClick unless the row is deleted.
        /// </summary>
        protected override void OnDoubleClick(EventArgs e) {

            base.OnDoubleClick(e);

            // OnMouseDown's own timing calls this with MouseEventArgs, and the system may pass
            // plain EventArgs; GetMouseEventArgs covers both.
            System.Windows.Forms.MouseEventArgs me = GetMouseEventArgs(e);

            //HeaderRow
            if (show_hrow && resizing) {
                // A double click can arrive without a preceding press setting resizing_col, so the
                // column is found again from the pointer.
                if (resizing_col == -1) {
                    x_pos = (me.X - AutoScrollPosition.X);
                    resizing_col = GetColumnAt(x_pos - 2);
                }
                if (resizing_col > -1 && columns[resizing_col].resizable) {
                    int pw = 0;

                    // Starts from the header's preferred width, so the column is never narrower
                    // than its title.
                    columns[resizing_col].Width = ((Cell)this.HeaderRow.contents[resizing_col]).getPreferredWidth();

                    for (int i = 0; i < rows.Count; i++) {
                        Row r = (Row)rows[i];
                        pw = ((Cell)r.contents[resizing_col]).getPreferredWidth();
                        if (pw > columns[resizing_col].Width) {
                            columns[resizing_col].Width = pw;
                        }
                    }
                    SetAutoScrollMinSize();
                    Refresh();
                    return;
                }
            }
            else if (me.Y > GetAllHeadersHeight()) {
                int xx = (me.X - AutoScrollPosition.X);
                int yy = (me.Y - AutoScrollPosition.Y);

                Row r = use_rowspan ? GetRowAtEx(xx, yy) : this.GetRowAt(yy);
                if (r != null) {
                    int col = this.GetColumnAt(xx);
                    if (col >= 0) {
                        this.MakeCellVisible(r.cell(col));
                        if (r.State != RowState.Delete) {
                            container.FireGridDoubleClick(r.row_id, col);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// if event args has MouseEventArgs type - returns them, else compute and create new MouseEventArgs
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        internal System.Windows.Forms.MouseEventArgs GetMouseEventArgs(EventArgs e)
        {
            System.Windows.Forms.MouseEventArgs me = e as System.Windows.Forms.MouseEventArgs;
            if (me == null)
            {
                Point mousePosition = this.PointToClient(
                    new Point(
                        System.Windows.Forms.Control.MousePosition.X, System.Windows.Forms.Control.MousePosition.Y));
                // The synthesized args use the current cursor position and buttons, with a click
                // count of 2.
                me = new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.Control.MouseButtons, 2, mousePosition.X, mousePosition.Y, 0);
            }
            return me;
        }

        /// <summary>
        /// After a press on a row, optionally clears the selected cell and reports FireGridClick
        /// for live rows. Outside TreeGrid it then moves the selected cell into selected_row,
        /// keeping the previous selected cell's column or, when there is none, the clicked column.
        /// </summary>
        private void onClick(Row row, int col, bool resetSelectedCell)
        {
            if (row == null)
            {
                return;
            }

            if (resetSelectedCell)
            {
                SetSelectedCell(null);
            }

            if (row.State != RowState.Delete)
            {
                container.FireGridClick(row.GetRowId(), col);
            }

            if (!(this is TreeGrid))
            {
                int column = SelectedCell != null ? SelectedCell.column : col;
                if (selected_row != null)
                {
                    Cell cell = cells(selected_row.GetRowId(), column);
                    if (cell != null)
                    {
                        SetSelectedCell(cell);
                    }
                }
            }
        }

        #endregion

        internal bool IsAnyCellSelected() {
            return this.edit_cell != null || this.SelectedCell != null;
        }

		/// <summary>
		/// Forgets the selected row, edit cell and selected cell. The SelectedCell setter resets
		/// the previous cell's selection state as it is cleared.
		/// </summary>
		internal void ClearCellVariables()
		{
            selected_row = null;
			edit_cell = null;
			SelectedCell = null;
		}

		/// <summary>
		/// Ends editing, then replaces rows and selected_rows with new empty ones. The TurnEditOff
		/// result is not checked, so rows are cleared even if the container vetoes.
		/// </summary>
		internal void ClearRowAndCellVariables()
		{
			TurnEditOff();

			rows.Clear();
			rows = new InvalidationArrayList<Row>( (IInvalidatingControl)this, OnChildInvalidated, 10/*default initial capacity*/ );
			selected_row = null;
			selected_rows = new System.Collections.Hashtable();
			edit_cell = null;
			SelectedCell = null;
		}

		/// <summary>
		/// Resets to one blank column: Header = null produces a single column titled with a space.
		/// Sorting, initial widths, alignments and the input row are discarded. initialized is
		/// false, so the next paint runs Initialize again.
		/// </summary>
		internal virtual void Clear() 
		{
			this.ClearRowAndCellVariables();

			this.Header = null;
			this.hcell1 = new HeaderCell(this.HeaderRow);
			initcwperc = null;
			initcw = null;
			hor_aligns = null;
			initialized = false;
			resizing = false;
			pressed_col = -1;
			pressed = null;
			sorted = null;
			sortCols.Clear();
			InputRow = null;
			this.ex_cell = null;
		}

		internal static string getComponentInfo()
		{
			return "TreeTable C# Component v.1.0";
		}

		/// <summary>
		/// Setting rebuilds columns and orderCol for the new count through initHeader and creates a
		/// fresh HeaderRow. A null or empty array becomes one column with a single-space title.
		/// </summary>
		internal virtual string[] Header
		{
			get
			{
				return this.HeaderRow.GetValues();
			}
			set
			{
				if(value == null || value.Length == 0)
				{
					value = new string[1];
					value[0] = " ";
				}
				col_num = value.Length;
				initHeader();
				this.HeaderRow = new HeaderRow(this, value);
			}
		}

		/// <summary>
		/// Sum over data columns 0 to col_num-1; hidden columns add 0.
		/// </summary>
		internal int getWidth()
		{
			int w = 0;

			for(int i = 0; i < col_num; i++) {
				w += columns[i].Width;
			}
			return w;
		}

        /// <summary>
        /// Hides the base property so reads and writes can be redirected. While
        /// fakeAutoScrollPosition is set, or when either dimension is 32767 or more, only
        /// myAutoScrollPosition changes. As with the base, reads give non-positive offsets and
        /// writes take positive distances. Example: writing (0, 40) scrolls 40 down, and a later
        /// read gives (0, -40).
        /// </summary>
        public Point AutoScrollPosition
        {
            get
            {
                if (!fakeAutoScrollPosition && SizeIsValid())
                {
                    var result = base.AutoScrollPosition;
                    myAutoScrollPosition = result;
                    return result;
                }
                return myAutoScrollPosition;
            }
            set
            {
                myAutoScrollPosition = new Point(-value.X, -value.Y);
                if (fakeAutoScrollPosition)
                    return;
                if (!SizeIsValid())
                    return;
                base.AutoScrollPosition = value;
            }
        }

		internal virtual int FixedColWidth
		{
			get
			{
				int w = 0;

				// Sums the first fixedCols columns by data index, not display order.
				for(int i = 0; i < fixedCols; i++) {
					w += columns[i].Width;
				}
				return w;
			}
		}

		/// <summary>
		/// Setting the font also records a font-based row height. DefaultRowHeight prefers it over
		/// the constructor's default but not over an explicit value.
		/// </summary>
		internal string FontStr
		{
			get
			{
				return Cell.fontToStr(this.Font);
			}
			set
			{
				this.Font = Cell.Str2Font(value);
                _rowHeightSetFromFont = GetRowHeightFromFont(this.Font);
			}
		}

        /// <summary>
        /// Example: a font 13 pixels high gives rows 20 high.
        /// </summary>
        private static int GetRowHeightFromFont(Font font) {return font.Height + 7;}

        internal int DefaultRowHeight
        {
            get
            {
                if (_defaultRowHeight.HasValue)
                    return _defaultRowHeight.Value;
                if (_rowHeightSetFromFont.HasValue)
                    return _rowHeightSetFromFont.Value;
                return _rowHeightSetFromDefaultFont.Value;
            }
            set
            {
                _defaultRowHeight = value;
            }
        }

		/// <summary>
		/// Copy of the widths indexed by data column; Initialize passes it to isEmpty to see
		/// whether widths were ever set.
		/// </summary>
		internal virtual int[] ColWidths
		{
			get
			{
				int[] w = new int[columns.Length];
				for(int i = 0; i < columns.Length; i++)
				{
					w[i] = columns[i].Width;
				}
				return w;
			}
		}

		/// <summary>
		/// Fixed at 0 here; the property is virtual.
		/// </summary>
		internal virtual int FirstVisibleColumn
		{
			get
			{
				return 0;
			}
		}

		internal virtual int HShift
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// Counts deleted rows too.
		/// </summary>
		internal virtual int RowsNum
		{
			get
			{
				return rows.Count;
			}
		}

		internal virtual string SelectedID
		{
			get
			{
				// An empty string, not null, when no row is selected.
				string id = "";
				if(selected_row != null)
				{
					id = selected_row.row_id;
				}
				return id;
			}
		}

		/// <summary>
		/// Assigning the same cell again only refreshes ex_cell. For a new cell, the old one keeps
		/// a row-level highlight only if its row is selected and rows may be selected. The new cell
		/// is highlighted, repainted and scrolled into view; input-row cells get no highlight
		/// unless use_rowspan. FireGridSelectCell is raised for every non-null assignment, repeats
		/// included.
		/// </summary>
		private Cell SelectedCell
		{
			get
			{
				return this.selectedCell_var;
			}
			set
			{
				if(this.selectedCell_var == value) {
					ex_cell = value;
				}
				else {
					//remove lightness from selected cell and make it looked like simple element
					if(this.selectedCell_var != null) {
						bool canSelect = this.may_select_row && this.selectedCell_var.row.selected;
						this.selectedCell_var.setSelect(canSelect);
					}

					this.ex_cell = this.selectedCell_var = value;

					//press on inputCell (inputRow) need to highlight inputCell, but selected_row is inputRow regular
					if(value != null) {
						bool canSelect = this.use_rowspan || !object.ReferenceEquals(value.row, InputRow);
						value.setSelect(canSelect);
						value.Invalidate(!use_rowspan);
						this.MakeCellVisible(value);
					}
				}

				if(value != null){
					container.FireGridSelectCell(value);
				}
			}
		}

		/// <summary>
		/// Setting a non-null cell also records it in ex_cell.
		/// </summary>
		private Cell edit_cell
		{
			get
			{
				return this.edit_cell_var;
			}
			set
			{
				this.edit_cell_var = value;
				if(value != null) ex_cell = value;
			}
		}

		internal virtual string RowTextBold
		{
			set
			{
				// The value is a row id; unknown or deleted ids are ignored.
				Row r = GetRow(value);
				if(r == null) { return; }
				r.SetRowBold();
				Refresh();
			}
		}

		internal virtual string RowTextNormal
		{
			set
			{
				Row r = GetRow(value);
				if(r == null) { return; }
				r.SetRowNormal();
				Refresh();
			}
		}

		/// <summary>
		/// Parses entries like "25%" into percentages. Text from the first % on is dropped, and an
		/// unparsable entry becomes 10. Initialize reads the result.
		/// </summary>
		internal virtual string[] InitWidthsPerc
		{
			set
			{
				if(value == null || value.Length == 0)
				{
					return;
				}
				initcwperc = new int[value.Length];
				for(int i = 0; i < value.Length; i++)
				{
					string st = value[i];
					int n = st.IndexOf("%");
					if(n > -1)
					{
						st = st.Substring(0, n);
					}
					try
					{
						initcwperc[i] = int.Parse(st);
					}
					catch(Exception) { initcwperc[i] = 10; }
				}
			}
		}

		/// <summary>
		/// If the first entry contains %, the whole array is taken as percentages. Otherwise each
		/// entry is pixels, and an unparsable entry becomes 30. Example: {"100","x"} gives
		/// {100,30}.
		/// </summary>
		internal virtual string[] InitWidths
		{
			set
			{
				if(value == null || value.Length == 0)
				{
					return;
				}
				if(value[0] != null && value[0].IndexOf("%") > -1)
				{
					InitWidthsPerc = value;
					return;
				}
				initcw = new int[value.Length];
				for(int i = 0; i < value.Length; i++)
				{
					try
					{
						initcw[i] = int.Parse(value[i]);
					}
					catch(Exception) { initcw[i] = 30; }
				}
			}
		}

		internal virtual string[] HorAligns
		{
			get
			{
				return hor_aligns;
			}
			set
			{
				hor_aligns = value;
				// Pushes the alignments into every existing row.
				for(int i = 0; i < rows.Count; i++)
				{
					((Row)rows[i]).HorAligns = hor_aligns;
				}
			}
		}

		internal virtual string[] HeaderAligns
		{
			set
			{
				if(this.HeaderRow != null)
				{
					this.HeaderRow.HorAligns = value;
				}
			}
		}

		internal virtual int ColumnCount
		{
			get
			{
				return columns.Length;
			}
		}

        //height of the header
		private int GetHeaderHeight()
		{
			// Header row height, or 0 when hidden. A header row still at height 0 is given
			// DefaultRowHeight here, so reading the height also initializes it.
			int h = 0;
			if(show_hrow)
			{
                int height = DefaultRowHeight;
				if(this.HeaderRow != null)
				{
					if(this.HeaderRow.height == 0)
					{
                        this.HeaderRow.height = DefaultRowHeight;
					}
                    height = this.HeaderRow.height;
				}
				h += height;
			}
			return h;
		}

        //height of the header (including InputRow)
		internal int GetAllHeadersHeight()
		{
			// Header row plus, when shown, the input row and the gray strip below it. Example: 20
			// and 20 with a 4-pixel strip give 44. Row lookups, painting and scrolling use this as
			// the top of the data area.
			int h = this.GetHeaderHeight();
			if(show_input_row)
			{
                int height = DefaultRowHeight;
				if(InputRow != null)
				{
					if(InputRow.height == 0)
					{
                        InputRow.height = DefaultRowHeight;
					}
					height = InputRow.height;
				}
				h += height;
				h += grayline_width;

			}
			return h;
		}

        #region Drawing

		internal virtual bool PaintEnabled
		{
			get { return paintEnabled; }
			// Turning painting back on recomputes the scroll area, which also refreshes.
			set
			{
				paintEnabled = value;
				if(paintEnabled)
				{
					SetAutoScrollMinSize();
				}
			}
		}

		internal virtual System.Collections.ArrayList DataRows
		{
			// Returns the live rows list itself.
			get { return rows; }
		}

		/// <summary>
		/// Invalidates the client rectangle of one row: for the input row, its band including the
		/// gray strip; for a data row, its scrolled position. Positions are summed from row.height,
		/// while the invalidated height comes from GetHeight(true).
		/// </summary>
		internal void InvalidateRow(Row invalidRow)
		{
			if(!paintEnabled || col_num == 0)
			{
				return;
			}

			int top = 0;
			if(show_hrow && this.HeaderRow != null)
			{
				if(this.HeaderRow.height == 0)
				{
					this.HeaderRow.height = DefaultRowHeight;
				}
				top += this.HeaderRow.height;
			}

			if(show_input_row && InputRow != null)
			{
				if(object.ReferenceEquals(invalidRow, InputRow))
				{
					Rectangle inputRect = new Rectangle(0, top, this.ClientSize.Width, InputRow.height + grayline_width);
					this.Invalidate(inputRect);
					return;
				}
				top += InputRow.height;
				top += grayline_width;
			}

			if(rows == null)
			{
				return;
			}

			int y = top + AutoScrollPosition.Y;
			for(int i = 0; i < rows.Count; i++)
			{
				Row row = (Row)rows[i];
				if(row != null)
				{
					if(object.ReferenceEquals(invalidRow, row))
					{
						int rowHeight = row.GetHeight(true);
						Rectangle rowRect = new Rectangle(0, y, this.ClientSize.Width, rowHeight);
						this.Invalidate(rowRect);
						return;
					}
					y += row.height;
				}
			}
		}

		/// <summary>
		/// With immediateRepaint the cell is painted at once by calling OnPaint on a Graphics
		/// clipped to its bounds. Otherwise its bounds are only invalidated.
		/// </summary>
		internal void InvalidateCell(Cell cell, bool immediateRepaint)
		{
			if(!paintEnabled)
			{
				return;
			}

			if(cell == null)
			{
				return;
			}

			Rectangle bounds = getCellClientBounds(cell);
			if(immediateRepaint)
			{
				using(Graphics g = this.CreateGraphics())
				{
					using(PaintEventArgs pea = new PaintEventArgs(g, bounds))
					{
						g.SetClip(bounds);
						OnPaint(pea);
					}
				}
			}
			else
			{
				this.Invalidate(bounds);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			OnPaint(e, this.Size);
		}

		private void OnPaint(PaintEventArgs e, Size clientSize)
		{
			DoPaint(e, AutoScrollPosition, clientSize);
		}

		/// <summary>
		/// Paints rows first and headers last, so the headers cover rows scrolled beneath them.
		/// Scroll position and size are parameters so printing can paint the full content
		/// unscrolled. Rows are shifted only horizontally, since their y already includes the
		/// vertical offset. If a row's Draw reports a size change, or a scroll target is pending,
		/// the scroll area is recomputed and the part below the clip top is invalidated for another
		/// paint.
		/// </summary>
		public void DoPaint(PaintEventArgs e, Point autoScrollPosition, Size clientSize)
		{
			Graphics g = e.Graphics;
			TextRenderHelper renderHelper = new TextRenderHelper(g);

			if(!paintEnabled || col_num == 0)
			{
				return;
			}

			if(!initialized)
			{
				// Deferred setup on the first paint: input row, column widths and editors.
				Initialize(false);
			}

			int clientWidth = clientSize.Width;
			int clientHeight = clientSize.Height;
			int paintWidth = clientSize.Width;
			if(paintWidth <= 0)
			{
				return;
			}

			int gridWidth = getWidth();
			// Header and input rows are drawn no wider than the total column width.
			if(gridWidth < paintWidth)
			{
				paintWidth = gridWidth;
			}

			int headersHeight = GetAllHeadersHeight();
			int rowsAreaHeight = clientHeight - headersHeight;
			Rectangle clip = e.ClipRectangle;
			Rectangle rowRect;
			int height;
			bool sizeChanged = false;
			int y = autoScrollPosition.Y + headersHeight;

			if(rowsAreaHeight > 0 && clip.Bottom >= headersHeight)
			{
				// When the clip starts inside the header band, the row clip is cut to start at the
				// band's bottom so rows cannot overdraw headers. Example: clip y 10, height 100
				// with headers 44 becomes y 44, height 66.
				int clipShift = clip.Y - headersHeight;
				if(clipShift < 0)
				{
					Rectangle rowsClip = clip;
					rowsClip.Y = headersHeight;
					rowsClip.Height += clipShift;
					g.SetClip(rowsClip);
				}

				g.TranslateTransform(autoScrollPosition.X, 0f);
				for(int i = 0; i < rows.Count; i++)
				{
					// Stops past the clip bottom or past the visible data area.
					if(y > clip.Bottom || y - headersHeight >= rowsAreaHeight)
					{
						break;
					}

					Row row = (Row)rows[i];
					height = row.height;
					// Rows wholly above the data area are not drawn, but their height still moves
					// y on.
					if(y + row.GetHeight(true) >= headersHeight)
					{
						sizeChanged |= row.Draw(g, new Point(0, y), renderHelper);
					}
					y += height;
				}
				g.TranslateTransform(-autoScrollPosition.X, 0f);
				g.SetClip(clip);

				// The inner border marks the selected cell in editable grids when it is not being
				// edited. It is not drawn in rowspan mode or in TreeGrid.
				bool showCellBorder = is_editable && !use_rowspan && SelectedCell != null && !SelectedCell.is_edit && !(this is TreeGrid);
				if(showCellBorder)
				{
					SelectedCell.showInnerRectangleBorder(g);
				}
			}

			if(headersHeight > 0)
			{
				g.TranslateTransform(autoScrollPosition.X, 0f);
				int top = 0;
				if(show_hrow)
				{
					height = this.HeaderRow.height;
					rowRect = new Rectangle(0, top, paintWidth, height);
					if(!Rectangle.Intersect(rowRect, clip).IsEmpty)
					{
						sizeChanged |= this.HeaderRow.Draw(g, new Point(0, top), renderHelper);
						height = this.HeaderRow.height;
					}
					top += height;
				}

				if(show_input_row)
				{
					height = InputRow.height;
					rowRect = new Rectangle(0, top, paintWidth, height);
					if(!Rectangle.Intersect(rowRect, clip).IsEmpty)
					{
						sizeChanged |= InputRow.Draw(g, new Point(0, top), renderHelper);
						height = InputRow.height;
					}
					top += height;
					g.TranslateTransform(-autoScrollPosition.X, 0f);
					g.SetClip(clip);
					using(Brush brush = new SolidBrush(props.headerBgColor))
					{
						// The strip under the input row is filled after the horizontal shift is
						// undone. Its width is the total column width plus the negative scroll
						// offset.
						g.FillRectangle(brush, 0, top, autoScrollPosition.X + gridWidth, grayline_width);
					}
				}
				else
				{
					g.TranslateTransform(-autoScrollPosition.X, 0f);
				}
			}

			if(sizeChanged || !desiredAutoScrollPositionAfterOnPaint.IsEmpty)
			{
				SetAutoScrollMinSize();
				if(!desiredAutoScrollPositionAfterOnPaint.IsEmpty)
				{
					AutoScrollPosition = desiredAutoScrollPositionAfterOnPaint;
					desiredAutoScrollPositionAfterOnPaint = Point.Empty;
				}
				Rectangle invalidRect = new Rectangle(0, clip.Top, clientWidth, clientHeight - clip.Top);
				this.Invalidate(invalidRect);
			}
		}

		protected override void OnResize(EventArgs e)
		{
			// Resize handling is skipped at 32767 pixels or more in either dimension, the same
			// limit SizeIsValid applies to scroll positions.
			if(!SizeIsValid())
			{
				return;
			}
			base.OnResize(e);
		}

        //converts pixel x, y to related cell
        internal Point gridToCell(ref Point p) {
            // Converts content coordinates, in place and as the return value, into offsets within
            // a cell: x minus the left edge of its column in display order, y minus the headers
            // and the row's top. Example: widths {50,80}, headers 20, rows 20 high: (70,55)
            // becomes (20,15). A coordinate that matches no column or row keeps only the
            // subtractions made so far.
            int w = 0;
            for (int curCol = 0; curCol < this.columns.Length; curCol++) {
                int col = orderCol[curCol];
                int shift = 0;
                if (p.X > (w + shift) && p.X < (w + columns[col].Width + shift)) {
                    p.X -= w + shift;
                    break;
                }
                w += columns[col].Width;
            }

            p.Y -= GetAllHeadersHeight();

            int h = 0;
            for (int i = 0; i < this.rows.Count; i++) {
                Row r = (Row)rows[i];
                if (p.Y >= h && p.Y <= h + r.height) {
                    p.Y -= h;
                    break;
                }
                h += r.height;
            }

            return p;
        }

        /// <summary>
        /// Print state shared between BeginPrint and PrintPage for one print job.
        /// </summary>
        private int pagesToPrint;
        private int currentPage;
        private RectangleF printableArea;
        private Rectangle contentArea;
        private int pagesYCount;
        private int pagesXCount;

        /// <summary>
        /// Builds a PrintDocument wired to this grid's print handlers. The caller owns the result;
        /// the document is disposed here only if setup throws.
        /// </summary>
        internal PrintDocument GetPrintDocument(Aras.Printing.PageSettings pageSettings) {
            PrintDocument result = null;
            PrintDocument printDocument = new PrintDocument();
            try {
                printDocument.DefaultPageSettings = pageSettings;
                printDocument.PrinterSettings = pageSettings.PrinterSettings;
                printDocument.DocumentName = GetType().Name;
                printDocument.PrintPage += printDocument_PrintPage;
                printDocument.BeginPrint += printDocument_BeginPrint;
                result = printDocument;
                printDocument = null;
            }
            finally {
                if (printDocument != null) {
                    printDocument.Dispose();
                }
            }
            return result; 
        }

        /// <summary>
        /// Works out the content rectangle: the printable area rounded inward to whole units and
        /// shrunk by the margins. It then counts the pages across and down needed to cover
        /// AutoScrollMinSize. Example: content 800x1000 for a grid of 1900x2500 gives 3 across and
        /// 3 down, 9 pages.
        /// </summary>
        private void printDocument_BeginPrint(object sender, PrintEventArgs e) {
            pagesToPrint = 0;
            currentPage = 0;
            pagesYCount = 0;
            pagesXCount = 0;
            PrintDocument pd = (PrintDocument)sender;
            Aras.Printing.PageSettings pageSettings = (Aras.Printing.PageSettings)pd.DefaultPageSettings;
            var margins = pageSettings.Margins;
            printableArea = pageSettings.PrintableAreaI;
            contentArea = new Rectangle();

            contentArea.X = (int)Math.Ceiling(printableArea.X);
            contentArea.Y = (int)Math.Ceiling(printableArea.Y);
            contentArea.Width = (int)Math.Floor(printableArea.Right) - contentArea.X;
            contentArea.Height = (int)Math.Floor(printableArea.Bottom) - contentArea.Y;

            contentArea.X += margins.Left;
            contentArea.Y += margins.Top;
            contentArea.Width -= margins.Left + margins.Right;
            contentArea.Height -= margins.Top + margins.Bottom;

            if (contentArea.Height <= 0 || contentArea.Width <= 0) {
                throw new Exception("Print margins are too wide");
            }

            //get size of scrollable area
            Size size = AutoScrollMinSize;

            pagesYCount = (int)Math.Ceiling((float)size.Height / contentArea.Height);
            pagesXCount = (int)Math.Ceiling((float)size.Width / contentArea.Width);
            pagesToPrint = pagesYCount * pagesXCount;
        }

        /// <summary>
        /// Pages run across and then down. Page n maps to column ((n-1) mod across)+1 and row
        /// ((n-1) div across)+1, so with 3 across, page 3 is column 3 of row 1 and page 4 is column
        /// 1 of row 2. The grid is painted unscrolled at full content size, shifted so the page's
        /// slice lands in the content area.
        /// </summary>
        private void printDocument_PrintPage(object sender, PrintPageEventArgs e) {
            currentPage++;
            int xPageIndex = currentPage % pagesXCount;
            int yPageIndex = currentPage / pagesXCount + 1;
            if (xPageIndex == 0) {
                xPageIndex = pagesXCount;
                yPageIndex -= 1;
            }
           
            Graphics g = e.Graphics;

            g.SetClip(contentArea);
            g.TranslateTransform(contentArea.X, contentArea.Y);

            Rectangle clientRectangle = new Rectangle(
                new Point((xPageIndex - 1) * contentArea.Width, (yPageIndex - 1) * contentArea.Height), contentArea.Size);

            using (PaintEventArgs pea = new PaintEventArgs(g, clientRectangle)) {
                g.TranslateTransform(-clientRectangle.X, -clientRectangle.Y);
                DoPaint(pea, new Point(0,0), AutoScrollMinSize);
                g.TranslateTransform(clientRectangle.X, clientRectangle.Y);
                e.HasMorePages = currentPage < pagesToPrint;
            }
        }

        /// <summary>
        /// Content-coordinate bounds of a cell. Top is the headers plus the heights of earlier
        /// rows; the input row sits right under the header row. Left is the width of the columns
        /// before it in display order, and the size comes from the row. Returns Empty for a cell
        /// whose row is neither in rows nor the shown input row.
        /// </summary>
        private Rectangle GetRealCellBounds(Cell cell) {

           
            int rowIndex = GetRowNumber(cell.row);
            bool isInputCell = show_input_row && object.ReferenceEquals(InputRow, cell.row);
            if(rowIndex == -1 && !isInputCell) {
                return Rectangle.Empty;
            }

            int left = 0;
            int top = 0;
            if(isInputCell) {
                top = GetHeaderHeight();
            }
            else {
                top = GetAllHeadersHeight();
                for (int i = 0; i < rowIndex; i++) {
                    var currentRow = (Row)rows[i];
                    top += currentRow.height;
                }
            }

            for (int curCol = 0; curCol < this.columns.Length; curCol++) {
                int col = orderCol[curCol];
                if (col == cell.column) {
                    break;
                }

                left += columns[col].Width;
            }
            Size size = cell.row.GetCellSize(cell, rowIndex);
            return new Rectangle(left, top, size.Width, size.Height);
        }

        //converts real grid coordinates to client coordinates
        internal Rectangle getCellClientBounds(Cell cell) {
            // Input-row cells move only horizontally, since that row does not scroll vertically.
            var result = GetRealCellBounds(cell);
            var autoScrollPosition = AutoScrollPosition;
            bool isInputCell = show_input_row && object.ReferenceEquals(InputRow, cell.row);
            if (!isInputCell) {
                result.Offset(autoScrollPosition.X, autoScrollPosition.Y);
            }
            else {
                result.Offset(autoScrollPosition.X, 0);
            }
            return result;
        }

        internal void copyRowContent(string fromID, string toID) {
            Row r1 = GetRow(fromID);
            Row r2 = GetRow(toID);

            // Nothing happens when either id is unknown or deleted.
            if (r1 == null || r2 == null) { return; }

            r2.SetValues(r1.GetValues());
        }

        /// <summary>
        /// changes header value
        /// </summary>
        /// <param name="i">index (0,1 ...)</param>
        /// <param name="val">new header value</param>
        internal void setHeaderCol(int i, String val) {
            // Clearing initialized makes the next paint run Initialize again.
            if (this.HeaderRow != null && i < this.HeaderRow.contents.Count) {
                ((HeaderCell)this.HeaderRow.contents[i]).SetValue(val);
                initialized = false;
            }
        }

        internal string getHeaderCol(int i) {
            string result = null;
            if (this.HeaderRow != null && i < this.HeaderRow.contents.Count) {
                result = ((HeaderCell)this.HeaderRow.contents[i]).GetValue();
            }
            return result;
        }

        /// <summary>
        /// returns header index by value
        /// </summary>
        /// <param name="label">header name</param>
        /// <returns>-1 header index not found</returns>
        internal int getHeaderIndex(string label) {
            if (label != null && this.HeaderRow != null) {
                for (int i = 0; i < this.HeaderRow.contents.Count; i++) {
                    // Exact, case-sensitive match; the first matching column wins.
                    if (label == ((HeaderCell)this.HeaderRow.contents[i]).GetValue()) {
                        return i;
                    }
                }
            }
            return -1;
        }

        #endregion

        #region Grid operations

        /// <summary>
        /// Selects every row not in Delete state, once editing has ended (a veto cancels). The
        /// previous range is cleared first. selected_row becomes the last live row, and painting is
        /// off during the loop.
        /// </summary>
        internal void selectAll()
        {
            if (!TurnEditOff())
            {
                return;
            }

            paintEnabled = false;

            if (selected_rows.Count != 0)
            {
                IEnumerator it = selected_rows.Values.GetEnumerator();
                it.Reset();
                while (it.MoveNext())
                {
                    Row oneRow = (Row)it.Current;
                    if (oneRow != null && !object.ReferenceEquals(oneRow, selected_row))
                    {
                        oneRow.Select = false;
                    }
                }
                selected_rows.Clear();
                if (selected_row != null)
                {
                    selected_rows[selected_row.row_id] = selected_row;
                }
            }

            int count = rows.Count;
            int lastIndex = 0;
            for (int i = 0; i < count; i++)
            {
                Row r = (Row)rows[i];
                if (r.State != RowState.Delete)
                {
                    r.Select = true;
                    selected_rows[r.row_id] = r;
                    lastIndex = i;
                }
            }

            if (count > 0)
            {
                selected_row = (Row)rows[lastIndex];
            }

            paintEnabled = true;
            this.Refresh();
            container.FireSelectionChange();
        }

        /// <summary>
        /// set row as selected
        /// </summary>
        /// <param name="row">Row to select</param>
        internal void SetSelectedRow1(Row row) {
            // Plain single selection, with no Ctrl toggle.
            this.setSelectedRow2(row, false);
        }

        internal void setSelectedRow2(Row row, bool multi)
        {
            this.setSelectedRow3(row, multi, true);
        }

        /// <summary>
        /// Central row selection; null, deleted rows and grids that can't select rows are ignored.
        /// Clicking an already selected row does nothing unless a multi-row selection must shrink
        /// to it. Otherwise FireRowSelect runs first. Ctrl in multiselect then toggles the row in
        /// selected_rows, and a plain selection clears the others and selects this row alone.
        /// FireSelectionChange follows, and a plain selection scrolls the row into view.
        /// </summary>
        internal void setSelectedRow3(Row row, bool multi, bool show)
        {
            if (row == null || !may_select_row || row.State == RowState.Delete)
                return;

            string rowId = row.row_id;

            shiftSelectRowCount = 0;

            if(row.selected) {
                // Without multiselect, Ctrl on the selected row deselects it.
                if(multi && !multiselect) {
                    row.Select = false;
                    this.selected_row = null;
                    container.FireSelectionChange();
                    return;
                }
            }

            // Returns when the row is already selected and either multiselect is off or a plain
            // click meets fewer than two selected rows.
            if(row.selected && (!multiselect || (!multi && selected_rows.Count < 2)))
            {
                return;
            }

            container.FireRowSelect(rowId, multi);

            if(multiselect && (multi == true))
            {
                if(selected_rows.ContainsKey(rowId))
                {
                    selected_rows.Remove(rowId);

                    if(selected_row != null && selected_row.row_id.Equals(rowId))
                    {
                        selected_row = null;
                    }

                    row.Select = false;
                } else {
                    selected_rows[rowId] = row;
                    selected_row = row;
                    row.Select = true;
                }
            } else {
                if(!multiselect) {
                    if(selected_row != null) {
                        selected_row.Select = false;
                    }
                } else if(selected_rows.Count != 0) {
                    IEnumerator it = selected_rows.Values.GetEnumerator();
                    while(it.MoveNext())
                    {
                        Row oneRow = (Row)it.Current;

                        if(oneRow != null)
                        {
                            oneRow.Select = false;
                        }
                    }
                    selected_rows.Clear();
                }

                if(multiselect) { selected_rows[rowId] = row; }
                row.Select = true;
                selected_row = row;
            }

            container.FireSelectionChange();

            if(multi == false) { MakeRowVisible(row); }
        }

        /// <summary>
        /// Scrolls vertically so the row's first cell comes into view. A row above the data area is
        /// aligned to the header bottom, and a row below it is aligned to the client bottom.
        /// Example: headers 44, client 300, row top 290 and height 20: the view scrolls down by 10.
        /// </summary>
        private void MakeRowVisible(Row row)
        {
            int headerHeight = GetAllHeadersHeight();
            int clientHeight = this.ClientSize.Height;
            int visibleHeight = clientHeight - headerHeight;
            if (visibleHeight <= 0)
            {
                return;
            }

            Point autoScrollPosition = this.AutoScrollPosition;
            int newY = -autoScrollPosition.Y;
            int y = getCellClientBounds(row.cell(0)).Y;
            bool needPosChange = false;
            if(y < headerHeight)
            {
                newY += y - headerHeight;
                needPosChange = true;
            }
            else
            {
                int rowHeight = row.GetHeight(true);
                if(rowHeight > visibleHeight)
                {
                    newY -= y - headerHeight;
                    needPosChange = true;
                }
                else
                {
                    if(y + rowHeight > clientHeight)
                    {
                        newY += (y + rowHeight - clientHeight);
                        needPosChange = true;
                    }
                }
            }
            if(needPosChange)
            {
                this.Invalidate();
                this.AutoScrollPosition = new Point(-autoScrollPosition.X, newY);
            }
        }

        private bool SizeIsValid() {
            // Both dimensions must be below 32767 for the real scroll position to be read or
            // written.
            return this.Width < 32767 && this.Height < 32767;
        }

        /// <summary>
        /// checks that first cell of specified row is completely visible (clips with headers or with client rectangle)
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        private bool RowMustBeShiftedToBeVisible(Row row) {
            // Returns true only when the row, at full client width, lies entirely outside the data
            // area below the headers; a partly visible row counts as visible. It is also false
            // when there is no data area.
            Cell cell = (Cell)row.contents[0];
            if (cell == null)
               return false;
            Rectangle rect = getCellClientBounds(cell);
            Size clientSize = this.ClientSize;
            int headerHeight = GetAllHeadersHeight();
            int height = clientSize.Height - headerHeight;
            if (height <= 0)
            {
                return false;
            }
            rect.X = 0;
            rect.Height = row.GetHeight(true);
            rect.Width = clientSize.Width;
            var clientRect = new Rectangle(0, headerHeight, clientSize.Width, height);
            rect.Intersect(clientRect);
            return rect.IsEmpty;
        }

        /// <summary>
        /// Method that returns the id of the first completely visible row
        /// </summary>
        /// <returns></returns>
        internal string GetFirstCompletelyVisibleRowId()
        {
            int headerHeight = GetAllHeadersHeight();
            Point scrollPosition = AutoScrollPosition;
            // The probe point is one pixel inside the top-left of the data area, in content
            // coordinates.
            int client_x = -scrollPosition.X + 1;
            int client_y = headerHeight - scrollPosition.Y + 1;
            Row row = GetRowAtEx(client_x, client_y);
            if (row == null)
            {
                return null;
            }
            int column = GetColumnAt(client_x);
            if (column == -1)
            {
                return null;
            }
            Cell cell = (Cell) row.contents[column];
            if (cell == null)
            {
                return null;
            }
            Rectangle rect = getCellClientBounds(cell);
            // When the row's top is hidden under the headers but its bottom is on screen, the next
            // row is taken if there is one.
            if(rect.Top < headerHeight) //if cell top edge is clipped with headers
            {
                if (rect.Bottom < ClientSize.Height) //if cell bottom is visible
                {
                    int rowNumber = GetRowNumber(row);
                    if(rows.Count > rowNumber + 1)
                    {
                        row = (Row) rows[rowNumber + 1];
                        if(row == null)
                        {
                            return null;
                        }
                    }
                }
            }
            return row.GetRowId();
        }

        /// <summary>
        /// Method to remember and fix autoScrollPosition
        /// </summary>
        /// <param name="oldAutoScrollPosition"></param>
        /// <param name="firstVisibleRowId"></param>
        internal void TryToRestoreAutoScrollPosition(Point oldAutoScrollPosition, string firstVisibleRowId)
        {
            // Paints once off-screen into a 1x1 bitmap at zero scroll, with a clip as large as the
            // old view, so rows can settle their sizes. It then recomputes the scroll area and
            // restores the old position. If the remembered first row is now out of view, it
            // alternates MakeRowVisible and off-screen paints up to twice while the real scroll
            // bars stay still, then scrolls for real.
            var newPoint = new Point(-oldAutoScrollPosition.X, -oldAutoScrollPosition.Y);
            Size clSize = this.ClientSize;
            int width = newPoint.X + clSize.Width;
            int height = newPoint.Y + clSize.Height;
            var rect = new Rectangle(0, 0, width,  height);

            //fake paint to remember is there a change at auto scroll position or not
            using (var bitmap = new Bitmap(1, 1))
            {
                using (var g = Graphics.FromImage(bitmap))
                {
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
                    g.SetClip(rect);
                    using (PaintEventArgs paintEventArgs = new PaintEventArgs(g, rect))
                    {
                        this.fakeAutoScrollPosition = true;
                        // In fake mode this only resets myAutoScrollPosition.
                        this.AutoScrollPosition = new Point(0, 0);
                        this.OnPaint(paintEventArgs, new Size(width, height));
                        this.fakeAutoScrollPosition = false;
                    }
                }
            }

            SetAutoScrollMinSize();
            this.AutoScrollPosition = newPoint; //restore position

            Row row = this.GetRow(firstVisibleRowId);
            if (row == null)
            {
                return;
            }
            
            if (RowMustBeShiftedToBeVisible(row)) //if it so call OnPaint until row with firstVisibleRow becomes visible
            {
                int n = 2;
                this.fakeAutoScrollPosition = true;
                this.MakeRowVisible(row);
                rect = new Rectangle(0, 0, clSize.Width, clSize.Height);
                using (var bitmap = new Bitmap(1, 1))
                {
                    using (var g = Graphics.FromImage(bitmap))
                    {
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
                        using (PaintEventArgs paintEventArgs = new PaintEventArgs(g, rect))
                        {
                            for (int i = 0; i < n; i++) //we suppose that after n iterations it should occur
                            {
                                g.SetClip(rect);
                                this.OnPaint(paintEventArgs, clSize);
                                if (RowMustBeShiftedToBeVisible(row))
                                {
                                    this.MakeRowVisible(row);
                                    continue;
                                }
                                break;
                            }
                        }
                    }
                }
                this.fakeAutoScrollPosition = false;
                this.MakeRowVisible(row);
            }
        }

        /// <summary>
        /// Hides the three editors without going through TurnEditOff, so edit_cell stays set.
        /// </summary>
        internal void HideWidgets()
        {
            if(tf != null) { tf.Hide(); }
            if(tfc != null) { tfc.Hide(); }
            if (mvList != null) { mvList.PopupComboBox.Hide(); }
        }

        /* Gets a flag indicating whether the vertical scroll bar is visible. */
        public bool IsVScrollVisible
        {
            get { return VScroll; }
        }

        /* Gets a flag indicating whether the horizontal scroll bar is visible. */
        public bool IsHScrollVisible
        {
            get { return HScroll; }
        }

        #endregion

        #region Widgets

        /// <summary>
        /// Combo editor that records whether a key press changed its text or selection. In Unbound
        /// mode, an editable DropDown, it completes typed text with the first matching item and
        /// selects the completed tail.
        /// </summary>
        internal class GridComboBox : ArasComboBox
        {
            private int indexBeforeKeyDown;
            private string textBeforeKeyDown;
            private bool pIsChanged;

            internal GridComboBox()
            { DropDownStyle = ComboBoxStyle.DropDownList; }

            public bool isChanged
            {
                get { return pIsChanged; }
            }

            /// <summary>
            /// Unbound maps to the editable DropDown style and Bound to DropDownList. Setting the
            /// type resets isChanged.
            /// </summary>
            public ComboType ComboType
            {
                set
                {
                    pIsChanged = false;
                    if (value == ComboType.Unbound)
                    {
                        DropDownStyle = ComboBoxStyle.DropDown;
                    }
                    else
                    {
                        DropDownStyle = ComboBoxStyle.DropDownList;
                    }
                }
                get
                {
                    ComboType type = ComboType.Bound;
                    if (DropDownStyle == ComboBoxStyle.DropDown)
                    {
                        type = ComboType.Unbound;
                    }
                    return type;
                }
            }

            protected override void OnKeyDown(KeyEventArgs e)
            {
                indexBeforeKeyDown = SelectedIndex;
                textBeforeKeyDown = Text;
                base.OnKeyDown(e);
            }

            protected override void OnKeyUp(KeyEventArgs e)
            {
                base.OnKeyUp(e);
                String newStr = Text;
                int newIndex = SelectedIndex;
                // Compares text and index before and after the key.
                pIsChanged = !newStr.Equals(textBeforeKeyDown) || !newIndex.Equals(indexBeforeKeyDown);

                int keyValue = e.KeyValue;
                if (pIsChanged == true && ComboType.Unbound == ComboType)
                {
                    String editValue = Text;
                    if (!keyValue.Equals(38) && !keyValue.Equals(40) && !keyValue.Equals(8) && !keyValue.Equals(46))
                    {
                        int index;
                        // Example: typing "ab" with an item "abc" sets the text to "abc" and
                        // selects "c", so further typing replaces it.
                        index = editValue.Length > 0 ? FindString(editValue) : -1;
                        if (index > -1)
                        {
                            String itemText = (String)Items[index];
                            Text = itemText;
                            SelectedIndex = index;
                            Select(editValue.Length, itemText.Length - editValue.Length);
                        }
                        else
                        {
                            SelectedIndex = -1;
                        }
                    }
                }
            }

            protected override void OnVisibleChanged(EventArgs e)
            {
                base.OnVisibleChanged(e);
                if (Visible)
                { Focus(); }
            }
        }

        /// <summary>
        /// Multiline editor that takes focus and selects all its text when shown.
        /// </summary>
        private class GridTextBox : ArasTextBox
        {
            protected override void OnVisibleChanged(EventArgs e)
            {
                base.OnVisibleChanged(e);
                if (Visible)
                {
                    Focus();
                    SelectAll();
                }
            }

            protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
            {
                // The low 16 bits of WParam give the virtual key.
                int n = (int)msg.WParam;
                Keys virKey = (Keys)(n & 0xffff);

                if (virKey == Keys.Enter)
                {
                    int m = msg.Msg;
                    if (m == NativeMethods.WM_KEYDOWN ||
                        m == NativeMethods.WM_SYSKEYDOWN)
                    {
                        // Enter is routed to OnKeyDown, and so to the grid's editor key handler,
                        // instead of inserting a line. A system key-down inserts a newline unless
                        // a handler marked the key handled.
                        KeyEventArgs kevent = new KeyEventArgs((Keys)(n | (int)ModifierKeys));
                        OnKeyDown(kevent);

                        if (m == NativeMethods.WM_SYSKEYDOWN && !kevent.Handled)
                        {
                            SelectedText = System.Environment.NewLine;
                        }

                        return true;
                    }
                }
                return base.ProcessCmdKey(ref msg, keyData);
            }
        }

        /// <summary>
        /// TextChanged handler of tf. Text longer than the column's maxlen is replaced by the
        /// cell's current value cut to maxlen. Otherwise the text is stored in the cell, numeric
        /// cells getting a locale-parsed value when the text is a number. The change is reported
        /// with code 1 unless the row is deleted. Example: with maxlen 5, a sixth character puts
        /// back the five-character value.
        /// </summary>
        internal void textValueChanged(object event_sender, EventArgs e) {
            // Setting tf.Text below raises TextChanged again; this guard makes that nested call
            // return at once.
            if(flag_tvc) return;

            flag_tvc = true;
            try
            {
                if(edit_cell == null) return;
                string st = tf.Text;
                int maxlen = columns[edit_cell.column].maxlen;
                if(maxlen >= 0 && st.Length > maxlen) {
                    string oldText = edit_cell.CurrentValue;
                    if(oldText != null && oldText.Length > maxlen)
                    {
                        oldText = oldText.Substring(0, maxlen);
                    }
                    tf.Text = oldText;
                    return;
                }
                if (edit_cell.IsNumeric && InternalUtils.IsValueNumber(st, edit_cell.InputLocale == null ? "" : edit_cell.InputLocale.Name))
                {
                    string parsedValue = InternalUtils.ParseNumber(st, edit_cell.InputLocale, CultureInfo.InvariantCulture);
                    edit_cell.CurrentValue = parsedValue;
                }
                else
                {
                    edit_cell.CurrentValue = st;
                }
                if (edit_cell.row.State != RowState.Delete)
                {
                    container.FireGridEditCell(1, edit_cell.row.row_id, edit_cell.column);
                }
            }
            finally
            {
                flag_tvc = false;
            }
        }

        #endregion

        #region Cells operations

        internal void cellChanged() {
            Refresh();
        }

        internal void headerChanged() {
            Refresh();
        }

        /// <summary>
        /// s_act is not used; the call does nothing only when both s_init and v are null.
        /// </summary>
        internal void initMenu(string s_act, string s_init, String[] v) {
            if (s_init == null && v == null) {
                return;
            }

            this.initMenu(v);
        }

        /// <summary>
        /// Rebuilds the items from v and skips blank entries. Each item's Name equals its text, and
        /// its click goes to actionPerformed.
        /// </summary>
        internal void initMenu(String[] v) {

            if (this.contextMenu == null)
            {
                using (var contextMenu1 = new ContextMenuStrip()) {
                    var cm = new ContextMenuWrapper(contextMenu1, null);
                    this.contextMenu = cm.Menu;
                }
            }

            this.contextMenu.Items.Clear();

            if (v != null) {
                for (int i = 0; i < v.Length; i++) {
                    if (string.IsNullOrEmpty(v[i].Trim()))
                        continue;
                    var menuItem = contextMenu.Items.Add(v[i]);
                    menuItem.Name = v[i];
                    menuItem.Click += actionPerformed;
                }
            }
        }

        internal void actionPerformed(Object event_sender, EventArgs e) {
            ToolStripItem menuItem1 = (ToolStripItem)event_sender;
            // Reports the clicked item's Name with the row and column of the last right-click.
            container.FireGridMenuClick(menuItem1.Name, menu_r, menu_c);
        }

        internal string getUniqueId() {
            return Convert.ToString(uniqueId++);
        }

        /// <summary>
        /// Decides whether to show the context menu at client point (x,y). A missing menu or
        /// disabled popups stop it, and header presses need container.MenuInHeaderVar. The row
        /// under the point is recorded in menu_r and menu_c, and FireGridMenuInit can veto. A press
        /// on no row clears the menu items instead.
        /// </summary>
        private void showMenu(int x, int y) {
            if (contextMenu == null || !popup_enabled) {
                return;
            }

            bool inHeader = y < GetAllHeadersHeight();
            if (inHeader && !container.MenuInHeaderVar) {
                return;
            }

            Row r;
            if (inHeader) {
                r = GetAnyRowAt(y);
            }
            else {
                r = GetRowAtEx(x - AutoScrollPosition.X, y - AutoScrollPosition.Y);
            }

            menu_c = GetColumnAt(x - AutoScrollPosition.X);
            menu_r = (r == null) ? null : r.row_id;

            if (r != null) {
                PointWrapper point = new PointWrapper(new Point(x, y));
                bool showIt = container.FireGridMenuInit(menu_r, menu_c, point);
                if (!showIt || contextMenu.Items.Count == 0) {
                    return;
                }
                contextMenu.Show(this, new Point(x, y));
            }
            else {
                contextMenu.Items.Clear();
            }
        }

        internal bool imageUpdate(Image img, int infoflags, int x, int y, int width, int height) {
            // Any non-zero flag repaints the whole grid.
            if (infoflags != 0) Invalidate();
            return true;
        }

        /// <summary>
        /// Fits every column, as a double click on its edge does, to the widest preferred width of
        /// its header and rows.
        /// </summary>
        internal void stretchColumnWidths() {
            for (int j = 0; j < this.columns.Length; j++) {
                int pw = 0;

                columns[j].Width = ((Cell)this.HeaderRow.contents[j]).getPreferredWidth();

                for (int i = 0; i < rows.Count; i++) {
                    pw = ((Cell)((Row)rows[i]).contents[j]).getPreferredWidth();
                    if (pw > columns[j].Width) {
                        columns[j].Width = pw;
                    }
                }
            }

            SetAutoScrollMinSize();
            this.Refresh();
        }

        /// <summary>
        /// Builds a row, fills it and appends it through addRow(Row), so sortOnInsert applies.
        /// </summary>
        internal void addRow(String new_id, String[] values, String action) {
            Row r1 = new Row(this, (string[])null, true, new_id, action);
            r1.SetValues(values);
            addRow(r1);
        }

        /// <summary>
        /// Inserts at a list index without sorting, then updates the scroll area.
        /// </summary>
        internal void insertRowAt(int index, String new_id, String[] values, String action) {
            Row r1 = new Row(this, (string[])null, true, new_id, action);
            r1.SetValues(values);
            rows.Insert(index, r1);

            SetAutoScrollMinSize();
            this.Refresh();
        }

        /// <summary>
        /// Unlike addRow, this neither sorts, updates the scroll area nor refreshes.
        /// </summary>
        internal Row AddRow(string id)
        {
            var row = new Row(this, id);
            rows.Add(row);
            return row;
        }

        internal void addRow(Row row)
        {
            rows.Add(row);

            if (sortOnInsert) {
                SortRow(row);
            }
            SetAutoScrollMinSize();
            this.Refresh();
        }

        /// <summary>
        /// Appends a column at the end of both data and display order, with width 50 and empty
        /// alignment, and applies columnProperties. It adds a cell to the header, the input row and
        /// every data row, then calls InitData. hor_aligns must already be set, since its entries
        /// are copied.
        /// </summary>
        internal void addColumn(string headerText, string columnProperties) {
            col_num++;
            int[] newOrderCol = new int[col_num];
            Array.Copy(orderCol, 0, newOrderCol, 0, col_num - 1);
            orderCol = newOrderCol;
            orderCol[col_num - 1] = col_num - 1;

            string[] newHorAligns = new string[col_num];
            Array.Copy(hor_aligns, 0, newHorAligns, 0, col_num - 1);
            hor_aligns = newHorAligns;
            hor_aligns[col_num - 1] = "";

            Column[] columnsNew = new Column[col_num];
            Array.Copy(columns, 0, columnsNew, 0, col_num - 1);
            columns = columnsNew;
            columns[col_num - 1] = new Column();
            columns[col_num - 1].Width = 50;
            columns[col_num - 1].Order = (col_num - 1);

            setColumnProperties(columnProperties, (col_num - 1));

            if (HeaderRow != null) {
                HeaderRow.AddCell().SetValue(headerText == null ? "" : headerText);
            }

            if (InputRow != null) {
                InputRow.AddCell();
            }

            System.Collections.ArrayList dataRows = this.DataRows;
            int rowsNumber = dataRows.Count;
            for (int i = 0; i < rowsNumber; i++) {
                ((Row)dataRows[i]).AddCell2().SetValue("");
            }

            InitData();

            SetAutoScrollMinSize();
        }

        internal virtual void InitData() {
        }

        /// <summary>
        /// Removes data column index, refusing out-of-range indexes and the last remaining column.
        /// orderCol is reset to identity order, and sorted and pressed are cleared when they were
        /// that column.
        /// </summary>
        internal virtual void DeleteColumn(int index) {
            if (index < 0 || index >= this.col_num || this.col_num == 1) {
                return;
            }

            col_num--;

            orderCol = new int[col_num];
            for (int i = 0; i < col_num; i++) {
                orderCol[i] = i;
            }

            Column[] columnsNew = new Column[col_num];
            if (index > 0) {
                Array.Copy(columns, 0, columnsNew, 0, index);
            }
            // Copies the tail over the gap. Example: four columns, index 1: columns 0, 2 and 3
            // become 0, 1 and 2.
            Array.Copy(columns, (index + 1), columnsNew, index, (col_num - index));
            columns = columnsNew;

            if (HeaderRow != null) {
                HeaderRow.DeleteCell(index);
            }

            if (InputRow != null) {
                InputRow.DeleteCell(index);
            }

            if (sorted != null && sorted.column == index) {
                sorted = null;
            }

            if (pressed != null && pressed.column == index) {
                pressed = null;
            }

            System.Collections.ArrayList dataRows = this.DataRows;
            int rowsNumber = dataRows.Count;
            for (int i = 0; i < rowsNumber; i++) {
                ((Row)dataRows[i]).DeleteCell(index);
            }

            InitData();

            SetAutoScrollMinSize();
        }

        /// <summary>
        /// Copies the selected rows, or the selected row when selected_rows is empty, as
        /// tab-separated values with one CRLF-terminated line per row. Multi-row output follows the
        /// Hashtable's enumeration order, not grid order. The clipboard is set even when there is
        /// nothing to copy.
        /// </summary>
        internal void copyToClipboard() {

            if (!copyToClipboardAllowed) {
                return;
            }

            System.Text.StringBuilder result = new System.Text.StringBuilder();

            if (selected_rows.Count != 0) {
                IEnumerator it = selected_rows.Values.GetEnumerator();
                while (it.MoveNext()) {
                    Row oneRow = (Row)it.Current;

                    if (oneRow != null) {
                        String[] cellValues = oneRow.GetValues();
                        for (int i = 0; i < cellValues.Length - 1; i++) {
                            result.Append(cellValues[i]);
                            result.Append("\t");
                        }
                        result.Append(cellValues[cellValues.Length - 1]);
                        result.Append("\r\n");
                    }
                }
            }

            else {
                Row r = GetRow(SelectedID);
                if (r != null) {
                    String[] vals = r.GetValues();
                    for (int i = 0; i < vals.Length - 1; i++) {
                        result.Append(vals[i]);
                        result.Append("\t");
                    }
                    result.Append(vals[vals.Length - 1]);
                    result.Append("\r\n");
                }
            }

			System.Windows.Forms.Clipboard.SetDataObject(result.ToString());
        }

        #endregion

        #region Event processing

        /// <summary>
        /// Catches keys before normal dispatch. Tab and Shift+Tab move editing across columns when
        /// the container's key handler allows. Ctrl+A selects all in multiselect grids.
        /// Shift+Insert reaches the editor only when the container allows. Returning true consumes
        /// the key.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
            bool isTab = keyData == Keys.Tab || keyData == (Keys.Tab | Keys.Shift);
            bool isSelectAll = keyData == (Keys.A | Keys.Control);
            bool isCopy = keyData == (Keys.C | Keys.Control);
            bool isPaste = keyData == (Keys.Insert | Keys.Shift);

            if (isTab) {
                if (container.FireGridKeyPress(new KeyEventArgs(keyData))) {
                    editNextColumn(keyData == Keys.Tab);
                }
                return true;
            }

            if (isSelectAll && multiselect && may_select_row) {
                selectAll();
                return true;
            }

            if (isCopy) {
                if (container.FireGridKeyPress(new KeyEventArgs(keyData))) {
                    // With a cell being edited, Ctrl+C goes to the editor; otherwise the
                    // selected rows are copied.
                    if (edit_cell == null) {
                        copyToClipboard();
                    }
                    else {
                        return base.ProcessCmdKey(ref msg, keyData);
                    }
                }
                return true;
            }

            if (isPaste) {
                return !container.FireGridKeyPress(new KeyEventArgs(keyData)) || base.ProcessCmdKey(ref msg, keyData);
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        private bool OnKeyDownUserHandler(KeyEventArgs e) {
            return container.FireGridKeyPress(e);
        }

        /// <summary>
        /// Arrow keys reach OnKeyDown instead of moving focus to another control.
        /// </summary>
        protected override bool IsInputKey(Keys keyData) {
            switch (keyData) {
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                    return true;
                default:
                    return base.IsInputKey(keyData);
            }
        }

        /// <summary>
        /// The container's key handler runs first, and false stops the key. Arrows, Home, End and
        /// Page keys move the selection. Enter and Shift+Enter edit the next or previous row. Add
        /// and Subtract call DoOpen, and F2 edits the selected cell unless it is a checkbox.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e) {
            if (!OnKeyDownUserHandler(e)) {
                return;
            }

            Keys key = e.KeyData;
            switch (key) {
                case Keys.Up:
                case Keys.Down:
                    // Shift extends the range only with multiselect and only when Shift is the
                    // sole modifier.
                    bool withShift = multiselect && Control.ModifierKeys == Keys.Shift;
                    if (key == Keys.Up) {
                        goUp(withShift);
                    }
                    else {
                        goDown(withShift);
                    }
                    break;
                case Keys.Left:
                    goLeft();
                    break;
                case Keys.Right:
                    goRight();
                    break;
                case Keys.Home:
                    goHome();
                    break;
                case Keys.End:
                    goEnd();
                    break;
                case Keys.Next:
                    goPageDown();
                    break;
                case Keys.Prior:
                    goPageUp();
                    break;
                case Keys.Enter:
                    editNextRow(true);
                    break;
                case Keys.Enter | Keys.Shift:
                    editNextRow(false);
                    break;
                case Keys.Add:
                    DoOpen(true);
                    break;
                case Keys.Subtract:
                    DoOpen(false);
                    break;
                case Keys.F2:
                    if (SelectedCell != null && !SelectedCell.IsCheckbox()) {
                        editCell(SelectedCell);
                    }
                    break;
            }
        }

        /// <summary>
        /// Keys from the editors, after the container's handler. Escape rolls back the cell's input
        /// and ends editing. Enter (Shift+Enter backwards) commits unless a drop-down is open,
        /// reports code 21, then moves to the next column when enterAsTab is set, or else to the
        /// next row.
        /// </summary>
        private void OnChildElementKeyDown(object sender, KeyEventArgs e) {
            if (!OnKeyDownUserHandler(e)) {
                return;
            }

            Keys key = e.KeyData;
            switch (key) {
                case Keys.Escape:
                    if (edit_cell != null) {
                        edit_cell.RollbackUserInput();
                    }
                    if (!TurnEditOff()) {
                        return;
                    }
                    this.Focus();
                    return;
                case Keys.Enter:
                case Keys.Enter | Keys.Shift:
                {
                    bool commit;
                    if (object.ReferenceEquals(sender, tf)) {
                        commit = true;
                    }
                    else if (object.ReferenceEquals(sender, tfc) && !tfc.DroppedDown) {
                        commit = true;
                    }
                    else if (object.ReferenceEquals(sender, mvList.PopupComboBox)) {
                        commit = !mvList.PopupComboBox.DroppedDown;
                    }
                    else {
                        commit = false;
                    }

                    if (commit) {
                        if (edit_cell == null) {
                            return;
                        }
                        bool backward = key == (Keys.Enter | Keys.Shift);
                        string rowId = edit_cell.row.row_id;
                        int column = edit_cell.column;
                        container.FireGridEditCell(21, rowId, column);
                        if (enterAsTab) {
                            editNextColumn(!backward);
                            return;
                        }
                        editNextRow(!backward);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Stores the combo index in the cell and reports code 1. In Unbound mode an index of -1
        /// (free text) is stored too.
        /// </summary>
        private void OnComboBoxSelectedIndexChanged(object event_sender, EventArgs e) {
            if (tfc.SelectedIndex > -1 || tfc.ComboType == ComboType.Unbound) {
                if (edit_cell != null) {
                    edit_cell.ValueFromCombo = tfc.SelectedIndex;
                    container.FireGridEditCell(1, edit_cell.row.row_id, edit_cell.column);
                }
            }
        }

        private void mvList_ItemCheck(object sender, ItemCheckEventArgs e) {
            if (edit_cell != null) {
                edit_cell.CurrentValue = mvList.GetCheckedValues();
                container.FireGridEditCell(1, edit_cell.row.row_id, edit_cell.column);
            }
        }

        /// <summary>
        /// Moves editing to the same column in the next (dwn) or previous row. It skips deleted
        /// rows, then rows whose cell there is covered by a span (rowspan 0) or not editable by
        /// Enter. It starts from the edit cell or, failing that, the selected cell. From the input
        /// row it only ends editing.
        /// </summary>
        internal void editNextRow(bool dwn) {
            Cell ec;
            if (this.edit_cell != null) {
                ec = this.edit_cell;
            }
            else if (this.SelectedCell != null) {
                ec = this.SelectedCell;
            }
            else {
                return;
            }

            int col1 = ec.column;
            string rowid1 = ec.GetRowId();

            if (this.input_row_id.Equals(rowid1)) {
                TurnEditOff();
                return;
            }


            int len = rows.Count;
            if (len > 0) {
                int inc = dwn ? 1 : -1;
                int rowIndex = GetRowNumber(rowid1) + inc;

                while (rowIndex < len && rowIndex >=0) {
                    Row r1 = (Row)rows[rowIndex];
                    if (r1.State != RowState.Delete) {
                        break;
                    }
                    rowIndex += inc;
                }

                if (rowIndex < 0 || rowIndex >= len) {
                    return;
                }

                if (!TurnEditOff()) {
                    return;
                }

                Row r = (Row)rows[rowIndex];

                while (r.cell(col1).rowspan == 0 || !r.cell(col1).isOnTabEnterEditable(false)) {
                    rowIndex += dwn ? 1 : -1;

                    if (rowIndex < 0 || rowIndex >= len) {
                        return;
                    }

                    r = (Row)rows[rowIndex];
                }

                this.SetSelectedRow1(r);
                showSelected(rowIndex);
                editCell(r.row_id, col1);
            }
        }

        /// <summary>
        /// Moves the selected cell up past span-covered cells, then the row selection. With Shift,
        /// the range end moves one row beyond its current end (selected_row plus
        /// shiftSelectRowCount); otherwise the previous row is selected. Example: anchor 5 and
        /// count -2 put the end at 3, so Up selects rows 2 to 5 and the count becomes -3.
        /// </summary>
        private void goUp(bool withShift) {
            if (SelectedCell != null) {
                int index = rows.IndexOf(SelectedCell.row) - 1;
                Cell cell = null;
                while (index >= 0 && (cell = ((Row)rows[index]).cell(SelectedCell.column)).rowspan == 0) {
                    index--;
                }
                if (cell != null && cell.rowspan > 0) {
                    SetSelectedCell(cell);
                }
            }

            if (selected_row != null) {
                if (withShift) {
                    int index = rows.IndexOf(selected_row) + shiftSelectRowCount;
                    if (index > 0) {
                        index--;
                        shiftSelectRowCount--;
                        Row r = (Row)rows[index];
                        shiftSelect(r);
                        showSelectedUp(index);
                    }
                }
                else {
                    int index = rows.IndexOf(selected_row);
                    if (index > 0) {
                        index--;
                        Row r = (Row)rows[index];
                        SetSelectedRow1(r);
                        showSelectedUp(index);
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of goUp. With Shift the range end moves down one row, bounded by the last row.
        /// </summary>
        private void goDown(bool withShift) {
            if (SelectedCell != null) {
                int index = rows.IndexOf(SelectedCell.row) + 1;
                Cell cell = null;
                int count = rows.Count;
                while (index < count && (cell = ((Row)rows[index]).cell(SelectedCell.column)).rowspan == 0) {
                    index++;
                }
                if (cell != null && cell.rowspan > 0) {
                    SetSelectedCell(cell);
                }
            }

            if (selected_row != null) {
                if (withShift) {
                    int index = rows.IndexOf(selected_row) + shiftSelectRowCount;
                    if (index > -1 && index < rows.Count - 1) {
                        index++;
                        shiftSelectRowCount++;
                        Row r = (Row)rows[index];
                        shiftSelect(r);
                        showSelectedDown(index);
                    }
                }
                else {
                    int index = rows.IndexOf(selected_row);
                    if (index > -1 && index < rows.Count - 1) {
                        index++;
                        Row r = (Row)rows[index];
                        SetSelectedRow1(r);
                        showSelectedDown(index);
                    }
                }
            }
        }

        /// <summary>
        /// Ends editing when the index lies more than one page below the top. Example: with
        /// pageSize 10, index 11 ends editing. setSelectedRow3 does the scrolling.
        /// </summary>
        internal void showSelectedDown(int i) {
            i -= pageSize();
            if (i > 0) {
                TurnEditOff();
            }
        }

        internal void showSelectedUp(int i) {
            if (i < 0) {
                TurnEditOff();
            }
        }

        /// <summary>
        /// Ends editing when the index lies outside 0 to pageSize.
        /// </summary>
        internal void showSelected(int i1) {
            if (i1 < 0 || i1 > pageSize()) {
                TurnEditOff();
            }
        }

        /// <summary>
        /// Moves the selected cell to the nearest visible column to the left in display order; a
        /// span-covered target is walked up to its spanning cell. It then calls DoOpen(false), a
        /// virtual hook that is empty in this class.
        /// </summary>
        private void goLeft() {
            if (SelectedCell != null) {
                int pos = columns[SelectedCell.column].Order - 1;
                while (pos >= 0 && !columns[orderCol[pos]].visible) {
                    pos--;
                }
                if (pos >= 0 && columns[orderCol[pos]].visible) {
                    Cell cell = SelectedCell.row.cell(orderCol[pos]);
                    if (cell.rowspan == 0) {
                        int index = rows.IndexOf(cell.row);
                        while (cell.rowspan == 0 && index >= 0) {
                            cell = ((Row)rows[index = index - 1]).cell(orderCol[pos]);
                        }
                    }
                    if (cell.rowspan > 0) {
                        SetSelectedCell(cell);
                    }
                }
            }
            DoOpen(false);
        }

        /// <summary>
        /// Mirror of goLeft toward the right, ending with DoOpen(true).
        /// </summary>
        private void goRight() {
            if (SelectedCell != null) {
                int pos = columns[SelectedCell.column].Order + 1;
                while (pos < columns.Length && !columns[orderCol[pos]].visible) {
                    pos++;
                }
                if (pos < columns.Length && columns[orderCol[pos]].visible) {
                    Cell cell = SelectedCell.row.cell(orderCol[pos]);
                    if (cell.rowspan == 0) {
                        int index = rows.IndexOf(cell.row);
                        while (cell.rowspan == 0 && index >= 0) {
                            cell = ((Row)rows[index = index - 1]).cell(orderCol[pos]);
                        }
                    }
                    if (cell.rowspan > 0) {
                        SetSelectedCell(cell);
                    }
                }
            }
            DoOpen(true);
        }

        /// <summary>
        /// Selects the first row in the list. setSelectedRow3 ignores it if that row is deleted.
        /// </summary>
        private void goHome() {
            if (rows.Count > 0) {
                int index = 0;
                Row r = (Row)rows[index];
                SetSelectedRow1(r);
                showSelectedUp(index);
            }
        }

        private void goEnd() {
            if (rows.Count > 0) {
                int index = rows.Count - 1;
                Row r = (Row)rows[index];
                SetSelectedRow1(r);
                showSelectedDown(index);
            }
        }

        /// <summary>
        /// Moves the selection up by pageSize rows, stopping at the first row.
        /// </summary>
        private void goPageUp() {
            if (selected_row != null) {
                int index = rows.IndexOf(selected_row);
                index -= pageSize();
                if (index < 0) {
                    index = 0;
                }
                Row r = (Row)rows[index];
                SetSelectedRow1(r);
                showSelectedUp(index);
            }
        }

        /// <summary>
        /// Moves the selection down by pageSize rows, stopping at the last row.
        /// </summary>
        private void goPageDown() {
            if (selected_row != null) {
                int index = rows.IndexOf(selected_row);
                if (index < 0) {
                    index = 0;
                }
                index += pageSize();
                if (index >= rows.Count) {
                    index = rows.Count - 1;
                }
                Row r = (Row)rows[index];
                SetSelectedRow1(r);
                showSelectedDown(index);
            }
        }
        #endregion

        #region Sort

        /// <summary>
        /// Single-key sort. It clears the previous indicators, makes column the only key in
        /// sortCols, marks its header cell and reorders rows through the virtual SortRowsBy.
        /// </summary>
        internal void sort(int column, bool ascending)
        {
            if(sorted != null)
            {
                sorted.sorted = false;
                sorted.ascending = false;
            }

            for(int i = 0, len = sortCols.Count; i < len; i++)
            {
                int ii = sortCols[i];
                HeaderCell hc = (HeaderCell)this.HeaderRow.contents[ii];
                hc.sorted = false;
            }

            sortCols.Clear();
            sortCols.Add(column);

            this.ascending = ascending;
            sorted = (HeaderCell)this.HeaderRow.contents[column];
            sorted.sorted = true;
            sorted.ascending = ascending;
            SortRowsBy(sorted.column, sorted.ascending);
        }

        internal virtual void SortRowsBy(int column, bool asc)
        {
            SortRows(rows, column, asc);
        }

        /// <summary>
        /// Toggles the direction when col is already the last key; otherwise sorts ascending.
        /// </summary>
        internal virtual void SortEx(int col)
        {
            bool ascending = true;
            if(sortCols.Count > 0)
            {
                int ii = sortCols[sortCols.Count - 1];
                if(ii == col)
                {
                    HeaderCell hc1 = (HeaderCell)this.HeaderRow.contents[ii];
                    ascending = !hc1.ascending;
                }
            }

            SortEx(col, ascending);
        }

        /// <summary>
        /// Adds col as a further key. Rows are grouped into runs that are equal on every existing
        /// key, and each run of two or more rows is sorted by col alone, so the earlier order
        /// between runs stays. Keys listed after col lose their header indicator. With no existing
        /// key it falls back to sort. Example: key 0 values A,A,B,B,B give runs 0 to 1 and 2 to 4.
        /// </summary>
        internal void SortEx(int col, bool asc)
        {
            if(rows.Count < 2)
            {
                return;
            }

            for(int i = 0, len = sortCols.Count; i < len; i++)
            {
                int ii = sortCols[i];
                if(ii == col)
                {
                    for(int j = i + 1; j < len; j++)
                    {
                        ii = sortCols[j];
                        HeaderCell hc = (HeaderCell)this.HeaderRow.contents[ii];
                        hc.sorted = false;
                    }
                }
            }

            HeaderCell hc1 = (HeaderCell)this.HeaderRow.contents[col];
            hc1.sorted = true;
            hc1.ascending = asc;

            if(sortCols.Count == 0)
            {
                sort(col, asc);
                return;
            }

            string[] oldValues = ((Row)rows[0]).GetValues();
            int index = 0;
            for(int i = 1; i < rows.Count; i++)
            {
                string[] newValues = ((Row)rows[i]).GetValues();
                bool eq = true;

                for(int j = 0, len = sortCols.Count; j < len; j++)
                {
                    int jj = sortCols[j];

                    eq = eq &&
                    ((oldValues[jj] == null && newValues[jj] == null) ||
                    (oldValues[jj] != null && oldValues[jj].Equals(newValues[jj])));

                    if(!eq)
                    {
                        break;
                    }
                }

                // If the last row still matches, i is moved past the end so the same code flushes
                // the final run up to the last row.
                if(eq && i == rows.Count - 1)
                {
                    eq = false;
                    i++;
                }

                if(!eq)
                {
                    if(i - 1 != index)
                    {
                        SortEx(index, i - 1, col, asc);
                    }
                    index = i;
                }

                oldValues = newValues;
            }

            sortCols.Add(col);
        }

        /// <summary>
        /// Sorts rows[i1..i2] inclusive by copying them out, sorting the copy and writing it back
        /// in place.
        /// </summary>
        internal void SortEx(int i1, int i2, int col, bool asc)
        {
            System.Collections.ArrayList list = System.Collections.ArrayList.Synchronized(new System.Collections.ArrayList(10));
            for(int i = i1; i <= i2; i++)
            {
                list.Add(rows[i]);
            }
            SortRows(list, col, asc);

            for(int i = i1; i <= i2; i++)
            {
                rows[i] = list[i - i1];
            }
        }

        internal void SortRows(System.Collections.ArrayList list0, int i, bool ascending)
        {
            // Sorts the list with RowsComparer, built from the column's settings, its index and
            // the direction.
            IComparer comparer = new RowsComparer(columns[i], i, ascending);
            list0.Sort(comparer);
        }

        /// <summary>
        /// Places a just-appended row in its sorted position by binary search in the column of the
        /// current single-column sort. sortType chooses the comparison from the column's settings,
        /// as listed above compare.
        /// </summary>
        internal virtual void SortRow(Row row)
        {
            if(sorted == null) { return; }
            int i = 0;
            // Binary insertion of the newly added row, which is the last one. The search range is
            // rows 0..Count-2. With 1 row j is -1 and nothing moves.
            int j = rows.Count - 2;
            int ord = sorted.column;
            int n = GetRowNumber(row);
            bool asc = ascending;

            if(j < 0) { return; }

            int sortType = 0;
            if(columns[ord].isNumeric) {
                sortType = 1;
                if(columns[ord].inputFormat != null) {
                    sortType = 2;
                }
            } else if(columns[ord].isDate) {
                sortType = 3;
            }

            string value = ((Cell)row.contents[ord]).GetValue();

            // Ascending: a value below the top goes first, and a value not below the bottom goes
            // after the range. Otherwise the range halves until its ends are adjacent; equal
            // values go after existing equal ones. Example: values 1,3,5 and new 4: the middle is
            // 3, the range becomes 1 to 2, and the row is inserted at 2.
            if(asc)
            {
                while(true)
                {
                    string topValue = ((Cell)((Row)rows[i]).contents[ord]).GetValue();

                    int comp = compare(value, topValue, sortType);
                    if(comp < 0) {
                        MoveTo(n, i);
                        return;
                    }

                    string bottomValue = ((Cell)((Row)rows[j]).contents[ord]).GetValue();
                    comp = compare(value, bottomValue, sortType);
                    if(comp >= 0) {
                        MoveTo(n, j + 1);
                        return;
                    }

                    int m = (j + i) / 2;
                    if(m == i) {
                        MoveTo(n, i + 1);
                        return;
                    }

                    string middleValue = ((Cell)((Row)rows[m]).contents[ord]).GetValue();

                    comp = compare(value, middleValue, sortType);
                    if(comp >= 0) {
                        i = m;
                    } else {
                        j = m;
                    }
                }
            } else  // desc ordering
            {
                // Descending mirror: a value not below the top goes first, and a value below the
                // bottom goes after the range.
                while(true)
                {
                    string topValue = ((Cell)((Row)rows[i]).contents[ord]).GetValue();

                    int comp = compare(value, topValue, sortType);
                    if(comp >= 0) {
                        MoveTo(n, i);
                        return;
                    }

                    string bottomValue = ((Cell)((Row)rows[j]).contents[ord]).GetValue();
                    comp = compare(value, bottomValue, sortType);
                    if(comp < 0) {
                        MoveTo(n, j + 1);
                        return;
                    }

                    int m = (j + i) / 2;
                    if(m == i) {
                        MoveTo(n, i + 1);
                        return;
                    }

                    string middleValue = ((Cell)((Row)rows[m]).contents[ord]).GetValue();
                    comp = compare(value, middleValue, sortType);
                    if(comp < 0) {
                        i = m;
                    } else {
                        j = m;
                    }

                }
            }
        }

        //sortType: 0 - strings, 1 - numbers without format, 2 - numbers with format, 3 - dates
        internal int compare(string v1, string v2, int sortType)
        {
            // Numbers and dates that fail to parse count as 0, so they sort together with zero.
            // Text orders null first and then uses String.CompareTo, which is culture-sensitive.
            if(sortType == 1)
            {
                double v11 = 0;
                double v22 = 0;

                try
                {
                    v11 = double.Parse(v1);
                }
                catch(Exception)
                { }

                try
                {
                    v22 = double.Parse(v2);
                }
                catch(Exception)
                { }

                return (v11 == v22) ? 0 : (v11 < v22) ? -1 : 1;
            }

            if(sortType == 2)
            {
                double v11 = 0;
                double v22 = 0;

                try
                {
                    v11 = double.Parse(v1.ToString());
                }
                catch(Exception)
                { }

                try
                {
                    v22 = double.Parse(v2.ToString());
                }
                catch(Exception)
                { }

                return (v11 == v22) ? 0 : (v11 < v22) ? -1 : 1;
            }

            if(sortType == 3)
            {
                double v11 = 0;
                double v22 = 0;

                try
                {
                    DateTime dt = DateTime.Parse(v1.ToString());
                    v11 = dt.Ticks;
                }
                catch(Exception)
                { }

                try
                {
                    DateTime dt = DateTime.Parse(v2.ToString());
                    v22 = dt.Ticks;
                }
                catch(Exception)
                { }

                return (v11 == v22) ? 0 : (v11 < v22) ? -1 : 1;
            }

            if(v1 == null && v2 == null) { return 0; }
            if(v1 == null) { return -1; }
            if(v2 == null) { return 1; }
            return v1.CompareTo(v2);
        }

        /// <summary>
        /// Moves the row at i1 so it ends up just before the row that was at i2. Removing it first
        /// shifts later indexes down, hence the decrement. Example: MoveTo(1, 4) leaves the row at
        /// index 3, just before the old row 4.
        /// </summary>
        internal void MoveTo(int i1, int i2)
        {
            object v = rows[i1];
            rows.RemoveAt(i1);
            if(i1 < i2) { i2--; }
            rows.Insert(i2, v);
        }

        //sorting routines
        internal void qsortN(int[] pos, double[] a, bool ascending)
        {
            // Quicksort of a in place, with the same swaps applied to pos. Starting pos as 0 to
            // n-1 leaves it holding the original indexes in sorted order.
            qsortNi(pos, ascending, a, 0, a.Length - 1);
        }

        /// <summary>
        /// Hoare-style partition around the middle element, recursing into both sides. ascending
        /// false reverses every comparison.
        /// </summary>
        internal void qsortNi(int[] pos, bool ascending, double[] a, int lo0, int hi0)
        {
            int lo = lo0;
            int hi = hi0;
            if(hi0 > lo0)
            {
                double e = a[(lo0 + hi0) / 2];
                while(lo <= hi)
                {
                    //enter-sort if a[i] < e
                    if(ascending == true)
                        while(lo < hi0 && a[lo] < e)
                        {
                            lo++;
                        }
                    else
                        while(lo < hi0 && a[lo] > e)
                        {
                            lo++;
                        }

                      //back-sort if a[j] > e
                    if(ascending == true)
                        while(hi > lo0 && a[hi] > e)
                        {
                            hi--;
                        }
                    else
                        while(hi > lo0 && a[hi] < e)
                        {
                            hi--;
                        }

                    if(lo <= hi)
                    {
                        double temps = a[lo];
                        a[lo] = a[hi];
                        a[hi] = temps;

                        int tempe = pos[lo];
                        pos[lo] = pos[hi];
                        pos[hi] = tempe;

                        lo++;
                        hi--;
                    }
                }
                if(lo0 < hi) { qsortNi(pos, ascending, a, lo0, hi); }
                if(lo < hi0) { qsortNi(pos, ascending, a, lo, hi0); }
            }
        }

        /// <summary>
        /// Same as qsortN for strings.
        /// </summary>
        internal void qsortS(int[] pos, string[] a, bool ascending)
        {
            qsortSi(pos, ascending, a, 0, a.Length - 1);
        }

        internal void qsortSi(int[] pos, bool ascending, string[] a, int lo0, int hi0)
        {
            int lo = lo0;
            int hi = hi0;

            if(hi0 > lo0)
            {
                string e = a[(lo0 + hi0) / 2];
                // Strings are compared case-insensitively under CurrentUICulture.
                System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentUICulture;
                while(lo <= hi)
                {
					//enter-sort if a[i] < e
                    if (ascending == true)
						while(lo < hi0 && (string.Compare(a[lo], e, true, culture)) < 0)
                        {
                            lo++;
                        } else
						while(lo < hi0 && (string.Compare(a[lo], e, true, culture)) > 0)
                        {
                            lo++;
                        }

					//back-sort if a[j] > e
                    if (ascending == true)
						while(hi > lo0 && (string.Compare(a[hi], e, true, culture)) > 0)
                        {
                            hi--;
                        } else
						while(hi > lo0 && (string.Compare(a[hi], e, true, culture)) < 0)
                        {
                            hi--;
                        }

                    if(lo <= hi)
                    {
                        string temp = a[lo];
                        a[lo] = a[hi];
                        a[hi] = temp;

                        int tempe = pos[lo];
                        pos[lo] = pos[hi];
                        pos[hi] = tempe;

                        lo++;
                        hi--;
                    }
                }
                if(lo0 < hi) { qsortSi(pos, ascending, a, lo0, hi); }
                if(lo < hi0) { qsortSi(pos, ascending, a, lo, hi0); }
            }
        }

        #endregion

        #region Row operations

        //Insert row to grid
        internal void insertRowsAt(System.Collections.ArrayList r, int pos)
        {
            // Inserts the rows right after list index pos, keeping their order. Each element must
            // be a TreeRow.
            pos++;
            for(int i = 0; i < r.Count; i++)
            {
                TreeRow rr = (TreeRow)r[i];
                rows.Insert(pos + i, rr);
            }
            SetAutoScrollMinSize();
        }

        /// <summary>
        /// Removes num rows starting right after pos; a negative pos does nothing.
        /// </summary>
        internal void removeRowsAt(int num, int pos)
        {
            if(pos < 0) { return; }
            for(int i = 0; i < num; i++)
            {
                rows.RemoveAt(pos + 1);
            }

            SetAutoScrollMinSize();

        }

        /// <summary>
        /// Clears all rows and selection, scrolls back to the top and repaints.
        /// </summary>
        internal virtual void removeAllRows()
        {
            ClearRowAndCellVariables();
            SetAutoScrollMinSize();
            AutoScrollPosition = new Point(0, 0);
            Refresh();
        }

        /// <summary>
        /// Drops row1 from the selection and clears the selected cell, then raises
        /// FireSelectionChange.
        /// </summary>
        internal void deleteFromSelectedList(Row row1)
        {
            if(row1 == null) { return; }

            if(!multiselect)
            {
                row1.Select = false;
                if(object.ReferenceEquals(selected_row, row1))
                {
                    selected_row = null;
                }
                SelectedCell = null;
            }
            else
            {
                selected_rows.Remove(row1.row_id);
                SelectedCell = null;
                if(object.ReferenceEquals(row1, selected_row))
                {
                    selected_row = null;
                }
            }

            container.FireSelectionChange();
        }

        /// <summary>
        /// deselect selected row(s)
        /// </summary>
        internal void Deselect()
        {
            // selected_row is cleared and FireSelectionChange raised even when nothing was
            // selected.
            if(!multiselect) {
                if(selected_row != null) {
                    selected_row.Select = false;
                }
            } else if(selected_rows.Count != 0) {
                IEnumerator it = selected_rows.Values.GetEnumerator();
                it.Reset();
                while(it.MoveNext())
                {
                    Row oneRow = (Row)it.Current;

                    if(oneRow != null)
                    {
                        oneRow.Select = false;
                    }
                }
                selected_rows.Clear();
            }
            selected_row = null;
            container.FireSelectionChange();
        }

        /// <summary>
        /// returns row by id
        /// </summary>
        /// <param name="id">row id</param>
        /// <returns>row if found, null otherwise</returns>
        internal virtual Row GetRow(string id)
        {
            if (id == null)
            {
                return null;
            }

            // The reserved id "header_row" returns the header row. The input row is found by id
            // only while shown, and a deleted row gives null.
            if (id.Equals("header_row"))
            {
                return HeaderRow;
            }

            if (show_input_row && InputRow != null && id.Equals(InputRow.row_id))
            {
                return InputRow;
            }

            for (int i = 0; i < rows.Count; i++)
            {
                var r = (Row)rows[i];
                if (id.Equals(r.row_id))
                {
                    return r.State == RowState.Delete ? null : r;
                }
            }
            return null;
        }

        internal int GetRowIndex(string id)
        {
            return GetRowNumber(id);
        }

        /// <summary>
        /// Index in the full list, deleted rows counted, or -1 when the row is missing or deleted.
        /// </summary>
        internal int GetRowNumber(string id)
        {
            for(int i = 0; i < rows.Count; i++)
            {
                Row r1 = (Row)rows[i];
                if(r1.row_id.Equals(id))
                {
                    return r1.State == RowState.Delete ? -1 : i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Matches by reference, and deleted rows are found too.
        /// </summary>
        internal int GetRowNumber(Row row)
        {
            for(int i = 0; i < rows.Count; i++)
            {
                if(object.ReferenceEquals(row, (Row)rows[i])) { return i; }
            }

            return -1;
        }

        /// <summary>
        /// returns row id by index
        /// </summary>
        /// <param name="index">row index</param>
        /// <returns>row id if found, null otherwise</returns>
        internal string GetRowId(int index) {
            // The index counts only rows not in Delete state, unlike list positions. Example: rows
            // A, B (deleted), C: index 1 gives C.
            if (this.rows == null || index >= this.rows.Count) {
                return null;
            }
            int ii = 0;
            for (int i = 0; i < this.rows.Count; i++) {
                Row r = (Row)this.rows[i];
                if (r.State != RowState.Delete) {
                    if (index == ii) {
                        return r.row_id;
                    }
                    ii++;
                }
            }
            return null;
        }

        /// <summary>
        /// Swaps the row with the one above it. The first row and unknown ids leave the order
        /// unchanged; the grid refreshes either way.
        /// </summary>
        internal virtual void MoveRowUp(string id)
        {
            int index = 0;
            for(; index < rows.Count; index++)
            {
                if(((Row)rows[index]).row_id.Equals(id)) { break; }
            }

            if(index > 0 && index < rows.Count)
            {
                object o = rows[index - 1];
                rows[index - 1] = rows[index];
                rows[index] = o;
            }
            Refresh();
        }

        /// <summary>
        /// Swaps the row with the one below it. The last row and unknown ids, which leave index at
        /// Count, change nothing.
        /// </summary>
        internal virtual void MoveRowDown(string id)
        {
            int index = 0;
            for(; index < rows.Count; index++)
            {
                if(((Row)rows[index]).row_id.Equals(id)) { break; }
            }

            if(index < rows.Count - 1)
            {
                object o = rows[index + 1];
                rows[index + 1] = rows[index];
                rows[index] = o;
            }

            Refresh();
        }

        internal string getAction(string id)
        {
            // Returns the id itself when no live row has it.
            return GetRow(id) == null ? id : GetRow(id).Action;
        }

        internal void SetAction(string id, string action)
        {
            // id must name a live row, since GetRow returns null otherwise.
            GetRow(id).Action = action;
        }

        #endregion

        #region Grid columns operations

        internal void setColWidth(int col, int width)
        {
            // Ignored when columns are not resizable or col is beyond the header's cells.
            if(!is_colresizable || col < 0 || col >= this.HeaderRow.contents.Count) { return; }
            columns[col].Width = width;
            SetAutoScrollMinSize();
            Refresh();
        }

        internal void SetColumnVisible(int col, bool visible, int col_width)
        {
            // Hiding sets width 0 and makes the column non-resizable; showing uses col_width.
            columns[col].Width = visible ? col_width : 0;
            columns[col].visible = columns[col].resizable = visible;
            SetAutoScrollMinSize();
            Refresh();
        }

        #endregion

        /// <summary>
        /// Returns null for column -1 or an unknown or deleted row. The accessors below use the
        /// result directly, so their row must exist.
        /// </summary>
        internal Cell cells(string id, int col)
        {
            if(col != -1)
            {
                Row r = GetRow(id);
                return (r == null) ? null : (Cell)r.contents[col];
            }
            return null;
        }

        internal string getCellValue(string id, int col)
        {
            return cells(id, col).GetValue();
        }

        internal void setCellValue(string id, int col, string value)
        {
            cells(id, col).SetValue(value);
        }

        internal void setCellCombo(string id, int col, string labs, string vals)
        {
            cells(id, col).SetCombo(labs, vals);
        }

        internal bool CellisCheckbox(string id, int col)
        {
            return cells(id, col).IsCheckbox();
        }

        internal bool CellwasChanged(string id, int col)
        {
            return cells(id, col).WasChanged();
        }

        internal void setCellEditType(string id, int col, int value, [System.Runtime.InteropServices.Optional]object comboType)
        {
            // comboType is an optional argument; only a boxed int is used, and anything else means
            // Bound.
            ComboType v = comboType is int ? (ComboType)(int)comboType : ComboType.Bound;
            cells(id, col).SetEditType(value, v);
        }

        /// <summary>
        /// id is an index among live rows, as in GetRowId.
        /// </summary>
        internal Cell cells2(int id, int col)
        {
            if(id >= rows.Count) { return null; }
            int ii = 0;
            for(int i = 0; i < rows.Count; i++)
            {
                Row r = (Row)rows[i];
                if(r.State != RowState.Delete)
                {
                    if(id == ii) { return (Cell)r.contents[col]; }
                    ii++;
                }
            }
            return null;
        }

        /// <summary>
        /// get selected cell for current selected row
        /// </summary>
        /// <returns></returns>
        internal Cell GetSelectedCell()
        {
            return SelectedCell;
        }

        /// <summary>
        /// Set selected cell for current selected row. null for reset
        /// </summary>
        /// <param name="c">Cell to select</param>
        internal void SetSelectedCell(Cell c)
        {
            SelectedCell = c;
        }

        /// <summary>
        /// Hook called by arrow, Add and Subtract keys; empty in this class.
        /// </summary>
        internal virtual void DoOpen(bool flag)
        { 
        }

        #region Column order

        /// <summary>
        /// Move column to specified position
        /// </summary>
        /// <param name="col">Number of the moving column</param>
        /// <param name="newPos">Position to where the column should be moved</param>
        internal void setColumnOrder(int col, int newPos)
        {
            // newPos is a gap index: moving to it places the column before the one now there, so
            // the current position or the one after it changes nothing. Example: order {0,1,2},
            // moving column 0 to gap 3 gives {1,2,0}.
            int curPos = columns[col].Order;

            if(newPos == curPos || newPos == curPos + 1)
            {
                return;
            }

            if(newPos > curPos)
            {
                newPos--;
            }

            int startPos;
            int endPos;
            int direction;

            if(newPos > curPos)
            {
                startPos = curPos;
                endPos = newPos;
                direction = -1;
            }
            else
            {
                startPos = newPos;
                endPos = curPos;
                direction = 1;
            }

            for(int i = 0; i < columns.Length; i++)
            {
                if(columns[i].Order < startPos || columns[i].Order > endPos)
                {
                    continue;
                }

                columns[i].Order += direction;
            }

            columns[col].Order = newPos;

            if(newPos > curPos)
            {
                for(int i = startPos; i < endPos; i++)
                {
                    orderCol[i] = orderCol[i + 1];
                }
            }
            else
            {
                for(int i = endPos; i > startPos; i--)
                {
                    orderCol[i] = orderCol[i - 1];
                }
            }

            orderCol[newPos] = col;
            Invalidate();
        }
        #endregion

        internal void setCursor(int c)
        {
            // Records the type and resets the cursor to the default.
            cursor_type = c;
            Cursor = Cursors.Default;
        }

        internal string[] parseParameter(String s)
        {
            if (s == null)
            {
                return null;
            }
            // Example: "a $ b" gives {"a", "b"}.
            String[] ss = s.Split(par_delim[0]);
            for (int i = 0; i < ss.Length; i++)
            {
                ss[i] = ss[i].Trim();
            }
            return ss;
        }

        internal void onLinkClick(String link)
        {
            callLink(link);
        }

        #region Utility methods

        /// <summary>
        /// Scrolls horizontally so the column's left edge, measured after the fixed columns, is at
        /// the left. It does nothing without a horizontal scrollbar or when editing can't end.
        /// Example: fixedCols 1, order {0,1,2}, widths 50: column 2 scrolls to x 50.
        /// </summary>
        internal void scrollToColumn(int idx)
        {
            if(!TurnEditOff()) { return; }

            if(idx < 0 || idx >= columns.Length) { return; } //TurnEditOff() can change columns array

            if(!HScroll) { return; }
            int pos = 0;

            int col = columns[idx].Order;
            for(int i = fixedCols; i < col; i++)
            {
                int num1 = orderCol[i];
                pos += columns[num1].Width;
            }

            int limit = this.AutoScrollMinSize.Width;
            if(pos > limit) { pos = limit; }
            AutoScrollPosition = new Point(pos, -AutoScrollPosition.Y);
        }

        #endregion

        /// <summary>
        /// Virtual; here every row not in Delete state counts as visible.
        /// </summary>
        public virtual string GetVisibleItemIDs(string delim)
        {
            return GetAllItemIds(delim);
        }

        public virtual ReadOnlyCollection<Row> GetVisibleItems()
        {
            return GetAllItems();
        }

        /// <summary>
        /// Snapshot of rows not in Delete state, in grid order.
        /// </summary>
        internal virtual ReadOnlyCollection<Row> GetAllItems()
        {
            var list = new List<Row>();
            for(int i = 0; i < rows.Count; i++)
            {
                var r = (Row)rows[i];
                if(r.State != RowState.Delete)
                {
                    list.Add(r);
                }
            }
            return new ReadOnlyCollection<Row>(list);
        }

        /// <summary>
        /// Example: live rows "a" and "b" with separator "," give "a,b".
        /// </summary>
        internal virtual string GetAllItemIds(string separator)
        {
            var ids = new System.Collections.Specialized.StringCollection();
            for(int i = 0; i < rows.Count; i++)
            {
                var r = (Row)rows[i];
                if(r.State != RowState.Delete)
                {
                    ids.Add(r.row_id);
                }
            }
            var strings = new string[ids.Count];
            ids.CopyTo(strings, 0);
            return String.Join(separator, strings);
        }

        /// <summary>
        /// Selected ids in Hashtable order; with no multi-selection, the single selected id, an
        /// empty string when nothing is selected.
        /// </summary>
        internal string GetSelectedItemIDs(string separator)
        {
            String[] values = null;
            if(selected_rows.Count > 0)
            {
                values = new String[selected_rows.Count];
                selected_rows.Keys.CopyTo(values, 0);
            }
            else
            {
                values = new String[] { SelectedID };
            }
            return String.Join(separator, values);
        }

        internal void callLink(string link)
        {
            container.FireGridLinkClick(link);
        }

        /// <summary>
        /// Gives focus to whichever editor is visible, or else to the grid.
        /// </summary>
        internal void RequestFocus()
        {
            if(tf != null && tf.Visible)
            {
                tf.Focus();
            }
            else if(tfc != null && tfc.Visible)
            {
                tfc.Focus();
            }
            else if(mvList != null && mvList.PopupComboBox.Visible)
            {
                mvList.PopupComboBox.Focus();
            }
            else
            {
                Focus();
            }
        }

        #region InputRow

        /// <summary>
        /// Parses a single self-closing tag's attributes. A parse exception is swallowed and a null
        /// dictionary passed on.
        /// </summary>
        internal void InitInputRow(string inputRoxXmlDefinition)
        {
            Dictionary<string, string> inputRowDefinition = null;
            try
            {
                inputRowDefinition = parseXMLproperties(inputRoxXmlDefinition);
            }
            catch(Exception)
            {
            }
            InitInputRow(inputRowDefinition);
        }

        /// <summary>
        /// BGCOLOR sets the input row color now and for rows created later. VISIBLE hides the row
        /// only when it reads "false" in any case; missing or empty means shown. initialized is
        /// cleared so the next paint creates the row.
        /// </summary>
        private void InitInputRow(Dictionary<string, string> inputRowDefinition)
        {
            //1 field BGCOLOR
            string s;
            if(inputRowDefinition.TryGetValue("BGCOLOR", out s) && !String.IsNullOrEmpty(s))
            {
                if(InputRow != null)
                {
                    InputRow.bgColor = s;
                }
                input_row_bgcolor = s;
            }

            //2 field VISIBLE
            inputRowDefinition.TryGetValue("VISIBLE", out s);
            show_input_row = String.IsNullOrEmpty(s) || !s.ToLower(CultureInfo.InvariantCulture).Equals("false");

            if(show_input_row) { hrowShift++; }

            initialized = false;
        }

        /// <summary>
        /// Discards the input row without saving it, unlike ShowInputRow(false), and does not check
        /// the TurnEditOff result.
        /// </summary>
        internal void removeInputRow()
        {
            if(!show_input_row) { return; }

            TurnEditOff();
            InputRow = null;
            show_input_row = false;
            hrowShift--;
            initialized = false;
        }

        /// <summary>
        /// Hiding keeps the row in SavedInputRow once editing has ended (which can veto), so
        /// showing restores it. With nothing saved, showing goes through InitInputRow, and a fresh
        /// row is created on the next paint.
        /// </summary>
        internal void ShowInputRow(bool b)
        {
            if(b)
            {
                if(show_input_row) { return; }
                if(SavedInputRow != null)
                {
                    InputRow = SavedInputRow;
                    SavedInputRow = null;
                    show_input_row = true;
                    hrowShift++;
                }
                else
                {
                    InitInputRow("");
                }
                Refresh();
            }
            else
            {
                if(!show_input_row) { return; }

                if(!TurnEditOff()) { return; }

                SavedInputRow = InputRow;
                InputRow = null;
                show_input_row = false;
                hrowShift--;

                Refresh();
            }
        }

        #endregion

        #region Columns operations

        /// <summary>
        /// Applies a key=value list parsed by parseProperties to columns[idx]. The keys are type
        /// (NOEDIT, FIELD, COMBO with combo_type, MV_LIST), list, sortable=no, bg_invert=no,
        /// sorttype NUMERIC or DATE, inputformat, locale and maxlen. Keys are case-sensitive, and
        /// unparsable numbers are ignored.
        /// </summary>
        internal void setColumnProperties(String s, int idx)
        {
            if(String.IsNullOrEmpty(s)) { return; }

            Dictionary<string, string> prop = parseProperties(s);
            if(prop.TryGetValue("type", out s) && !String.IsNullOrEmpty(s))
            {
                s = s.ToUpper(CultureInfo.InvariantCulture);

                if(s.Equals("NOEDIT"))
                {
                    columns[idx].type = Column.NOEDIT;
                }
                else if(s.Equals("FIELD"))
                {
                    columns[idx].type = Column.FIELD;
                }
                else if(s.Equals("COMBO"))
                {
                    ComboType combo_type2 = ComboType.Bound;
                    try
                    {
                        string s2;
                        if(prop.TryGetValue("combo_type", out s2) && !String.IsNullOrEmpty(s2))
                        {
                            combo_type2 = (ComboType)int.Parse(s2);
                        }
                    }
                    catch(Exception)
                    {
                        combo_type2 = ComboType.Bound;
                    }
                    columns[idx].type = Column.COMBO;
                    columns[idx].comboType = combo_type2;
                }
                else if(s.Equals("MV_LIST"))
                {
                    columns[idx].type = Column.MV_LIST;
                }
            }

            if(prop.TryGetValue("list", out s) && !String.IsNullOrEmpty(s))
            {
                try
                {
                    columns[idx].list = int.Parse(s);
                }
                catch(Exception) { }
            }

            if(prop.TryGetValue("sortable", out s) && 
				!String.IsNullOrEmpty(s) && 
				s.ToUpper(CultureInfo.InvariantCulture).Equals("NO")) 
			{ 
				columns[idx].sortable = false; 
			}

            if(prop.TryGetValue("bg_invert", out s) &&
				!String.IsNullOrEmpty(s) &&
				s.ToUpper(CultureInfo.InvariantCulture).Equals("NO")) 
			{ 
				columns[idx].bg_invert = false; 
			}

            if(prop.TryGetValue("sorttype", out s) && !String.IsNullOrEmpty(s))
            {
                if(s.ToUpper(CultureInfo.InvariantCulture).Equals("NUMERIC"))
                {
                    columns[idx].isNumeric = true;
                } else if(s.ToUpper(CultureInfo.InvariantCulture).Equals("DATE"))
                {
                    columns[idx].isDate = true;
                }
            }

            if(prop.TryGetValue("inputformat", out s) && !String.IsNullOrEmpty(s) && s.Length > 3) {
                // chop off the surrounding start and end quote signs
                s = s.Substring(1, s.Length - 1 - 1);
            }
            // Assigned even when the key is absent, which leaves inputFormat null.
            columns[idx].inputFormat = s;

            //get locale from column properties
            if(prop.TryGetValue("locale", out s) && !String.IsNullOrEmpty(s) && s.Length == 4)
            {
                //create CultureInfo from string like "enUS"
                columns[idx].inputLocale = new CultureInfo(s.Substring(0, 2) + "-" + s.Substring(2));
            }

            if(prop.TryGetValue("maxlen", out s) && !String.IsNullOrEmpty(s))
            {
                try
                {
                    columns[idx].maxlen = int.Parse(s);
                }
                catch(Exception) { }
            }
        }

        #endregion

        /// <summary>
        /// Splits at commas, but a comma between the first { and } ahead stays inside its value.
        /// Example: "type=COMBO,list={a,b}" gives type=COMBO and list={a,b}. Entries without = are
        /// dropped, and a later duplicate overwrites an earlier one.
        /// </summary>
        internal static Dictionary<string, string> parseProperties(String s)
        {
            Dictionary<string, string> e = new Dictionary<string, string>();
            s += ",";
            for(int i = s.IndexOf(","); i > -1; i = s.IndexOf(","))
            {
                int f = s.IndexOf("{");
                int g = s.IndexOf("}");
                if(f > -1 && f < i && g > -1 && g > i)
                {
                    i = g + 1;
                }
                string s1 = s.Substring(0, i);
                s = s.Substring(i + 1);

                i = s1.IndexOf("=");
                if(i != -1)
                {
                    String s2 = s1.Substring(i + 1);
                    s1 = s1.Substring(0, i);
                    e[s1] = s2;
                }
            }
            return e;
        }

        /// <summary>
        /// Reads a tag's attributes from the text between its first space and its last "/&gt;",
        /// splitting at spaces except inside a quoted value. Names are upper-cased and the quotes
        /// removed. Example: &lt;r bgcolor="#eee" visible="false"/&gt; gives BGCOLOR=#eee and
        /// VISIBLE=false. With no space or "/&gt;", the dictionary is empty.
        /// </summary>
        internal static Dictionary<string, string> parseXMLproperties(String s)
        {
            var props = new Dictionary<string, string>();
            int i = s.IndexOf(" ");

            int j = s.LastIndexOf("/>");

            if(i < 0 || j < 0) { return props; }
            s = s.Substring(i + 1, j - (i + 1)).Trim() + " ";

            for(i = s.IndexOf(" "); i > 0; i = s.IndexOf(" "))
            {
                int f = s.IndexOf("\"");
                int g = s.IndexOf("\"", f + 1);

                if(f > -1 && f < i && g > -1 && g > i)
                {
                    i = g + 1;
                }

                String s1 = s.Substring(0, i);
                s = s.Substring(i + 1).Trim() + " ";

                i = s1.IndexOf("=");
                if(i != -1)
                {
                    String s2 = s1.Substring(i + 1);
                    int l1 = s2.Length;
                    if(l1 > 0 && s2[0] == '"')
                    {
                        s2 = s2.Substring(1, l1 - 1 - 1);
                    }
                    s1 = s1.Substring(0, i).ToUpper(CultureInfo.InvariantCulture);
                    props[s1] = s2;
                }
            }

            return props;
        }

        /// <summary>
        /// Number of rows that fit wholly in the data area, minus one, counted from the first row
        /// whatever the scroll. Example: 100 pixels and rows 20 high fit 5 rows, giving 4. No rows
        /// give 0.
        /// </summary>
        internal int pageSize()
        {
            if(rows.Count == 0) { return 0; }

            int cnt = -1;
            int h = Size.Height - GetAllHeadersHeight();

            if(this.HScroll)
            {
                h -= sb_width;
            }

            for(int i = 0; i < rows.Count; i++)
            {
                Row r = (Row)rows[i];
                h -= r.height;
                if(h < 0) { break; }
                cnt++;
            }
            return cnt;
        }

        /// <summary>
        /// Sets the scrollable area to the total column width by the total row height (deleted rows
        /// included) plus headers, then refreshes. Does nothing while painting is off.
        /// </summary>
        internal virtual void SetAutoScrollMinSize()
        {
            if(!paintEnabled) { return; }

			int width = 0;
			int height = 0;

			for(int i = 0; i < columns.Length; i++)
			{
				width += columns[i].Width;
			}

			for(int i = 0; i < rows.Count; i++)
			{
				height += ((Row)rows[i]).height;
			}

			height += GetAllHeadersHeight();

			this.AutoScrollMinSize = new Size(width, height);
            Refresh();
		}

        #region Cell editing

        /// <summary>
        /// Identity display order and new Column objects for col_num columns; earlier column
        /// settings are dropped.
        /// </summary>
        internal void initHeader() {
            orderCol = new int[col_num];
            columns = new Column[col_num];

            for (int i = 0; i < columns.Length; i++) {
                orderCol[i] = i;
            }

            for (int i = 0; i < columns.Length; i++) {
                columns[i] = new Column();
                columns[i].Order = i;
            }
        }

        /// <summary>
        /// Tab navigation from the edit cell or the selected cell. It ends editing, then steps
        /// through columns in display order, wrapping to the next or previous row at either end.
        /// Hidden columns are skipped, span-covered cells resolve to their spanning row, and the
        /// first cell editable by Tab is opened. When rows can't be selected, a further scan across
        /// rows looks for the next editable cell.
        /// </summary>
        private void editNextColumn(bool fwd) {
            if (SelectedCell == null) {
                if (!is_editable && !show_input_row) {
                    return;
                }

                if (edit_cell == null) {
                    return;
                }
            }

            Cell c = (edit_cell != null) ? edit_cell : this.SelectedCell;
            int idx = c.column;
            Row r = c.row;

            if (!TurnEditOff()) {
                return;
            }

            if (!is_editable) {
                if (!show_input_row || !object.ReferenceEquals(r, InputRow)) {
                    if (SelectedCell == null) {
                        return;
                    }
                }
            }

            int rid2 = -1;
            while (true) {
                int col1 = columns[idx].Order;

                col1 = col1 + (fwd ? 1 : -1);

                // Stepping back past the first column wraps to the last column of the previous
                // row.
                if (col1 < 0) {
                    col1 = columns.Length - 1;
                    rid2 = GetRowNumber(r) - 1;
                    if (rid2 < 0 || rid2 >= rows.Count) {
                        return;
                    }
                    r = (Row)rows[rid2];
                } else if (col1 >= columns.Length) {
                    col1 = 0;
                    rid2 = GetRowNumber(r) + 1;
                    if (rid2 <= 0 || rid2 >= rows.Count) {
                        return;
                    }
                    r = (Row)rows[rid2];
                } else {
                    rid2 = rows.IndexOf(r);
                }

                idx = orderCol[col1];
                if (!columns[idx].visible) { continue; }

                // A cell covered by a span is replaced by the spanning cell above it.
                while (r.cell(idx).rowspan == 0 && rid2 > 0) {
                    r = (Row)rows[rid2 = rid2 - 1];
                }

                if (r.cell(idx).rowspan == 0) { return; }

                if (r.cell(idx).isOnTabEnterEditable(true)) {
                    if (!object.ReferenceEquals(r, selected_row) && !object.ReferenceEquals(r, InputRow)) {
                        this.SetSelectedRow1(r);
                        this.showSelected(GetRowNumber(r));
                    }
                    editCell(r.row_id, idx);
                    return;
                }

                if (!may_select_row) {
                    Row r10 = r;
                    int i = idx;

                    while (GetRowNumber(r) < rows.Count) {
                        while (i < this.columns.Length) {
                            if (r.cell(i).isOnTabEnterEditable(true) && this.columns[i].visible) {
                                if (!object.ReferenceEquals(r, r10)) {
                                    this.SetSelectedRow1(r);
                                    this.showSelected(GetRowNumber(r));
                                }
                                if (r.cell(i).rowspan != 0) {
                                    editCell(r.row_id, i);
                                    return;
                                }

                                i = i + (fwd ? 1 : -1);
                            } else {
                                i = i + (fwd ? 1 : -1);
                            }

                        }

                        r = (Row)rows[GetRowNumber(r) + 1];
                        rid2 = rows.IndexOf(r);
                        i = 0;

                        while (r.cell(orderCol[i]).rowspan == 0 && rid2 > 0) {
                            r = (Row)rows[rid2 = rid2 - 1];
                        }
                    }
                }
            }
        }

        internal void editCell(string rowid, int col)
        {
            editCell(cells(rowid, col));
        }

        /// <summary>
        /// Opens the editor for a cell, but only in editable grids or for the input row while
        /// shown. The current edit must end first. The cell is scrolled into view and selected, and
        /// FireGridEditCell code 0 decides whether it enters edit mode; fillCombo runs either way.
        /// </summary>
        internal void editCell(Cell ec)
        {
            string rowid = (ec == null) ? null : ec.row.row_id;

            if(!is_editable && !(show_input_row && input_row_id.Equals(rowid)))
            {
                return;
            }

            if(!TurnEditOff())
            {
                return;
            }

            this.Focus();

            if(ec == null || !ec.IsEditable())
            {
                return;
            }

            MakeCellVisible(ec);
            ex_cell = ec;
            ec.comboFilled = false;
            SetSelectedCell(ec);

            bool canEdit = onEditCell0(ec);
            ec.fillCombo();
            if(canEdit)
            {
                edit_cell = ec;
                edit_cell.setEdit(true);
            }
        }

        internal void editCell(ICellComIncoming ec) 
        {
            editCell((Cell)ec);
        }

        internal bool onEditCell0(Cell ec)
        {
            return container.FireGridEditCell(0, ec.row.row_id, ec.column);
        }

        internal bool onEditCell10(Cell ec)
        {
            return container.FireGridEditCell(10, ec.row.row_id, ec.column);
        }

        /// <summary>
        /// Works out a scroll position that brings the cell fully into view. Horizontally it aligns
        /// the left edge when the cell starts left of the view or is wider than it, else the right
        /// edge. Vertically it does the same against the header band; input-row cells move only
        /// horizontally. Example: client width 300, cell from 250 to 350: scrolls right by 50.
        /// </summary>
        private void MakeCellVisible(Cell cell)
        {
            Rectangle bounds = getCellClientBounds(cell);
            Point oldPosition = AutoScrollPosition;
            oldPosition.X = -oldPosition.X;
            oldPosition.Y = -oldPosition.Y;
            Point newPosition = oldPosition;
            Size clientSize = this.ClientSize;
            int headerHeight = GetAllHeadersHeight();

            if(bounds.X < 0)
            {
                newPosition.X += bounds.X;
            }
            else if(bounds.Width > clientSize.Width)
            {
                newPosition.X += bounds.X;
            }
            else if(bounds.Right > clientSize.Width)
            {
                newPosition.X += bounds.Right - clientSize.Width;
            }

            if(!object.ReferenceEquals(cell.row, InputRow))
            {
                int top = bounds.Y - headerHeight;
                if(top < 0)
                {
                    newPosition.Y += top;
                }
                else
                {
                    int visibleHeight = clientSize.Height - headerHeight;
                    if(bounds.Height > visibleHeight)
                    {
                        newPosition.Y += top;
                    }
                    else if(bounds.Bottom > clientSize.Height)
                    {
                        newPosition.Y += bounds.Bottom - clientSize.Height;
                    }
                }
            }

            if(oldPosition != newPosition)
            {
                this.Invalidate();
                AutoScrollPosition = newPosition;
                // A paint may change the scroll range, so the target is applied again after the
                // next paint.
                desiredAutoScrollPositionAfterOnPaint = newPosition;
            }
        }

        #endregion

        #region ComboBox operations

        /// <summary>
        /// Pads with null entries or truncates so Count equals newCapacity, then sets Capacity.
        /// Example: Count 2 and newCapacity 5 add three nulls.
        /// </summary>
        internal static void SetCapacity(System.Collections.ArrayList a, int newCapacity) {
            if (newCapacity > a.Count) {
                a.AddRange(new Array[newCapacity - a.Count]);
            }
            else if (newCapacity < a.Count) {
                a.RemoveRange(newCapacity, a.Count - newCapacity);
            }
            a.Capacity = newCapacity;
        }

        /// <summary>
        /// Appends an empty list and returns its index.
        /// </summary>
        internal int addComboList() {
            int result = comboList == null ? 0 : comboList.Count;
            setComboList(new string[0], result);
            return result;
        }

        internal void setComboList(object v, int idx) {
            if (comboList == null) {
                comboList = System.Collections.ArrayList.Synchronized(new System.Collections.ArrayList(10));
            }

            if (idx >= comboList.Count) {
                SetCapacity(comboList, idx + 1);
            }
            comboList[idx] = v;
        }

        internal void setComboListValues(object v, int idx) {
            if (comboListValues == null) {
                comboListValues = System.Collections.ArrayList.Synchronized(new System.Collections.ArrayList(10));
            }

            if (idx >= comboListValues.Count) {
                SetCapacity(comboListValues, idx + 1);
            }
            comboListValues[idx] = v;
        }

        #endregion

        /// <summary>
        /// Setup on first paint. It creates the input row with its background color if shown and
        /// sets column widths from the pixel list, else the percentages, else equal shares. It
        /// creates the hidden editors and wires their events, marks the grid initialized and
        /// recomputes the scroll area.
        /// </summary>
        internal void Initialize(bool drawInputRow)
        {
            if(col_num == 0) { return; }

            if(show_input_row && InputRow == null)
            {
                InputRow = new Row(this, (string[])null, false, input_row_id, "'" + input_row_id + "'");
                string[] cs = new String[InputRow.contents.Count];
                for(int i = 0; i < cs.Length; i++) { cs[i] = input_row_bgcolor; }
                InputRow.SetCellsBgColor(cs);
                if(drawInputRow) { Refresh(); }
            }

            Size p = this.Size;

            if(this.initcw != null)
            {
                // Pixel widths are applied only while every column width is still 0; hidden
                // columns always get 0.
                bool length_changed = isEmpty(ColWidths);

                for(int i = 0; i < col_num; i++)
                {
                    if(!columns[i].visible) { columns[i].Width = 0; continue; }

                    if(length_changed || !columns[i].visible)
                    {
                        columns[i].Width = (i < initcw.Length) ? initcw[i] : 30;
                    }
                }
            }
            else if(this.initcwperc != null)
            {
                double ccw = (p.Width - (rows.Count > (pageSize() + 1) ? sb_width : 0)) / (double)100;

                for(int i = 0; i < col_num; i++)
                {
                    columns[i].Width = (int)(ccw * ((i < initcwperc.Length) ? initcwperc[i] : 10));
                }
            }

            else
            {
                // Equal shares by integer division. Example: width 400 and 3 columns give 133
                // each.
                int w = p.Width / col_num;

                for(int i = 0; i < col_num; i++)
                {
                    columns[i].Width = w;
                }
            }

            if(tf == null)
            {
                tf = new GridTextBox();
                tf.Multiline = true;
                tf.AutoSize = false;
                tf.KeyDown += OnChildElementKeyDown;
                tf.TextChanged += textValueChanged;
                tf.Visible = false;
                Controls.Add(tf);
            }

            if(tfc == null)
            {
                tfc = new GridComboBox();
                tfc.SelectedIndexChanged += OnComboBoxSelectedIndexChanged;
                tfc.KeyDown += OnChildElementKeyDown; 
                tfc.Visible = false;
                Controls.Add(tfc);
            }

            if(mvList == null)
            {
                mvList = new MVList();
                mvList.AttachToItemCheck(mvList_ItemCheck, true);
                mvList.PopupComboBox.KeyDown += OnChildElementKeyDown;
                mvList.PopupComboBox.Visible = false;
                Controls.Add(mvList.PopupComboBox);
            }

            initialized = true;
			SetAutoScrollMinSize();
        }

        /// <summary>
        /// True when every entry is 0, and for an empty array.
        /// </summary>
        internal bool isEmpty(int[] arr)
        {
            for(int i = 0; i < arr.Length; i++)
            {
                if(arr[i] != 0) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Vertical and horizontal scroll messages end editing before base processing, and the
        /// vertical one also repaints everything. When the menu has no items, WM_CONTEXTMENU goes
        /// to DefWndProc and skips base processing.
        /// </summary>
        protected override void WndProc(ref Message m) {
            var msg = m.Msg;

            switch (m.Msg) {
                case WM_VSCROLL:
                    Invalidate();
                    TurnEditOff();
                    break;
                case WM_HSCROLL:
                    TurnEditOff();
                    break;
                case WM_CONTEXTMENU:
                    if (contextMenu != null && contextMenu.Items.Count == 0) { 
                        DefWndProc(ref m);
                        return;
                    }
                    break;
            }

            base.WndProc(ref m);

            if (msg == WM_VSCROLL) {
                // Mono's scroll bar sends this for a click in its track before it moves: the position is read once it has.
                BeginInvoke((MethodInvoker)delegate { container.FireVScroll(AutoScrollPosition.Y); });
            }
        }

        /* Fires when the user wheels the mouse. */
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // Each wheel step is rescaled to a page: Delta becomes (pageSize()+1) rows of font
            // height, with the original sign. Example: pageSize 9 and 20-pixel rows give ±200. The
            // new position is then reported through FireVScroll.
            Invalidate();
            TurnEditOff();
            int delta;
            
            if(e.Delta > 0)
            {
                delta = (pageSize() + 1) * GetRowHeightFromFont(this.Font);
            }
            else
            {
                delta = -1 * (pageSize() + 1) * GetRowHeightFromFont(this.Font);
            }

            MouseEventArgs newArgs = new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, delta);
            base.OnMouseWheel(newArgs);

            container.FireVScroll(AutoScrollPosition.Y);
        }

        /* Fires when the value of the horizontal/vertical scroll bar changes. */
        protected override void OnScroll(ScrollEventArgs se)
        {
            // Track clicks on the vertical bar (large increments) are rescaled to the same page
            // amount as the wheel; other scroll types pass through. Editing ends first.
            TurnEditOff();
            Invalidate();

            if (se.ScrollOrientation == ScrollOrientation.VerticalScroll)
            {
                if (se.Type == ScrollEventType.LargeDecrement || se.Type == ScrollEventType.LargeIncrement)
                {
                    int delta;

                    if(se.NewValue > se.OldValue)
                    {
                        delta = (pageSize() + 1) * GetRowHeightFromFont(this.Font);
                    }
                    else
                    {
                        delta = -1 * (pageSize() + 1) * GetRowHeightFromFont(this.Font);
                    }

                    ScrollEventArgs newArgs = new ScrollEventArgs(se.Type, se.OldValue, se.OldValue + delta, se.ScrollOrientation);
                    base.OnScroll(newArgs);
                    return;
                }
            }

            base.OnScroll(se);
        }

        /// <summary>
        /// Clips a cell's client bounds to the area an editor may use. The top is kept below the
        /// header band, which for input-row cells is only the header row. The height is capped by
        /// the data area, the width by the client, and a negative height becomes 0. Example:
        /// headers 44 and a cell at y 30, height 20 give top 44, height 6.
        /// </summary>
        internal Rectangle GetMaximumWidgetBounds(Rectangle cellBounds, Row cellRow)
        {
            Size clientSize = this.ClientSize;
            int headerHeight = object.ReferenceEquals(cellRow, InputRow) ? this.GetHeaderHeight() : this.GetAllHeadersHeight();

            int maximumWidgetWidth = Math.Min(cellBounds.Width, clientSize.Width);

            int height = cellBounds.Height;
            int cellTop = cellBounds.Y;

            int top = (int)(headerHeight - cellBounds.Y);
            if(top > 0)
            {
                cellTop += top;
                height -= top;
            }

            height = Math.Min(height, clientSize.Height - headerHeight);

            if (height < 0)
            {
                height = 0;
            }

            return new Rectangle(cellBounds.X, cellTop, maximumWidgetWidth, height);
        }

        #region IInvalidatingControl

        private event InvalidatingControl.InvalidateHandler OnInvalidate
        {
            add { invalidateHandlers += value; }
            remove { invalidateHandlers -= value; }
        }

        event InvalidatingControl.InvalidateHandler IInvalidatingControl.OnInvalidate
        {
            add { OnInvalidate += value; }
            remove { OnInvalidate -= value; }
        }

        private void FireOnInvalidate(EventArgs e)
        {
            // Copied to a local first, so a handler removed during the call can't change the list
            // being invoked.
            var handlers = invalidateHandlers;
            if (handlers != null)
            {
                handlers(this, e);
            }
        }

        /// <summary>
        /// Notifies subscribers, then repaints the whole grid.
        /// </summary>
        void IInvalidatingControl.Invalidate(object sender, EventArgs e)
        {
            FireOnInvalidate(e);
            this.Invalidate();
        }

        void IInvalidatingControl.SuspendInvalidation()
        {
            // Suspend and resume must alternate; a second suspend or a resume without a suspend
            // throws.
            if (suspended)
            {
                throw new Exception();
            }
            suspended = true;
        }

        void IInvalidatingControl.ResumeInvalidation()
        {
            if (!suspended)
            {
                throw new Exception();
            }
            suspended = false;
            ((IInvalidatingControl)this).Invalidate(this, new EventArgs());
        }

        bool IInvalidatingControl.IsInvalidationSuspended
        {
            get { return suspended; }
        }

        /// <summary>
        /// Parent in the invalidation chain, set by whoever owns this grid.
        /// </summary>
        IInvalidatingControl IInvalidatingControl.Container
        {
            get { return parentContainer; }
            set { parentContainer = value; }
        }

        #endregion
    }
}

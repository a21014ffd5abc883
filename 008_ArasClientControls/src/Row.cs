/*
 * Grid rows, header rows and their helpers. RowsComparer orders rows by one column as a decimal,
 * date ticks or a case-insensitive string, and breaks ties by row_id. Header keeps the list of
 * header rows with the grid's own HeaderRow always last, and HeaderCell paints a gradient header
 * with a sort arrow and a border. Row owns one Cell per column in contents, has a height that
 * starts at the grid default and only grows, and sizes rowspan cells from the rows below it in
 * grid.rows. HeaderRow adds drag reordering of columns.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Web;

using System.Runtime.CompilerServices;


using System.Globalization;
using Aras.Client.Controls.ImageLoader;

namespace Aras.Client.Controls
{
    /// <summary>
    /// Compares two Row objects by the cell at colNumber; column supplies the type flags and the
    /// date format and locale used for parsing.
    /// </summary>
    internal class RowsComparer : System.Collections.IComparer
    {
        private Column column;
        private int colNumber;
        private bool ascending;
        public RowsComparer(Column column, int colNumber, bool ascending)
        {
            this.column = column;
            this.colNumber = colNumber;
            this.ascending = ascending;
        }
        /// <summary>
        /// Any value that fails to parse becomes decimal.MinValue, so in ascending order unparsable
        /// or empty cells sort before every valid number.
        /// </summary>
        private static decimal convertToDecimal(string s)
        {
            decimal d = decimal.MinValue;
            bool isConvertErrorHappens = false;
            try
            {
                d = InternalUtils.ParseToDecimal(s, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                isConvertErrorHappens = true;
            }

            if (isConvertErrorHappens)
            {
                d = decimal.MinValue;
            }

            return d;
        }

        /// <summary>
        /// When exception happens during parsing, double.MinValue is returned as a result
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private double getDateTimeTicks(string s)
        {
            // Ticks are stored as a double so both date keys can be compared with
            // double.CompareTo; the parse uses the column's inputFormat and inputLocale.
            double result;
            try
            {
                result = InternalUtils.ParseToDate(s, this.column.inputFormat, this.column.inputLocale, true).Ticks;
            }
            catch (Exception)
            {
                result = double.MinValue;
            }
            return result;
        }

        /// <summary>
        /// Compares two rows by the value of the sorted column as a number, a date or a string.
        /// </summary>
        /// <param name="x">Row 1</param>
        /// <param name="y">Row 2</param>
        /// <returns>Result of compare operation</returns>
        public int Compare(Object x, Object y)
        {
            Row r0 = (Row)x;
            Row r1 = (Row)y;

            int compVal = 0;
            // Both rows must hold at least colNumber + 1 entries in contents, and each entry must
            // be a Cell, or the cast or the index fails.
            string s0 = ((Cell)(r0.contents[colNumber])).GetValue();
            string s1 = ((Cell)(r1.contents[colNumber])).GetValue();

            System.Globalization.CultureInfo uiCulture = System.Globalization.CultureInfo.CurrentUICulture;

            // When a column is flagged as both numeric and date, the numeric branch wins.
            if (this.column.isNumeric)
            {
                decimal d0 = convertToDecimal(s0);
                decimal d1 = convertToDecimal(s1);
                compVal = d0.CompareTo(d1);
            }
            else if (this.column.isDate)
            {
                double d0 = getDateTimeTicks(s0);
                double d1 = getDateTimeTicks(s1);
                compVal = d0.CompareTo(d1);
            }
            else
            {
                // Plain text is compared without regard to case, using the current UI culture.
                compVal = string.Compare(s0, s1, true, uiCulture);
            }

            // The direction is applied before the tie-break. For example, values 3 and 5 give -1,
            // which becomes 1 when sorting descending.
            if (!this.ascending)
            {
                compVal = -compVal;
            }

            // Equal values fall back to row_id, compared after the reversal, so rows with the same
            // value keep a fixed id order in both directions and the sort gives a repeatable
            // result.
            if (compVal == 0)
            {
                // "stablize" the sorter
                compVal = string.Compare(r0.row_id, r1.row_id, true, uiCulture);
            }
            return compVal;
        }
    }

    /// <summary>
    /// Default colors and optional icons shared by one grid. HeaderCell reads headerBgColor,
    /// icon_up and icon_down from here, and the icons stay null until something assigns them.
    /// </summary>
    internal class GridProperties
    {
        internal Color textColor = Color.Black;
        internal Color bgColor = Color.White;
        internal Color headerBgColor = Color.White;
        internal Color hlBgColor = Color.DodgerBlue;
        internal Color hlTextColor = Color.White;
        internal Color borderColor = Color.LightGray;
        internal Color zebraColor1 = Color.White;
        internal Color zebraColor2 = Color.LightGray;

        internal Image icon_chk0 = null;
        internal Image icon_chk1 = null;
        internal Image icon_up = null;
        internal Image icon_down = null;
    }

    /// <summary>
    /// Holds the header rows of a grid, drawn top to bottom in list order.
    /// </summary>
    internal class Header
    {
        internal Grid grid;
        internal ArrayList hrows;

        /// <summary>
        /// Sums the heights of all header rows and falls back to 20 pixels when the sum is zero.
        /// For example, rows of 18 and 22 pixels give 40.
        /// </summary>
        internal int HeaderHeight
        {
            get
            {
                int r = 0;
                for (int i = 0; i < hrows.Count; i++)
                {
                    HeaderRow hrow = (HeaderRow)hrows[i];
                    r = r + hrow.height;
                }
                return r > 0 ? r : 20;
            }
        }

        internal Header(Grid grid)
        {
            this.grid = grid;
            // The synchronized list starts with the grid's HeaderRow as its only entry, and addRow
            // keeps it in the last position.
            this.hrows = System.Collections.ArrayList.Synchronized(new ArrayList(10));
            this.hrows.Add(grid.HeaderRow);
        }

        /// <summary>
        /// Builds a header row with an identity column order (0, 1, ..., n-1) and the given
        /// colspans.
        /// </summary>
        internal HeaderRow addRow(string[] labels, string[] colspans)
        {
            HeaderRow hrow = new HeaderRow(grid, labels);
            int[] order = new int[grid.columns.Length];
            for (int i = 0; i < order.Length; i++)
            {
                order[i] = i;
            }
            hrow.orderCol = order;
            hrow.Colspans = colspans;

            try
            {
                // Inserting at Count - 1 keeps the grid's HeaderRow last. For example, [A,
                // HeaderRow] becomes [A, new, HeaderRow].
                hrows.Insert(hrows.Count - 1, hrow);
            }
            catch (Exception ex)
            {
                // A failed insert is only written to standard error, and the new row is still
                // returned to the caller.
                System.Console.Error.WriteLine(ex.Message + ex.StackTrace);
            }
            return hrow;
        }

        /// <summary>
        /// Finds the range of columns a dragged column may move within: the span of the cell in the
        /// header row directly above that covers dragCol.
        /// </summary>
        internal Point getDragLimits(HeaderRow hrow)
        {
            Point limits = new Point(0, grid.columns.Length - 1);
            // n is the index of the row above. When hrow is the first row, or is not in the list
            // (IndexOf gives -1, so n is -2), the full column range is returned.
            int n = hrows.IndexOf(hrow) - 1;
            if (n < 0)
            {
                return limits;
            }
            HeaderRow hrow0 = (HeaderRow)hrows[n];
            for (int i = 0; i < hrow0.contents.Count; i++)
            {
                Cell cell = (Cell)hrow0.contents[i];
                // For example, if the cell at index 2 in the row above has colspan 3 and dragCol
                // is 3, and no earlier cell covers it, the limits become X = 2 and Y = 5.
                if (hrow.dragCol >= i && hrow.dragCol < (i + cell.colspan))
                {
                    limits.X = i;
                    limits.Y = i + cell.colspan;
                    break;
                }
            }
            return limits;
        }

    }

    internal class HeaderCell : Cell
    {
        internal bool pressed;
        internal bool sorted;
        internal bool ascending;
        internal bool dragged;

        /// <summary>
        /// The width is the measured text width plus 6 pixels of padding, or 10 pixels per
        /// character when no font is set, plus 10 pixels for the sort arrow. For example, text
        /// measuring 30 pixels gives 36, or 46 when the column is sorted.
        /// </summary>
        internal override int getPreferredWidth()
        {
            SizeF measuringSizeF = TextRenderer.MeasureText(this.CurrentValue, this.fm);
            int preferredWidth = (fm == null ? (CurrentValue.Length * 10) : (int)(measuringSizeF.Width)) + 6;
            if (sorted)
            {
                preferredWidth += 10;
            }
            return preferredWidth;
        }

        /// <summary>
        /// The gradient colors come from the system ProfessionalColors palette when the cell is
        /// created.
        /// </summary>
        internal Color toolStripGradientBeginColor = ProfessionalColors.ToolStripGradientBegin;
        internal Color toolStripGradientEndColor = ProfessionalColors.ToolStripGradientEnd;
        internal Color toolStripGradientMiddleColor = ProfessionalColors.ToolStripGradientMiddle;

        internal HeaderCell(Row parent, string s)
            : base(parent, s)
        {
            // Header cells are never numeric, and they take the header background color from the
            // grid properties.
            isNumeric = false;
            bgColor = row.grid.props.headerBgColor;
        }

        internal HeaderCell(Row parent)
            : base(parent)
        {
            isNumeric = false;
            bgColor = row.grid.props.headerBgColor;
        }

        internal override void Draw(Graphics g, Rectangle CellBounds, TextRenderHelper txtRenderer)
        {
            // fm is refreshed from font on every draw, so the measurements below use the current
            // font.
            this.fm = font;

            int width = CellBounds.Width;
            int height = CellBounds.Height;
            // An empty rectangle draws nothing, and the clip is left untouched.
            if ((width == 0) && (height == 0))
            {
                return;
            }

            // The clip is narrowed to the cell so that text and the icon cannot spill into
            // neighbouring cells, and the old clip is put back at the end.
            RectangleF clip = g.ClipBounds;
            RectangleF saveclip = CellBounds;
            saveclip.Intersect(clip);
            g.SetClip(saveclip);

            // n excludes the rightmost pixel column. A gradient brush needs a non-empty rectangle,
            // so cells one pixel wide or less use a solid brush in the middle color instead.
            int n = width - 1;
            int sortIconWidth = 8;

            Brush toolStripGradient_headercell_mouseDown;
            if (n > 0)
            {
                toolStripGradient_headercell_mouseDown = new LinearGradientBrush(CellBounds, toolStripGradientBeginColor, toolStripGradientEndColor, LinearGradientMode.Vertical);
            }
            else
            {
                toolStripGradient_headercell_mouseDown = new SolidBrush(toolStripGradientMiddleColor);
            }
            try
            {
                if (n > 0)
                {
                    // When the cell is drawn as the floating image of a column being dragged, the
                    // background is not filled and only the text, icon and border are painted over
                    // the header below.
                    if (!dragged)
                    {
                        g.FillRectangle(toolStripGradient_headercell_mouseDown, CellBounds.X, CellBounds.Y, n, height);
                    }

                    int nPikus = pressed ? 2 : 0;
                    if (sorted)
                    {
                        nPikus -= sortIconWidth + 3;
                    }
                    drawText(g, CellBounds, txtRenderer);
                }

                if (sorted)
                {
                    Image icon = null;
                    if (ascending)
                    {
                        icon = row.grid.props.icon_up;
                    }
                    else
                    {
                        icon = row.grid.props.icon_down;
                    }

                    int yPikus = 0;
                    // Top and Center use the same offset, which centres the text line. For
                    // example, a height of 20 and a font height of 14 give (20 + 14) / 2 - 4 + 1 =
                    // 14, and subtracting an 8-pixel icon gives 6. Bottom starts at the full
                    // height.
                    switch (ver_align)
                    {
                        case Alignment.Top:
                            yPikus += (height + (int)fm.GetHeight()) / 2 - 4 + 1;
                            break;
                        case Alignment.Center:
                            yPikus += (height + (int)fm.GetHeight()) / 2 - 4 + 1;
                            break;
                        case Alignment.Bottom:
                            yPikus += height;
                            break;
                    }

                    if (icon != null)
                    {
                        yPikus -= icon.Height;
                    }

                    // The arrow sits one pixel further right while the cell is pressed: 11 pixels
                    // from the right edge instead of 12.
                    int xPikus = pressed ? 3 : 4;

                    if (!dragged)
                    {
                        // A strip sortIconWidth + 5 = 13 pixels wide at the right edge is
                        // repainted so that text running under the arrow is covered.
                        g.FillRectangle(toolStripGradient_headercell_mouseDown, CellBounds.X + width - (sortIconWidth + 5), CellBounds.Y, sortIconWidth + 5, height);
                    }

                    if (icon != null)
                    {
                        g.DrawImage(icon, CellBounds.X + width - (sortIconWidth + xPikus), CellBounds.Y + yPikus);
                    }
                    n -= sortIconWidth + 4;
                }

                // A flat header skips the border entirely.
                if (!row.grid.headerFlat)
                {
                    DrawBorder(g, CellBounds.X, CellBounds.Y, width, height);
                }
            }
            finally
            {
                // The brush is disposed even if drawing throws.
                toolStripGradient_headercell_mouseDown.Dispose();
            }

            g.SetClip(clip);
        }

        /// <summary>
        /// Draws white edge lines. In the normal state, or while dragged, it draws a doubled bottom
        /// and right edge. In the pressed state it draws a doubled top edge and single left, right
        /// and bottom edges.
        /// </summary>
        private void DrawBorder(Graphics g, int x, int y, int w, int h)
        {
            using (Pen p = new Pen(Color.White))
            {
                if (!pressed || dragged)
                {
                    g.DrawLine(p, x, y, x + w - 2, y);
                    g.DrawLine(p, x, y, x, y + h - 2);
                    g.DrawLine(p, x, y + h - 1, x + w - 1, y + h - 1);
                    g.DrawLine(p, x + w - 1, y + h - 1, x + w - 1, y);
                    g.DrawLine(p, x + 1, y + h - 2, x + w - 2, y + h - 2);
                    g.DrawLine(p, x + w - 2, y + h - 2, x + w - 2, y + 1);
                }
                else
                {
                    g.DrawLine(p, x, y, x + w - 1, y);
                    g.DrawLine(p, x + 1, y + 1, x + w - 2, y + 1);
                    g.DrawLine(p, x, y, x, y + h - 1);
                    g.DrawLine(p, x + w - 1, y, x + w - 1, y + h - 1);
                    g.DrawLine(p, x, y + h - 1, x + w - 1, y + h - 1);
                }
            }
        }

        /// <summary>
        /// Header cells never show a checkbox, whatever the cell settings are.
        /// </summary>
        internal override bool ShowCheckbox()
        {
            return false;
        }

    }

    /// <summary>
    /// A data row whose cells live in contents, one per grid column, kept in column order so that
    /// each cell's column matches its position.
    /// </summary>
    public class Row : InvalidatingControl, IComparableRow
    {
        #region Interface

        #region Properties

        internal Grid grid;
        /// <summary>
        /// The row id; it is generated by the grid when the constructor receives a null or empty
        /// id.
        /// </summary>
        internal String row_id;

        /// <summary>
        /// ActionString
        /// </summary>
        internal String Action
        {
            get
            {
                return _action;
            }
            set
            {
                // Setting the action rebuilds action_params. Single quotes are removed, the text
                // is split on commas, and each part is keyed by its position. For example,
                // "'a','b',c" gives {0: a, 1: b, 2: c}. A null or empty action leaves the
                // dictionary empty.
                this._action = value;
                this.action_params = new System.Collections.Specialized.ListDictionary();
                if (!string.IsNullOrEmpty(value))
                {
                    String val = value.Replace("'", "");
                    String[] values = val.Split(new char[] { ',' });
                    for (int i = 0; i < values.Length; i++)
                    {
                        this.action_params.Add(i, values[i]);
                    }
                }

            }
        }       

        /// <summary>
        /// Get Height of Row
        /// </summary>
        /// <param name="IncludeNestedRows">The flag identifies that Height of Nested Rows must be included to Height of current row or not</param>
        /// <returns>Height of row in pixels</returns>
        internal int GetHeight(bool IncludeNestedRows)
        {
            // Starts from this row's height. When nested rows are included, the first cell with
            // rowspan > 0 decides the span, and the heights of the following rows in grid.rows are
            // added. For example, a height of 20 with rowspan 3 and next rows of 20 and 25 gives
            // 65.
            int summaryHeight = this.height;
            if (IncludeNestedRows && this.contents.Count > 0)
            {
                // for use_rowspan, if it's not rowspan, this code also works well
                Cell masterCell = null;
                for (int i = 0; i < this.contents.Count; i++)
                {
                    Cell cell = (Cell)this.contents[i];
                    if (cell.rowspan > 0)
                    {
                        masterCell = cell;
                        break;
                    }
                }

                if (masterCell != null && masterCell.rowspan > 1)
                {
                    // The spanned rows must exist at rowNumber + 1 and onward in grid.rows, or the
                    // index fails.
                    int rowNumber = grid.GetRowNumber(this);
                    for (int i = 1; i < masterCell.rowspan; i++)
                    {
                        Row nestedRow = (Row)grid.rows[rowNumber + i];
                        summaryHeight += nestedRow.height;
                    }
                }
            }

            return summaryHeight;
        }

        /// <summary>
        /// Get Width of Row
        /// </summary>
        /// <returns>Width of row in pixels</returns>
        internal int GetWidth()
        {
            // the best way will be measure the cells,
            // but then we should storage info about max cells widths
            // to column.Width (if we need it) - significant complication
            // so we will just calculate width by sum of cells.PreferredWidth
            int width = 0;
            for (int i = 0; i < this.contents.Count; i++)
            {
                Cell cell = (Cell)this.contents[i];
                width += cell.getPreferredWidth();
            }
            return width;
        }

        /// <summary>
        /// h is the total height a cell needs across every row it spans. The heights of the spanned
        /// rows below are subtracted to leave this row's share. For example, h = 60 with rowspan 3
        /// and rows below of 20 and 15 leaves 25. Without a cell, max_rowspan is used as the span.
        /// </summary>
        internal void SetHeightFromCellDraw(int h, Cell c)
        {
            int rowSpan = max_rowspan;
            if (c != null)
            {
                rowSpan = c.rowspan;
            }
            if (rowSpan > 1)
            {
                int rowNumber = grid.GetRowNumber(this);
                for (int i = 1; i < rowSpan; i++)
                {
                    Row nestedRow = (Row)grid.rows[rowNumber + i];
                    int nestedRowHeight = nestedRow.height;
                    h -= nestedRowHeight;
                }
            }
            
            // Growing the row sets both height and pref_height at once and skips the floor below.
            if (height < h)
            {
                height = pref_height = h;
                return;
            }
            // Otherwise only the preferred height is raised, and it is never left below the grid's
            // default row height.
            if (pref_height < h)
            {
                pref_height = h;
            }
            if (pref_height < grid.DefaultRowHeight)
            {
                pref_height = grid.DefaultRowHeight;
            }
        }

        /// <summary>
        /// The index is looked up in the grid on every read, so it follows any reordering of
        /// grid.rows.
        /// </summary>
        internal int Index { get { return grid.GetRowNumber(this); } }
        internal String GetRowId()
        {
            return row_id;
        }

        internal bool Select
        {
            set
            {
                // Setting the current value again returns at once, without touching the cells or
                // invalidation.
                if (selected == value) return;
                SuspendInvalidation();
                selected = value;
                for (int i = 0; i < contents.Count; i++)
                    ((Cell)contents[i]).setSelect(value);
                ResumeInvalidation();
            }
        }
        /// <summary>
        /// Values pair with cells by index and stop at whichever is shorter: extra values are
        /// ignored and extra cells keep their color.
        /// </summary>
        internal void SetCellsBgColor(String[] value)
        {
            SuspendInvalidation();
            for (int i = 0; i < contents.Count && i < value.Length; i++)
                ((Cell)contents[i]).SetBgColor(value[i]);
            ResumeInvalidation();
        }

        /// <summary>
        /// The setter wraps SetCellsTextColor in Suspend/ResumeInvalidation; calling
        /// SetCellsTextColor directly does not suspend.
        /// </summary>
        internal String[] CellsTextColor
        {
            set
            {
                SuspendInvalidation();
                SetCellsTextColor(value);
                ResumeInvalidation();
            }
        }

        internal void SetCellsTextColor(String[] val)
        {
            for (int i = 0; i < contents.Count && i < val.Length; i++)
                ((Cell)contents[i]).SetTextColor(val[i]);
        }

        internal String[] CellsFont
        {
            set
            {
                SuspendInvalidation();
                SetCellsFont(value);
                ResumeInvalidation();
            }
        }

        /// <summary>
        /// A cell whose SetFont throws is skipped, so one bad font string does not stop the
        /// remaining cells. This method suspends invalidation itself, so the CellsFont setter nests
        /// two suspensions.
        /// </summary>
        internal void SetCellsFont(String[] s)
        {
            SuspendInvalidation();
            for (int i = 0; i < contents.Count && i < s.Length; i++)
            {
                try
                {
                    ((Cell)contents[i]).SetFont(s[i]);
                }
                catch (Exception)
                {
                }
            }
            ResumeInvalidation();
        }

        internal String[] HorAligns
        {
            set
            {
                SuspendInvalidation();
                SetHorAligns(value);
                ResumeInvalidation();
            }
        }

        internal void SetHorAligns(String[] s)
        {
            // A null array is ignored, and aligns beyond the cell count are dropped.
            if (s == null)
            {
                return;
            }
            for (int i = 0; i < s.Length; i++)
            {
                if (i >= contents.Count)
                {
                    return;
                }
                ((Cell)(contents[i])).SetHorAlign(s[i]);
            }
        }

        internal String[] Colspans
        {
            set
            {
                // Each entry is parsed as an integer. A bad entry is written to standard error and
                // that cell keeps its previous colspan, and entries beyond the cell count are
                // ignored.
                for (int i = 0; i < value.Length; i++)
                {
                    if (i >= contents.Count)
                    {
                        break;
                    }
                    try
                    {
                        ((Cell)(contents[i])).colspan = int.Parse(value[i]);
                    }
                    catch (Exception ex)
                    {
                        System.Console.Error.WriteLine(ex.Message + ex.StackTrace);
                    }
                }
            }
        }

        #region For TreeTableView
        /// <summary>
        /// Null until the first read, when the getter fills in grid.DefaultRowHeight.
        /// </summary>
        private System.Nullable<int> _height;

        internal int height
        {
            get
            {
                if (grid != null)
                {
                    if (!this._height.HasValue)
                    {
                        this._height = grid.DefaultRowHeight;
                    }
                    // In rowspan mode, the first cell without a finished height calculation
                    // triggers setTruthfulHeightIfNeed on every cell of the row.
                    if (grid.use_rowspan)
                    {
                        bool changedCell = false;
                        for (int i = 0; i < contents.Count; i++)
                        {
                            Cell cell = (Cell)contents[i];
                            if (!cell.isTruthfulHeightCalculated)
                            {
                                changedCell = true;
                                break;
                            }
                        }

                        if (changedCell)
                        {
                            // the time for create and dispose "g2CalcHeight" is more then 99% for all "setTruthfulHeightIfNeed" methods
                            // so I am just create and dispose it one time, not for all cells
                            bool createGraphics = false;
                            // A Graphics that is already present is reused, and only one created
                            // here is disposed, so an outer caller's Graphics survives this call.
                            if (g2CalcHeight == null)
                            {
                                g2CalcHeight = grid.CreateGraphics();
                                createGraphics = true;
                            }
                            for (int i = 0; i < contents.Count; i++)
                            {
                                Cell cell = (Cell)contents[i];
                                cell.setTruthfulHeightIfNeed(g2CalcHeight);
                            }
                            if (createGraphics)
                            {
                                g2CalcHeight.Dispose();
                                g2CalcHeight = null;
                            }
                        }
                    }
                }
                // With grid null, _height must already hold a value, since reading Value of an
                // empty Nullable throws.
                return this._height.Value;
            }
            set
            {
                // The height only grows. The lifted comparison against a null _height is false, so
                // an assignment before the first read is ignored. For example, with 20 stored,
                // setting 15 keeps 20 and setting 30 stores 30.
                if (value > this._height)
                {
                    this._height = value;
                }
            }
        }

        public int Height
        {
            get { return height; }
            // The public Height follows the same grow-only rule as height.
            set { height = value; }
        }

        #endregion

        #endregion

        /// <summary>
        /// This value is used to define the rowspan of the row.
        /// </summary>
        internal int max_rowspan = 1;

        /// <summary>
        /// A collection of the params of the ActionString
        /// </summary>
        internal ListDictionary action_params = new ListDictionary();

        private String _action;

        /// <summary>
        /// user_datax starts null and is created by the first SetUserdata call that stores a
        /// non-null value.
        /// </summary>
        internal String user_data;
        internal Hashtable user_datax;

        internal bool selected = false;
        internal bool is_bold;
        /// <summary>
        /// The preferred height, raised by SetHeightFromCellDraw and floored at the grid's default
        /// row height.
        /// </summary>
        internal int pref_height;
        /// <summary>
        /// A per-row column display order. When null, Draw uses the grid's orderCol.
        /// </summary>
        internal int[] orderCol;

        internal String textColor;
        internal String font;
        internal String bgColor;
        internal bool is_strikeout;

        /// <summary>
        /// A Graphics shared by all cells of the row during one height pass, so it is created and
        /// disposed only once.
        /// </summary>
        internal Graphics g2CalcHeight;

        /// <summary>
        /// The edit state behind both the State property and the IComparableRow.State property, so
        /// the two always agree.
        /// </summary>
        private RowState _editState = RowState.NoChange;

        /// <summary>
        /// Use internal when the row is a new added row
        /// </summary>
        internal Row(Grid grid, string id)
        {
            this.grid = grid;
            // An empty id is replaced by grid.getUniqueId, so every row gets an id.
            this.row_id =  string.IsNullOrEmpty(id) ? grid.getUniqueId() : id;

            // Cell invalidations are routed to OnChildInvalidated through this list.
            contents = new InvalidationArrayList<InvalidatingControl>(this, this.OnChildInvalidated, 10);

            // _height is still null here, so this assignment is ignored by the grow-only setter.
            // The read on the next line then fills in the default height.
            height = grid.DefaultRowHeight;
            pref_height = height;
        }

        internal Row(Control parent, string id) : this(parent, null, true, id)
        {
        }

        internal Row(Control parent, string[] fields, string id) : this(parent, fields, true, id)
        {
        }

        internal Row(Control parent, string[] fields, bool drawSelf, string id) : this(parent, fields, drawSelf, id, null)
        {
        }

        /// <summary>
        /// parent must be a Grid, because it is cast to one. One cell is added per grid column, and
        /// fields, when given, must have at least that many entries.
        /// </summary>
        internal Row(Control parent, string[] fields, bool drawSelf, string id, string action)
            : this((Grid)parent, id)
        {
            bool hasFields = fields != null;
            int columnCount = grid.columns.Length;
            // Invalidation is suspended only when drawSelf is true, and it is resumed under the
            // same condition.
            if (drawSelf)
                this.SuspendInvalidation();
            for (int i = 0; i < columnCount; i++)
            {
                if (hasFields)
                {
                    contents.Add(new Cell(this, fields[i]));
                }
                else
                {
                    contents.Add(new Cell(this));
                }
            }
            // The action string is the action parameter, or the id when none is given.
            if (!string.IsNullOrEmpty(id))
            {
                this.Action = string.IsNullOrEmpty(action) ? id : action;
            }
            if (drawSelf)
            {
                this.ResumeInvalidation();
            }
            // The grid's horizontal aligns are applied after invalidation resumes; a null
            // hor_aligns leaves the cells unchanged.
            this.HorAligns = grid.hor_aligns;
        }

        /// <summary>
        /// Turns a cell's invalidation into row invalidations. A whole-row flag invalidates the
        /// entire row, and a named cell is forwarded with its immediate-repaint flag. Both can fire
        /// for one event. e is expected to be a CellInvalidateEventArgs, and the method always
        /// returns true.
        /// </summary>
        internal override bool OnChildInvalidated(object sender, EventArgs e)
        {
            if (grid != null)
            {
                CellInvalidateEventArgs cellInvEvArgs = e as CellInvalidateEventArgs;
                RowInvalidateEventArgs rowInvEvArgs = new RowInvalidateEventArgs();
                if (cellInvEvArgs.IsInvalidateWholeRow)
                    this.Invalidate(this, new EventArgs());
                if (cellInvEvArgs.Cell != null) // if child cell was specified, then we should invalidate rectangle for this cell
                {
                    rowInvEvArgs.Cell = cellInvEvArgs.Cell;
                    rowInvEvArgs.IsImmediateRepaint = cellInvEvArgs.IsImmediateRepaint;                    

                    this.Invalidate(this, rowInvEvArgs);
                }
            }
            return true;
        }

        /// <summary>
        /// Virtual so that HeaderRow can add HeaderCells instead of plain cells.
        /// </summary>
        internal virtual Cell AddCell()
        {
            return AddCell2();
        }

        /// <summary>
        /// For overloading
        /// </summary>
        internal Cell AddCell2()
        {
            Cell cell = new Cell(this);
            contents.Add(cell);
            // A cell added to a selected row is selected at once, matching the rest of the row.
            if (selected)
            {
                cell.setSelect(true);
            }
            return cell;
        }

        /// <summary>
        /// Deletes one cell.
        /// </summary>
        internal void DeleteCell(int index)
        {
            // Each cell after the removed one has its column decreased by one, so column stays
            // equal to position. For example, deleting index 1 of 4 turns columns 2 and 3 into 1
            // and 2.
            contents.RemoveAt(index);
            for (int i = index; i < contents.Count; i++)
                cell(i).column--;
        }

        /// <summary>
        /// If the cell has a colspan, then the width of each included columns are summed.
        /// </summary>
        internal int GetCellWidth(Cell cell)
        {
            // Adds the widths of the colspan columns starting at the cell's column. For example,
            // widths 50, 80 and 30 with colspan 2 from column 0 give 130, and a colspan of 0 gives
            // 0.
            int r = 0;
            int colNumber = cell.column;
            for (int i = 0; i < cell.colspan; i++)
                r += grid.columns[colNumber + i].Width;
            return r;
        }

        internal Size GetCellSize(Cell cell)
        {
            return GetCellSize(cell, grid.GetRowNumber(this));
        }

        /// <summary>
        /// RowNumber must be this row's index, because the heights of the rowspan - 1 rows after it
        /// are added.
        /// </summary>
        internal Size GetCellSize(Cell cell, int RowNumber)
        {
            int Width = GetCellWidth(cell);
            int Height = this.height;

            for (int i = 1; i < cell.rowspan; i++)
            {
                Row nestedRow = (Row)(this.grid.rows[RowNumber + i]);
                int nestedRowHeight = nestedRow.height;
                Height += nestedRowHeight;
            }
            
            return new Size(Width, Height);
        }

        /// <summary>
        /// Draw the row.
        /// Everything must be drawn in this function.
        /// </summary>
        /// <param name="g">Graphics that is to be drawn to.</param>
        /// <param name="StartPoint">Start point - without column deviation</param>
        /// <returns>true if row height was changed, else false</returns>
        internal virtual bool Draw(Graphics g, Point StartPoint, TextRenderHelper txtRenderer)
        {
            // The height is sampled before and after drawing, and the method reports whether it
            // changed.
            int oldHeight = height;

            int rowNumber = 0;
            // The row number is looked up only when a cell may span rows. Otherwise 0 is passed,
            // which GetCellSize uses only for rowspan > 1.
            if (max_rowspan > 1)
            {
                rowNumber = grid.GetRowNumber(this);
            }

            int[] tmp = orderCol;

            // the row does not have to be rendered by the grid, for example the integrated search dialog
            if (null == tmp)
            {
                tmp = grid.orderCol;
            }



            int startXPixel = 0;

            int cellNumber = 0;
            // tmp maps display position to column index, and the position advances by colspan so
            // covered columns are skipped. For example, with order [2, 0, 1] and a first cell of
            // colspan 1, column 2 is drawn first, then column 0.
            while ((cellNumber < contents.Count) && (cellNumber < tmp.Length))
            {
                int columnNumber = tmp[cellNumber];
                Cell cell = (Cell)contents[columnNumber];
                Size CellSize = GetCellSize(cell, rowNumber);
                
                // A cell with rowspan 0 is covered by a cell above it and is not drawn, but its
                // width still moves x forward.
                if (cell.rowspan > 0)
                {
                     cell.Draw(g, new Rectangle(startXPixel + StartPoint.X, StartPoint.Y, CellSize.Width, CellSize.Height), txtRenderer);
                }

                // A strikeout is two red one-pixel lines at the vertical middle of each cell.
                if (is_strikeout)
                {
                    using (Pen p = new Pen(Color.Red))
                    {
                        int pixHalfPos = StartPoint.Y + (CellSize.Height / 2);
                        g.DrawLine(p, startXPixel + StartPoint.X, pixHalfPos, startXPixel + StartPoint.X + CellSize.Width, pixHalfPos);
                        g.DrawLine(p, startXPixel + StartPoint.X, pixHalfPos + 1, startXPixel + StartPoint.X + CellSize.Width, pixHalfPos + 1);
                    }
                }

                startXPixel += CellSize.Width;
                cellNumber += cell.colspan;
            }

            int newHeight = height;
            return (newHeight != oldHeight);
        }

        /// <summary>
        /// Gets the values of all cells in the row.
        /// </summary> 
        internal String[] GetValues()
        {
            String[] r = new String[contents.Count];
            for (int i = 0; i < contents.Count; i++)
                r[i] = ((Cell)contents[i]).GetValue();
            return r;
        }

        /// <summary>
        /// Set the values of all cells in the row.
        /// </summary>
        /// <param name="v">Array of Strings.</param>
        internal void SetValues(String[] v)
        {
            SuspendInvalidation();
            // Values are paired with cells by index and stop at the shorter of the two arrays.
            for (int i = 0; i < contents.Count && i < v.Length; i++)
                ((Cell)contents[i]).SetValue(v[i]);
            ResumeInvalidation();
        }

        internal void SetTextBold()
        {
            SuspendInvalidation();
            for (int i = 0; i < contents.Count; i++)
                ((Cell)contents[i]).setTextBold();
            ResumeInvalidation();
        }

        internal void SetRowBold()
        {
            // The row's own bold flag is set only here. SetTextBold alone changes the font without
            // the flag, which TreeGrid.BoldStatus relies on for parent rows.
            is_bold = true;
            SetTextBold();
        }

        internal void SetTextNormal()
        {
            SuspendInvalidation();
            for (int i = 0; i < contents.Count; i++)
                ((Cell)contents[i]).setTextNormal();
            ResumeInvalidation();
        }

        internal void SetRowNormal()
        {
            is_bold = false;
            SetTextNormal();
        }

        internal bool IsRowBold()
        {
            return is_bold;
        }

        /// <summary>
        /// Plain rows never report an open point.
        /// </summary>
        internal bool IsOpenPoint(int x, int y)
        {
            return false;
        }

        internal void refresh()
        {
            // Does nothing when the row has no grid.
            grid?.cellChanged();
        }

        internal void SetUserdata(String _key, String _data)
        {
            // A null value removes the key. The synchronized table is created only on the first
            // non-null store.
            if (_data == null)
            {
                if (user_datax != null)
                {
                    user_datax.Remove((object)_key);
                }
            }
            else
            {
                if (user_datax == null)
                    user_datax = System.Collections.Hashtable.Synchronized(new Hashtable());
                user_datax[_key] = _data;
            }
        }

        internal String GetUserdata(String _key)
        {
            if (user_datax != null)
            {
                // A missing key yields null from the Hashtable.
                return (String)user_datax[_key];
            }
            return null;
        }

        internal Cell cell(int column)
        {
            return (Cell)contents[column];
        }

        #endregion

        #region IComparableRow Members

        IEquatable<object>[] IComparableRow.GetCellsArray()
        {
            // Returns a new array of the current cells; later changes to contents are not
            // reflected in it.
            Cell[] result = new Cell[contents.Count];
            for (int i = 0; i < contents.Count; i++)
            {
                result[i] = (Cell)this.contents[i];
            }
            return result;
        }

        RowState IComparableRow.State
        {
            get { return _editState; }
            set { _editState = value; }
        }

        #endregion

        #region IEditableRow Members

        internal RowState State
        {
            get { return _editState; }
            set { _editState = value; }
        }

        #endregion
    }

    /// <summary>
    /// Provides a separate Row for the grid header with its own default colors
    /// </summary>
    internal class HeaderRow : Row
    {
        /// <summary>
        /// dragging is cleared by EndDrag. While it is true, Draw paints the insertion marker and
        /// the floating column.
        /// </summary>
        internal bool dragging;
        /// <summary>
        /// The horizontal offset of the mouse inside the dragged column, set by BeginDrag.
        /// </summary>
        internal int dragX0;

        /// <summary>
        /// The HeaderCell being dragged to order the header columns.
        /// </summary>
        internal int dragCol;

        /// <summary>
        /// x position to draw the headercell being dragged.
        /// </summary>
        internal int cur_pos;

        /// <summary>
        /// The target display position, recomputed by each Draw during a drag and applied by
        /// EndDrag.
        /// </summary>
        internal int dragNewPos;

        /// <summary>
        /// TreeGrid.GetRow recognises this same literal to return the grid's header row.
        /// </summary>
        internal const string HROW_ID = "header_row";

        /// <summary>
        /// Passing a Grid selects the Row(Grid, string) constructor, which adds no cells, so
        /// contents hold only the HeaderCells added here.
        /// </summary>
        internal HeaderRow(Grid parent, int colNum)
            : base(parent, HROW_ID)
        {
            grid = parent;
            for (int i = 0; i < colNum; i++)
            {
                contents.Add(new HeaderCell(this));
            }
        }
        internal HeaderRow(Grid parent, String[] fields)
            : base(parent, HROW_ID)
        {
            grid = parent;
            for (int i = 0; i < fields.Length; i++)
            {
                contents.Add(new HeaderCell(this, fields[i]));
            }
        }

        internal HeaderRow(Grid grid) : base(grid, HROW_ID)
        {
        }


        /// <summary>
        /// Unlike the base, a new header cell does not take on the row's selection state.
        /// </summary>
        internal override Cell AddCell()
        {
            Cell cell = new HeaderCell(this);
            contents.Add(cell);
            return cell;
        }

        internal void BeginDrag(int col, int x)
        {
            // dragX0 ends up as x minus the widths of the columns shown before the dragged one.
            // For example, display widths of 100 and 60 before a column at order 2 and x = 175
            // give an offset of 15.
            dragCol = col;
            dragNewPos = grid.columns[dragCol].Order;
            dragX0 = x;
            for (int i = 0; i < grid.columns[dragCol].Order; i++)
                dragX0 -= grid.columns[grid.orderCol[i]].Width;
        }

        internal void EndDrag(int x)
        {
            dragging = false;
            // The position found by the last Draw is applied to the grid's column order.
            grid.setColumnOrder(dragCol, dragNewPos);
        }

        internal void DragTo(int x)
        {
            // Only the position is stored; the target column is worked out on the next Draw.
            cur_pos = x;
        }

        internal override bool Draw(Graphics g, Point StartPoint, TextRenderHelper txtRenderer)
        {
            int oldHeight = height;
            bool dragBeyondLastColumn = true;
            base.Draw(g, StartPoint, txtRenderer);
            if (dragging)
            {
                int startXPixel = 0;
                int newDragColumnNumber = 0;
                int curPos = cur_pos;
                // The target is the first display column whose right edge passes cur_pos, or
                // columns.Length when the pointer is past the last one. For example, widths 100,
                // 60 and 80 with cur_pos 130 give target 1 at x 100.
                for (int j = 0; j < grid.columns.Length; j++)
                {
                    int columnNumber = grid.orderCol[j];
                    if ((startXPixel + grid.columns[columnNumber].Width) > curPos)
                    {
                        newDragColumnNumber = j;
                        dragBeyondLastColumn = false;
                        break;
                    }
                    startXPixel += grid.columns[columnNumber].Width;
                }
                if (dragBeyondLastColumn)
                {
                    newDragColumnNumber = grid.columns.Length;
                }
                Brush blue = System.Drawing.Brushes.Blue;
                dragNewPos = newDragColumnNumber;
                // The marker is moved 2 pixels right at the left edge and 1 pixel left at the far
                // right, so it stays inside the header.
                if (startXPixel == 0)
                {
                    startXPixel = 2;
                }
                if (newDragColumnNumber == grid.columns.Length)
                {
                    startXPixel--;    // "-1" - then the dragCol unavailable at far right
                }
                // The insertion marker is a blue bar 3 pixels wide, ending at the target column's
                // left edge.
                g.FillRectangle(blue, startXPixel - 2, StartPoint.Y, 3, height);
                HeaderCell cell = (HeaderCell)contents[dragCol];
                // dragged is set only for this one draw, so the floating copy skips its background
                // while the normal copy drawn earlier keeps it.
                cell.dragged = true;
                // The floating cell follows the pointer, corrected for scrolling and for the grab
                // offset dragX0.
                cell.Draw(g, new Rectangle(StartPoint.X + cur_pos + grid.AutoScrollPosition.X - this.dragX0, StartPoint.Y, grid.columns[dragCol].Width, height), txtRenderer);
                cell.dragged = false;
            }

            int newHeight = height;
            return (newHeight != oldHeight);
        }
    }

    // An ID below the range specified here causes "Error executing ChangeEventListeners for control Main - Can't get events count"...
    internal abstract class GridComEventsInfo
    {
        /// <summary>
        /// LastEvent is 0x12 = 18 above FirstEvent, so the inclusive ID range holds 19 values,
        /// matching EventsNumber.
        /// </summary>
        internal const int EventsNumber = 19;

        internal const int FirstEvent = 0x60020000;
        internal const int LastEvent = 0x60020012;     
    }

    abstract internal class GridComIncomingInfo
    {
        internal const int MembersNumber = 14;

        internal const int FirstMember = 0x60020000;
        /// <summary>
        /// LastMember is FirstMember + 13, giving 14 inclusive IDs.
        /// </summary>
        internal const int LastMember = FirstMember + MembersNumber - 1;
    }
}

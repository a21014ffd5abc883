/*
 * Holds one grid cell. It stores the raw value and takes its edit kind, list, date, numeric and
 * locale settings from its own fields, or from the owning column when those fields are left unset.
 * Values come in through SetValue, setValueSafe, ValueFromCombo and the checkbox setters, which
 * map list keys to labels and reset the cached picture and checkbox state. A column Flyweight,
 * when present, registers or casts the stored string. Draw clips to the cell and paints the
 * background, then one of three things: an image from an img value, the grid's shared editor
 * control while editing, or text laid out by the nested innerHTML class. setEdit takes a snapshot
 * of the value so WasChanged and RollbackUserInput can compare against it or restore it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Aras.I18NUtils;

using Aras.Client.Controls.ImageLoader;
using Aras.Diagnostics;

namespace Aras.Client.Controls
{
    /// <summary>
    /// Exposed to COM with no generated class interface, so COM clients reach it only through
    /// ICellComIncoming. Equals compares cells by CurrentValue, and Clone copies the listed fields
    /// into a new cell on the same row.
    /// </summary>
    [ComVisible(true)]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    [GuidAttribute("AA945FC4-6087-4f44-AD65-4463A55E2F4F")]
    public class Cell : InvalidatingControl, ICellComIncoming, IEquatable<object>, ICloneable
    {
        internal static int DEFWIDTH = 80;
        /// <summary>
        /// Pixel width of the checkbox icon. innerHTML.draw advances the text past it, isCheckBox
        /// hit-tests against it, and getPreferredWidth adds it plus 4 pixels of padding.
        /// </summary>
        internal static int checkbox_width = 11;
        /// <summary>
        /// Per-character width estimate that getPreferredWidth uses when no laid-out text is
        /// cached: "Hello" gives 4 + 5 * 10 = 54 pixels.
        /// </summary>
        internal const int MINWIDTH = 10;
        /// <summary>
        /// Matches only a value that is exactly one img tag. The src may be in double quotes (group
        /// 1) or single quotes (group 2), with an optional self-closing slash. Any text around the
        /// tag makes the match fail, so that value is drawn as text.
        /// </summary>
        static System.Text.RegularExpressions.Regex pictureRegex = new System.Text.RegularExpressions.Regex
            (
                @"^<img\s+src\s*=\s*""([^""]*)""\s*/?>$|^<img\s+src\s*=\s*'([^']*)'\s*/?>$",
                System.Text.RegularExpressions.RegexOptions.Compiled |
                System.Text.RegularExpressions.RegexOptions.Singleline |
                System.Text.RegularExpressions.RegexOptions.CultureInvariant
            );

        /// <summary>
        /// One placeholder bitmap per thread, because a GDI+ bitmap must not be used from several
        /// threads at once. It is created on first use on each thread.
        /// </summary>
        [ThreadStatic]
        private static Bitmap _emptyBmp;
        private static Bitmap EmptyBmp
        {
            get
            {
                return _emptyBmp ?? (_emptyBmp = InitEmptyBmp());
            }
        }
        /// <summary>
        /// Builds a 1x1 fully transparent bitmap. The local is set to null only after SetPixel
        /// succeeds, so the finally block disposes the bitmap only if construction failed part way;
        /// in that case the exception propagates.
        /// </summary>
        private static Bitmap InitEmptyBmp()
        {
            Bitmap emptyBmp = null;
            Bitmap result = null;
            try
            {
                emptyBmp = new Bitmap(1, 1);
                emptyBmp.SetPixel(0, 0, Color.FromArgb(0, 255, 255, 255));
                result = emptyBmp;
                emptyBmp = null;
            }
            finally
            {
                if (emptyBmp != null)
                {
                    emptyBmp.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// -1 means the edit kind comes from the column's type. 1 is an input box, 2 a combo box
        /// and 3 a multi-value list, as read by IsInputbox, IsCombobox and IsMVList.
        /// </summary>
        internal int editType = -1;
        /// <summary>
        /// -1 means the column's list is used (see ComboListId). SetEditType asks the grid for a
        /// new list when a cell becomes a combo and no id is set yet.
        /// </summary>
        internal int comboListId = -1;
        /// <summary>
        /// Backing flag for isTruthfulHeightCalculated. setEdit clears it when editing starts so
        /// the row height is measured again.
        /// </summary>
        internal bool _isTruthfulHeightCalculated = false;

        /// <summary>
        /// Creates a cell with an empty value. The value still goes through the CurrentValue
        /// setter, so a column Flyweight registers it.
        /// </summary>
        internal Cell(Row parent) : this(parent, "") { }


        internal System.Drawing.Font fm;

        /// <summary>
        /// Padding in pixels. innerHTML.draw uses it for top and right alignment, and justify uses
        /// it when it computes the row height.
        /// </summary>
        internal int borderWidth = 3;
        /// <summary>
        /// State read from or written into the value's checkbox prefix: 0 unchecked, 1 checked. -1
        /// can be set only through CheckState.
        /// </summary>
        internal int checkState = 0;

        /// <summary>
        /// Cache for ShowCheckbox: -1 means not parsed yet, 0 no checkbox, 1 checkbox. setValueSafe
        /// resets it to -1 after every value it stores.
        /// </summary>
        internal int show_checkbox = -1;
        internal int column;   // current number of column
        internal int colspan = 1;
        internal int rowspan = 1;
        internal Row row;

        /// <summary>
        /// X offset of the checkbox icon from the cell's left edge. It is recorded while drawing
        /// and used by isCheckBox for hit-testing.
        /// </summary>
        internal float cbx = 0;

        /// <summary>
        /// Text layout from the most recent draw. getPreferredWidth uses its measured width when
        /// one exists.
        /// </summary>
        innerHTML html = null;

        internal Alignment hor_align = Alignment.Left;
        internal Alignment ver_align = Alignment.Top;
        internal Font font;
        internal Color bgColor;
        internal Color textColor;
        internal Color borderColor;
        /// <summary>
        /// Value from a previous generation. In redlinable grids innerHTML appends it after the
        /// current text as a struck-through part. drawText still draws when only this value is
        /// non-empty.
        /// </summary>
        internal String previousGenValue = null;

        /// <summary>
        /// Snapshot of CurrentValue taken by setEdit. WasChanged compares against it and
        /// RollbackUserInput restores it.
        /// </summary>
        private string savedValue;
        private string _currentValue;

        private Image _picture;

        /// <summary>
        /// Raw key of a combo selection, while CurrentValue holds the displayed label. For combo
        /// cells GetValue returns this in preference to CurrentValue.
        /// </summary>
        internal String listValue;
        internal String link;

        internal String bgImage;
        /// <summary>
        /// Loaded background image. setBgImage clears it, and drawBackground loads it again from
        /// bgImage when needed.
        /// </summary>
        internal Image bgPic;

        internal bool editable = true;
        internal bool selected = false;
        internal bool is_edit = false;
        internal bool comboFilled = false;
        internal bool strikeThrough = false;
        internal bool underline = false;
        internal bool borderRight = true;

        /// <summary>
        /// Per-cell overrides. InputLocale, InputFormat, IsDate and IsNumeric resolve each one
        /// against the column when it is left at null, empty or false.
        /// </summary>
        internal CultureInfo inputLocale = null;
        internal string inputFormat = "";
        internal bool isDate = false;
        internal bool isNumeric = false;
        internal int type = -1;


        /// <summary>
        /// Bound or Unbound. An unbound combo accepts typed text, which ValueFromCombo takes when
        /// the index is -1.
        /// </summary>
        internal ComboType comboType = ComboType.Bound;

        /// <summary>
        /// The column index is the number of cells the row already holds, so a cell gets the index
        /// it will have once appended. Font and colours start from the grid's defaults.
        /// </summary>
        internal Cell(Row parent, String s)
        {
            row = parent;
            CurrentValue = s;
            column = row != null && row.contents != null ? row.contents.Count : -1;
            font = row.grid.Font;
            textColor = row.grid.props.textColor;
            bgColor = row.grid.props.bgColor;
            borderColor = row.grid.props.borderColor;
        }

        /// <summary>
        /// Image drawn in place of text. The CurrentValue setter, setValueSafe and SetLink clear
        /// it, so the next drawContent runs TryInitPicture again.
        /// </summary>
        internal Image Picture
        {
            get { return _picture; }
            set { _picture = value; }
        }

        private bool IsPicture
        {
            get { return Picture != null; }
        }

        /// <summary>
        /// When the column has a Flyweight, reads pass the stored string through CastValue and
        /// writes pass it to RegisterValue. Both need the column index to lie inside the grid's
        /// column array; otherwise the raw string is used as is.
        /// </summary>
        internal String CurrentValue
        {
            get
            {
                if (column < row.grid.columns.Length
                    && row.grid.columns[column].Flyweight != null)
                {
                    return (string)row.grid.columns[column].Flyweight.CastValue(_currentValue);
                }
                return _currentValue;
            }
            set
            {
                // Clearing Picture makes the next drawContent run TryInitPicture again. A new img
                // value is then loaded, and a plain value is drawn as text.
                Picture = null;

                _currentValue = value;
                if (column < row.grid.columns.Length && row.grid.columns[column].Flyweight != null)
                {
                    row.grid.columns[column].Flyweight.RegisterValue(_currentValue);
                }
            }
        }

        /// <summary>
        /// The cell's editType wins; the column's type decides only when editType is -1. For
        /// example, in a column of type 2, a cell with editType -1 is a combo box but a cell with
        /// editType 1 is an input box.
        /// </summary>
        private bool IsInputbox
        {
            get { return (editType == 1) || ((editType == -1) && (row.grid.columns[column].type == 1)); }
        }

        private bool IsCombobox
        {
            get { return (editType == 2) || ((editType == -1) && (row.grid.columns[column].type == 2)); }
        }

        private bool IsMVList
        {
            get { return (editType == 3) || ((editType == -1) && (row.grid.columns[column].type == 3)); }
        }

        /// <summary>
        /// True when either the cell flag or the column flag is set. A null row returns false
        /// before the column is read.
        /// </summary>
        private bool IsDate
        {
            get
            {
                if (!this.isDate)
                    if (row == null || row.grid.columns[column] == null || !row.grid.columns[column].isDate)
                        return false;

                return true;
            }
        }

        /// <summary>
        /// When editType is 2, the cell's own comboType decides. When editType is -1, both the
        /// column's type and its comboType decide.
        /// </summary>
        private bool IsUnboundCombobox
        {
            get { return ((editType == 2) && (ComboType.Unbound == this.comboType)) || ((editType == -1) && (row.grid.columns[column].type == 2 && row.grid.columns[column].comboType.Equals(ComboType.Unbound))); }
        }

        /// <summary>
        /// True when either the cell flag or the column flag is set. Numeric cells are converted
        /// for display in getLabel and for editing in drawText.
        /// </summary>
        internal bool IsNumeric
        {
            get
            {
                if (!this.isNumeric)
                    if (row == null || row.grid.columns[column] == null || !row.grid.columns[column].isNumeric)
                        return false;

                return true;
            }
        }

        /// <summary>
        /// Uses the cell's format unless it is empty, then the column's format if the column has
        /// one. The result feeds date conversion in getLabel and in innerHTML's redline part.
        /// </summary>
        private string InputFormat
        {
            get
            {
                string inputFormat = this.inputFormat;
                if (string.IsNullOrEmpty(inputFormat) && row != null
                  && row.grid.columns[this.column] != null && row.grid.columns[this.column].inputFormat != null)
                    inputFormat = row.grid.columns[this.column].inputFormat;

                return inputFormat;
            }
        }

        private int Type
        {
            get
            {
                int type = this.type;
                if (type == -1 && row != null && row.grid.columns[this.column] != null)
                    type = row.grid.columns[this.column].type;

                return type;
            }
        }

        /// <summary>
        /// A null result is turned into the invariant culture by getLabel and innerHTML.
        /// </summary>
        internal CultureInfo InputLocale
        {
            get
            {
                CultureInfo inputLocale = this.inputLocale;
                if (inputLocale == null)
                    inputLocale = row != null && row.grid.columns[this.column] != null ? row.grid.columns[this.column].inputLocale : null;

                return inputLocale;
            }
        }
        /// <summary>
        /// Any negative id falls back to the column's list index, not only -1.
        /// </summary>
        internal int ComboListId
        {
            get
            {
                return (comboListId <= -1 ? row.grid.columns[this.column].list : comboListId);
            }
        }

        /// <summary>
        /// Returns true, meaning no measuring is needed, unless the cell is an input box with a
        /// non-empty value whose height has not been measured. setTruthfulHeightIfNeed skips its
        /// work when this is true.
        /// </summary>
        internal bool isTruthfulHeightCalculated
        {
            get
            {
                var result = this._isTruthfulHeightCalculated;
                result = result || !IsInputbox || this.CurrentValue == null || string.IsNullOrEmpty(this.CurrentValue);
                return result;
            }
            set
            {
                this._isTruthfulHeightCalculated = value;
            }
        }

        /// <summary>
        /// Sets the value from a combo index. The label comes from comboList and the key from
        /// comboListValues at the same index. With labels ["Red","Blue"], keys ["r","b"] and index
        /// 1, CurrentValue becomes "Blue" and listValue "b". Index -1 on an unbound combo takes the
        /// editor's typed text for both. An index out of range stores an empty CurrentValue.
        /// </summary>
        internal int ValueFromCombo
        {
            set
            {
                if (IsCombobox)
                {
                    int listX = this.ComboListId;
                    string[] list = null;
                    string s = string.Empty;
                    if (listX > -1)
                    {
                        if (row.grid.comboList != null)
                        {
                            list = (string[])row.grid.comboList[listX];
                            if (list != null && value > -1 && value < list.Length)
                                s = this.listValue = list[value];
                            else if (list != null && value == -1 && IsUnboundCombobox)
                                s = this.listValue = row.grid.tfc.Text;
                        }
                        // Replaces listValue with the key when a keys list exists. Without one,
                        // listValue keeps the label set above.
                        if (row.grid.comboListValues != null)
                        {
                            list = (string[])row.grid.comboListValues[listX];
                            if (list != null && value > -1 && value < list.Length)
                                listValue = list[value];
                            else if (list != null && value == -1 && IsUnboundCombobox)
                                listValue = row.grid.tfc.Text;
                        }
                        this.CurrentValue = s;

                        // When the grid uses row spans, the ExcelGrid container is passed the
                        // changed cell through updateCell.
                        if (row.grid.use_rowspan)
                            ((ExcelGrid)(object)row.grid.container).updateCell(this);
                    }
                }
            }
        }

        /// <summary>
        /// If the column has text_invert, the text uses the inverse of the background. Otherwise a
        /// selected cell XORs the grid's highlight text colour with its own. If that zeroes the
        /// alpha byte, adding -16777216 (0xFF000000) makes the result opaque. For example,
        /// 0xFFFFFFFF XOR 0xFF000000 is 0x00FFFFFF, which becomes 0xFFFFFFFF.
        /// </summary>
        internal Color FGColor
        {
            get
            {
                if (row.grid.columns[this.column].text_invert)
                    return InvertColor(this.BGColor);
                else
                {
                    var invertBg = row.grid.props.hlTextColor.ToArgb() ^ textColor.ToArgb();
                    Color color = selected ? Color.FromArgb(invertBg) : textColor;
                    if (color.A == 0 && selected)
                    {
                        color = Color.FromArgb(-16777216 + invertBg);
                    }
                    return color;
                }
            }
        }

        /// <summary>
        /// In zebra grids, rows at an even position use zebraColor1 and the others zebraColor2.
        /// That base, or the highlight when selected, applies only if the column has bg_invert and
        /// either the grid has bg_invert or the cell still has the grid's default background. In
        /// every other case the cell's own bgColor is returned, even while selected.
        /// </summary>
        internal Color BGColor
        {
            get
            {
                Color selectedColor = (row.grid.zebra) ? ((row.grid.GetRowNumber(row.row_id) % 2 == 0) ? row.grid.props.zebraColor1 : row.grid.props.zebraColor2) : bgColor;
                if (row.grid.columns[this.column].bg_invert && (row.grid.bg_invert || bgColor.Equals(row.grid.props.bgColor)))
                {
                    if (selected)
                        return row.grid.props.hlBgColor;
                    else
                        return selectedColor;
                }
                else
                    return bgColor;
            }
            set
            {
                bgColor = value;
            }
        }

        /// <summary>
        /// A lone "*" is ignored, and a leading "**" loses one star: "**abc" is stored as "*abc".
        /// Every other value, null included, goes to setValueSafe.
        /// </summary>
        internal String ValueSafeA
        {
            set
            {
                if (value != null)
                {
                    if (value.Equals("*")) return;
                    if (value.Length > 1 && value[0] == '*' && value[1] == '*')
                        value = value.Substring(1);
                }
                setValueSafe(value);
            }
        } // ValueSafeA

        /// <summary>
        /// Parses "family-style-size", the form fontToStr writes. The last dash-separated piece is
        /// the size, and the second piece may be "italic" or "bold". "Tahoma-bold-10" gives Tahoma
        /// 10 bold, "Tahoma-10" gives Tahoma 10 regular, and null gives Arial 9. A last piece that
        /// is not a number makes Int32.Parse throw.
        /// </summary>
        internal static Font Str2Font(String value)
        {
            String family = "Arial";
            int size = 9;
            FontStyle style = FontStyle.Regular;

            if (value != null)
            {
                String[] fd = value.Trim().Split('-');
                family = fd[0];
                if (fd.Length > 1)
                {
                    size = Int32.Parse(fd[fd.Length - 1]);
                    if (fd[1].Equals("italic"))
                        style = style | FontStyle.Italic;
                    if (fd[1].Equals("bold"))
                        style = style | FontStyle.Bold;
                }
            }
            return new Font(family, size, style);
        } // Str2Font


        /// <summary>
        /// Inverts each RGB channel and returns an opaque colour: (200,100,0) becomes (55,155,255).
        /// </summary>
        private Color InvertColor(Color source)
        {
            return Color.FromArgb(255 - source.R, 255 - source.G, 255 - source.B);
        }

        /// <summary>
        /// Refills the grid's shared combo editor for this cell. It stores Bound or Unbound on both
        /// the cell and the editor, adds the labels, and selects the label whose key equals
        /// GetValue(). If no key matches, the raw CurrentValue is added as an extra item and
        /// selected. Setting comboFilled stops drawText from refilling the editor on every paint.
        /// </summary>
        private void fillCombo(ComboType comboType)
        {
            if (!IsCombobox)
                return;

            Grid.GridComboBox cb = row.grid.tfc;
            cb.Items.Clear();

            // Store the combobox type in a local variable as it can be changed at the end of this method.
            var localComboType = ComboType.Bound;
            if (this.IsUnboundCombobox || comboType.Equals(ComboType.Unbound))
                localComboType = ComboType.Unbound;
           
            cb.ComboType = this.comboType = localComboType;

            bool ok = true;
            int idx = this.ComboListId;
            // Get the value of the cell.
            String s = this.GetValue();
            String[] keys, values;
            int i;

            if (idx > -1 && row.grid.comboList != null)
            {
                keys = (String[])row.grid.comboList[idx];
                values = (String[])(row.grid.comboListValues != null ? row.grid.comboListValues[idx] : null);

                // Without a keys list, the labels also act as keys.
                if (values == null) values = keys;

                for (i = 0; i < values.Length; i++)
                {
                    cb.Items.Add(keys[i]);
                    // The ok flag makes only the first matching key select an item, so duplicate
                    // keys later in the list are ignored.
                    if (ok && s != null && s.Equals(values[i]))
                    {
                        ok = false;
                        cb.SelectedIndex = i;
                    }
                }
            }

            // No value selected earlier -> set raw value from the cell as a value of the combobox
            if (ok && s != null)
            {
                ok = false;
                cb.Items.Add(CurrentValue);
                cb.SelectedIndex = cb.Items.Count - 1;
            }

            // value/combobox is not filled with any value(s) or is filled with an empty value
            // -> select first item (this item has an empty value which is the default behavior)
            if (ok && cb.Items.Count > 0 && string.IsNullOrEmpty(cb.Items[0].ToString()) && cb.SelectedIndex == -1)
                cb.SelectedIndex = 0;

            comboFilled = true;
        }

        /// <summary>
        /// A picture that fits is drawn at natural size, centred horizontally at the top. Otherwise
        /// it is scaled by cell height / image height and centred. A 100x50 image in an 80x25 cell
        /// gets a factor of 0.5, giving 50x25 at an x offset of (80 - 50) / 2 = 15.
        /// </summary>
        private void DrawPicture(System.Drawing.Graphics g, Rectangle CellBounds)
        {
            if (Picture == null)
                return;

            var orgW = Picture.Width;
            var orgH = Picture.Height;

            var cellW = CellBounds.Width;
            var cellH = CellBounds.Height;

            if (orgW == -1 || orgH == -1)
                return;

            double modifier = (double)cellH / (double)orgH;
            Rectangle dstRectangle = orgW <= cellW && orgH <= cellH
                            ? new Rectangle(CellBounds.X + (CellBounds.Width - orgW) / 2, CellBounds.Y, orgW, orgH)
                            : new Rectangle((int)(CellBounds.X + (cellW - orgW * modifier) / 2d), CellBounds.Y, (int)(orgW * modifier), CellBounds.Height);
            g.DrawImage(Picture, dstRectangle, new Rectangle(0, 0, orgW, orgH), GraphicsUnit.Pixel);
        }

        /// <summary>
        /// A value of zero or less leaves rowspan unchanged but still repaints the row. The row
        /// keeps the largest span among its cells in max_rowspan.
        /// </summary>
        internal void setRowSpan(int value)
        {
            if (value > 0)
            {
                this.rowspan = value;
                if (row.max_rowspan < rowspan)
                    row.max_rowspan = rowspan;
            }
            this.Invalidate(true);
        }

        /// <summary>
        /// Stores a value given as a key. A combo cell keeps the key in listValue and shows the
        /// label at the same index in comboList; a key that is not found is shown as is. A
        /// multi-value list turns its keys into labels through the grid's MVList, or a new MVList
        /// when the grid has none.
        /// </summary>
        internal void setValueSafe(String value)
        {
            if (column < row.grid.columns.Length && IsCombobox)
            {
                listValue = value;
                int id = this.ComboListId;
                String[] list = null;
                if (id > -1)
                {
                    int i = -1;
                    if (row.grid.comboListValues != null)
                    {
                        list = (String[])row.grid.comboListValues[id];
                        if (list != null)
                            for (int j = 0; j < list.Length; j++)
                                if ((object)value == (object)(list[j]) || (value != null && value.Equals(list[j])))
                                {
                                    i = j;
                                    break;
                                }
                    }
                    if (i != -1 && row.grid.comboList != null)
                    {
                        list = (String[])row.grid.comboList[id];
                        if (list != null && i < list.Length) value = list[i];
                    }
                }
            }
            if (column < row.grid.columns.Length && IsMVList)
            {
                String[] labels = (String[])row.grid.comboList[ComboListId];
                String[] values = (String[])(row.grid.comboListValues != null ? row.grid.comboListValues[ComboListId] : null);
                if (values == null)
                    values = labels;

                MVList mvList;
                if (row.grid.mvList == null)
                    mvList = new MVList();
                else
                    mvList = row.grid.mvList;
                value = mvList.GetLabels(labels, values, value);
            }
            if (CurrentValue != value || (value != null && value.StartsWith("<img")))
                Picture = null;
            CurrentValue = value;
            // Resetting the cache makes ShowCheckbox parse the new value instead of returning the
            // old answer.
            show_checkbox = -1;
            ShowCheckbox();
            if (row.grid.use_rowspan)
                ((ExcelGrid)(object)row.grid.container).updateCell(this);
        } // setValueSafe

        /// <summary>
        /// Returns the display text. Header cells and empty values return CurrentValue unchanged.
        /// Combo keys map to their labels, and multi-value lists go through MVList.GetLabels. Dates
        /// and numbers are converted from neutral form by the grid's converter into the input
        /// locale (invariant when none); if conversion throws, the raw value is returned.
        /// </summary>
        internal String getLabel()
        {
            Column c = row.grid.columns[column];


            CultureInfo inv = CultureInfo.InvariantCulture;
            CultureInfo locale = (InputLocale != null) ? InputLocale : inv;

            String value = GetValue();

            if (this is HeaderCell)
                return CurrentValue;

            if (string.IsNullOrEmpty(value))
                return CurrentValue;

            if (IsCombobox)
            {
                int id = this.ComboListId;
                String[] list = null;
                if (id > -1)
                {
                    int i = -1;
                    if (row.grid.comboListValues != null)
                    {
                        list = (String[])row.grid.comboListValues[id];
                        if (list != null)
                            for (int j = 0; j < list.Length; j++)
                                if ((object)value == (object)(list[j]) || (value != null && value.Equals(list[j])))
                                {
                                    i = j;
                                    break;
                                }
                    }
                    if (i != -1 && row.grid.comboList != null)
                    {
                        list = (String[])row.grid.comboList[id];
                        if (list != null && i < list.Length) value = list[i];
                    }
                }

                // When no label is found, the key itself is returned.
                return value ?? CurrentValue;
            }

            if (IsMVList)
            {
                if (ComboListId > -1 && row.grid.comboList != null)
                {
                    String[] labels = (String[])row.grid.comboList[ComboListId];
                    String[] values = (String[])(row.grid.comboListValues != null ? row.grid.comboListValues[ComboListId] : null);
                    if (values == null)
                        values = labels;

                    value = (String)row.grid.mvList.GetLabels(labels, values, value);
                }

                return (String)value;
            }

            if (this.IsDate)
            {
                string DateLabel = value;

                if (c != null)
                {
                    // value must be in a full GMT format('yyyy-mm-ddThh:mm:ss')
                    I18NConverter converter = row.grid.converter2N;
                    try
                    {
                        DateLabel = converter.ConvertToOrFromNeutral(CurrentValue, "date", false, this.InputFormat, locale.Name, null);
                    }
                    catch
                    {
                        DateLabel = CurrentValue;
                    }
                }

                return DateLabel;
            }

            if (this.IsNumeric)
            {
                string NumericLabel = CurrentValue;

                if (c != null)
                {
                    I18NConverter converter = row.grid.converter2N;
                    try
                    {
                        NumericLabel = converter.ConvertToOrFromNeutral(CurrentValue, "decimal", false, "", locale.Name, null);
                    }
                    catch
                    {
                        NumericLabel = CurrentValue;
                    }
                }

                return NumericLabel;
            }

            return CurrentValue;
        }

        internal void InitValue(String s)
        {
            setValueSafe(s);
        }

        internal String getLink()
        {
            return link;
        }

        /// <summary>
        /// A blank value is ignored when no image is set. Otherwise the path is stored and bgPic is
        /// cleared, so drawBackground loads the new image.
        /// </summary>
        internal void setBgImage(String value)
        {
            if (bgImage != null || (value != null && value.Trim().Length > 0))
            {
                bgImage = value;
                bgPic = null;
                this.Invalidate(true);
            }
        }

        internal void setSelect(bool value)
        {
            selected = value;
            Invalidate(false);
        } // setSelect

        /// <summary>
        /// Returns the picture width if there is one. Otherwise it adds 4 pixels of padding, plus
        /// the checkbox width and 4 more when a checkbox is shown, to either the last layout's
        /// measured width or 10 pixels per character. The checkbox prefix up to the first '&gt;' is
        /// not counted. With no layout and a null value the result is 0.
        /// </summary>
        internal virtual int getPreferredWidth()
        {
            if (Picture != null)
                return Picture.Width;

            String s = CurrentValue;
            int res = 4;
            if (ShowCheckbox())
            {
                s = s.Substring(s.IndexOf(">") + 1);
                res += Cell.checkbox_width + 4;
            }
            int width = 0;
            if (html != null)
                width = res + (int)html.width;
            else if (s != null)
                width = res + s.Length * MINWIDTH;

            return width;
        } // getPreferredWidth

        /// <summary>
        /// Keeps only the last six hex digits and forces full alpha: "#00FF00" becomes "ff00FF00",
        /// parsed as 0xFF00FF00. Strings shorter than six characters, or with invalid hex, return
        /// DefaultValue.
        /// </summary>
        internal static Color Str2Color(String c, Color DefaultValue)
        {
            Color color = DefaultValue;
            if (c != null)
            {
                c = c.Trim();
                if (c.Length >= 6)
                {
                    String r1 = "ff" + c.Substring(c.Length - 6, 6);
                    try
                    {
                        color = Color.FromArgb(System.Convert.ToInt32(r1, 16));
                    }
                    catch (Exception) { }
                }
            }
            return color;
        }

        /// <summary>
        /// Only the first letter counts, in any case, so "top", "Bottom" and "c" all work. Any
        /// other letter is ignored and causes no repaint.
        /// </summary>
        internal void setVerAlign(String value)
        {
            if (value == null || value.Length == 0)
                return;
            char c = value.ToLower(CultureInfo.InvariantCulture)[0];

            if (c == 't')
                ver_align = Alignment.Top;
            else if (c == 'b')
                ver_align = Alignment.Bottom;
            else if (c == 'c')
                ver_align = Alignment.Center;
            else return;
            Invalidate(false);
        } // setVerAlign

        internal String getVerAlign()
        {
            if (ver_align == Alignment.Top)
                return "t";
            else if (ver_align == Alignment.Bottom)
                return "b";
            else if (ver_align == Alignment.Center)
                return "c";
            return "";
        } // getVerAlign

        /// <summary>
        /// Enter always starts editing an editable cell that is not a checkbox. Tab first asks the
        /// grid through onEditCell10.
        /// </summary>
        internal bool isOnTabEnterEditable(bool isTab)
        {
            if (IsEditable() && !IsCheckbox())
            {
                if (!isTab)
                    return true;
                else
                    return row.grid.onEditCell10(this);
            }
            return false;
        } // isOnTabEnterEditable


        internal void setStrikeThrough(bool value)
        {
            this.strikeThrough = value;
            this.Invalidate(false);
        } // setStrikeThrough

        internal bool isStrikeThrough()
        {
            return this.strikeThrough;
        } // isStriketrhough

        internal void setUnderline(bool value)
        {
            this.underline = value;
            this.Invalidate(false);
        } // setUnderline

        internal bool isUnderline()
        {
            return this.underline;
        } // setUnderline

        /// <summary>
        /// Restores the value captured by the most recent setEdit call.
        /// </summary>
        internal void RollbackUserInput()
        {
            CurrentValue = savedValue;
        }

        internal void fillCombo()
        {
            fillCombo(ComboType.Bound);
        }

        /// <summary>
        /// Parses the checkbox prefix once and caches the answer in show_checkbox. With a quoted
        /// state, the text between the quote after '=' and the last occurrence of that quote
        /// anywhere in the value is parsed: &lt;checkbox state="1"/&gt;Yes gives 1. Without quotes,
        /// only the one character after '=' is read. A state that fails to parse leaves checkState
        /// unchanged but still reports a checkbox.
        /// </summary>
        internal virtual bool ShowCheckbox()
        {
            if (show_checkbox == 0)
                return false;
            if (show_checkbox == 1)
                return true;

            if (CurrentValue != null && CurrentValue.StartsWith("<checkbox"))
            {
                try
                {
                    int idx = CurrentValue.IndexOf("=");
                    if (idx > 0)
                    {
                        int offset = 1;
                        int last = idx + 2; //for unquoted 
                        ///For unquoted, there must be a space between "<checkbox state=00000>..."
                        if (CurrentValue[idx + 1] == '\"' || CurrentValue[idx + 1] == '\'')
                        {
                            offset = 2;
                            last = CurrentValue.LastIndexOf(CurrentValue[idx + 1]);
                        }
                        try
                        {
                            checkState = Int32.Parse(CurrentValue.Substring(idx + offset, last - (idx + offset)));
                        }
                        catch (Exception) { }
                        show_checkbox = 1;
                        return true;
                    }
                }
                catch (Exception) { }
            }
            show_checkbox = 0;
            return false;
        } // ShowCheckbox

        /// <summary>
        /// For a value that is exactly one img tag, loads the picture through the column
        /// Flyweight's loader when there is one, otherwise through a CellImageLoader. If the src is
        /// empty, or the loader sets no Picture, the transparent placeholder is used. IsPicture
        /// then becomes true, so drawContent does not try again until the value changes.
        /// </summary>
        private void TryInitPicture()
        {
            var value = CurrentValue;
            if (!string.IsNullOrEmpty(value))
            {
                var match = pictureRegex.Match(value);

                if (match.Success)
                {
                    var filePath = match.Groups[1].Value;
                    var imgStream = match.Groups[2].Value;

                    var url = string.IsNullOrEmpty(filePath)
                        ? (string.IsNullOrEmpty(imgStream) ? null : imgStream)
                        : filePath;

                    if (string.IsNullOrEmpty(url))
                    {
                        this.Picture = EmptyBmp;
                        return;
                    }

                    if (row.grid.columns[column].Flyweight == null)
                        new CellImageLoader(url, this).LoadImages();
                    else
                        row.grid.columns[column].Flyweight.GetImageLoader(_currentValue, this).LoadImages();
                    
                    if (this.Picture == null)
                        this.Picture = EmptyBmp;
                }
            }
        }

        /// <summary>
        /// Limits drawing to the part of the cell inside the current clip, then paints background,
        /// content and border, and restores the original clip. For a cell at x=40 with width 100
        /// and a clip starting at x=50, the effective rectangle starts at x=50 with width 90 before
        /// the intersection. While editing with the input helper enabled, the helper's width is
        /// taken from the right edge for its icon.
        /// </summary>
        internal virtual void Draw(Graphics g, Rectangle CellBounds, TextRenderHelper txtRenderer)
        {
            isTruthfulHeightCalculated = true;

            var clipRectangle = g.ClipBounds;
            var effectiveCellRectangle = (RectangleF) CellBounds;

            var deltaLeft = clipRectangle.X - CellBounds.X;
            var deltaTop = clipRectangle.Y - CellBounds.Y;

            if (deltaLeft > 0)
            {
                effectiveCellRectangle.X += deltaLeft;
                effectiveCellRectangle.Width -= deltaLeft;
            }

            if (deltaTop > 0)
            {
                effectiveCellRectangle.Y += deltaTop;
                effectiveCellRectangle.Height -= deltaTop;
            }

            effectiveCellRectangle.Intersect(clipRectangle);
            g.SetClip(effectiveCellRectangle);

            drawBackground(g, CellBounds);
            if (is_edit && IsEditable() && _inputHelper.Enabled)
            {
                var requiredCellBounds = new Rectangle(CellBounds.Left, CellBounds.Top, CellBounds.Width - _inputHelper.Width, CellBounds.Height);
                drawContent(g, requiredCellBounds, txtRenderer);
                var helperBounds = new Rectangle(requiredCellBounds.Right, requiredCellBounds.Top, _inputHelper.Width, requiredCellBounds.Height);
                _inputHelper.Draw(g, helperBounds);
            }
            else
            {
                drawContent(g, CellBounds, txtRenderer);
            }
            drawBorder(g, CellBounds);

            g.SetClip(clipRectangle);
            
            // to set editing cell direction when visual redlining in RTL mode.
            object dir = AppDomain.CurrentDomain.GetData("Direction");
            if (dir != null && !String.IsNullOrEmpty(dir.ToString()) && dir.ToString().Equals("rtl"))
            {
                row.grid.tf.RightToLeft = RightToLeft.Yes;
                row.grid.tf.TextAlign = HorizontalAlignment.Left;
            }
        } // draw

        /// <summary>
        /// A cell two pixels or less in width or height draws no content. Otherwise an img value is
        /// drawn as a picture and any other value as text.
        /// </summary>
        internal void drawContent(Graphics g, Rectangle CellBounds, TextRenderHelper txtRenderer)
        {
            // drawing context guard 
            int width = CellBounds.Width, height = CellBounds.Height;
            if (width <= 2 || height <= 2)
            {
                return;
            }
            
            if (!this.IsPicture)
                this.TryInitPicture();

            if (IsPicture)
            {
                DrawPicture(g, CellBounds);
            }
            else
            {
                drawText(g, CellBounds, txtRenderer);
            }
        }

        /// <summary>
        /// While the cell is being edited, the grid's shared editor control (text box, combo or
        /// multi-value popup) is placed over the cell and no text is drawn. Otherwise the label is
        /// laid out by innerHTML, wrapped when needed, and drawn.
        /// </summary>
        internal void drawText(Graphics g, Rectangle CellBounds, TextRenderHelper txtRenderer)
        {
            if (is_edit && IsEditable())
            {
                if (row.grid.justify)
                    row.SetHeightFromCellDraw(row.height, this);

                Rectangle r = CellBounds;
                // Adds the horizontal scroll offset so the editor lines up with the scrolled cell.
                r.X = r.X + row.grid.AutoScrollPosition.X;

                r = row.grid.GetMaximumWidgetBounds(r, row);

                Control c = null;
                if (IsInputbox)
                {
                    c = row.grid.tf;
                }
                else if (IsCombobox)
                {
                    c = row.grid.tfc;
                    if (!comboFilled)
                        this.fillCombo();
                    // The combo and the popup keep their own height and take only the position and
                    // width of the cell.
                    r.Height = c.Height;
                }
                else if (IsMVList)
                {
                    c = row.grid.mvList.PopupComboBox;
                    r.Height = c.Height;
                    if (ComboListId > -1 && row.grid.comboList != null)
                    {
                        String[] labels = (String[])row.grid.comboList[ComboListId];
                        String[] values = (String[])(row.grid.comboListValues != null ? row.grid.comboListValues[ComboListId] : null);
                        if (values == null)
                            values = labels;
                        row.grid.mvList.Fill(labels, values, CurrentValue);
                    }
                }
                if (c != null)
                {
                    // Leaving an editor alone when it is already shown at these bounds stops
                    // repaints from overwriting the user's typing with CurrentValue.
                    if (c.Visible && c.Bounds.Equals(r))
                    {
                        // already shown at the right place
                    }
                    else
                    {
                        if (IsInputbox)
                        {
                            // A number stored in invariant form is shown to the user in the input
                            // locale's format.
                            if (this.IsNumeric && InternalUtils.IsValueNumber(this.CurrentValue, CultureInfo.InvariantCulture.Name))
                                c.Text = InternalUtils.ParseNumber(this.CurrentValue, CultureInfo.InvariantCulture, this.InputLocale);
                            else
                                c.Text = CurrentValue;

                            c.Font = font;
                        }
                        c.Bounds = r;
                        if (!c.Visible)
                            c.Show();
                    }
                } // if c != null
            }
            else
            {
                String s = getLabel();
                // Nothing is drawn when both the label and the redline value are empty.
                if (string.IsNullOrEmpty(s) && string.IsNullOrEmpty(this.previousGenValue))
                    return;

                if (row.grid.justify)
                    row.SetHeightFromCellDraw(row.grid.DefaultRowHeight, this);

                html = new innerHTML(s, g, CellBounds, this, txtRenderer);
                html.JustifyIfRequired();
                html.draw();
            }
        } // drawContent

        /// <summary>
        /// Selected cells and thin-border grids fill the whole rectangle. Otherwise the cell is
        /// painted white and then filled inset. With borderRight this leaves a one-pixel white line
        /// along the top and left; without it, a one-pixel white column on the right.
        /// </summary>
        internal void drawBackground(Graphics g, Rectangle CellBounds)
        {
            using (SolidBrush brush = new SolidBrush(this.BGColor))
            {
                if (selected || row.grid.thin_border)
                {
                    g.FillRectangle(brush, CellBounds);
                }
                else
                {
                    g.FillRectangle(Brushes.White, CellBounds);
                    if (borderRight)
                        g.FillRectangle(brush, CellBounds.X + 1, CellBounds.Y + 1, CellBounds.Width - 1, CellBounds.Height - 1);
                    else
                        g.FillRectangle(brush, CellBounds.X, CellBounds.Y, CellBounds.Width - 1, CellBounds.Height);
                }
                // The background image is loaded on demand. If bgPic is still null after loading,
                // the image is skipped for this paint.
                if (bgImage != null)
                {
                    if (bgPic == null)
                        new DrawBackgroundImageLoader(bgImage, this).LoadImages();
                    if (bgPic != null)
                        g.DrawImage(bgPic, CellBounds.X, CellBounds.Y);
                }
            }
        } // drawBackground

        /// <summary>
        /// Draws the bottom line, and the right line only when borderRight is set, each one pixel
        /// inside the cell.
        /// </summary>
        internal void drawBorder(Graphics g, Rectangle CellBounds)
        {
            if (row.grid.draw_grid)
            {
                using (Pen pen = new Pen(borderColor))
                {
                    g.DrawLine(pen, CellBounds.Left, CellBounds.Bottom - 1, CellBounds.Right - 1, CellBounds.Bottom - 1);
                    if (borderRight)
                        g.DrawLine(pen, CellBounds.Right - 1, CellBounds.Top, CellBounds.Right - 1, CellBounds.Bottom - 1);
                }
            }
        }

        /// <summary>
        /// Replaces the whole style with Bold and truncates the size to whole points, so 9.75
        /// becomes 9. Italic or underline set earlier on the font is lost.
        /// </summary>
        internal void setTextBold()
        {
            this.font = new Font(this.font.Name, (int)this.font.Size, FontStyle.Bold);
            this.Invalidate(false);
        } // setTextBold

        internal bool isTextBold()
        {
            return (this.font.Style == FontStyle.Bold);
        }

        internal void setTextItalic()
        {
            this.font = new Font(this.font.Name, (int)this.font.Size, FontStyle.Italic);
            this.Invalidate(false);
        } // setTextItalic

        internal bool isTextItalic()
        {
            return (this.font.Style == FontStyle.Italic);
        }

        internal void setTextNormal()
        {
            this.font = new Font(this.font.Name, (int)this.font.Size, FontStyle.Regular);
            this.Invalidate(false);
        } // setTextNormal

        internal void setTextPlain()
        {
            setTextNormal();
        } // setTextPlain

        internal bool isTextPlain()
        {
            return (this.font.Style == FontStyle.Regular);
        }

        /// <summary>
        /// Inverse of Str2Font: gives "Arial-bold-9", "Arial-italic-9" or "Arial-9", with the size
        /// truncated to whole points.
        /// </summary>
        internal static String fontToStr(Font font)
        {
            return font.Name +
              ((font.Style == FontStyle.Regular) ? "" :
              "-" + ((font.Style == FontStyle.Bold) ? "bold" : "")
              + ((font.Style == FontStyle.Italic) ? "italic" : ""))
              + "-" +
              System.Convert.ToString((int)font.Size, CultureInfo.InvariantCulture);
        } // fontToStr

        /// <summary>
        /// Drops the alpha byte: opaque red 0xFFFF0000 becomes "ffff0000" and then "#ff0000". An
        /// empty colour gives "".
        /// </summary>
        internal static String colorToStr(Color color)
        {
            return (color.IsEmpty) ?
              "" : "#"
              + System.Convert.ToString(color.ToArgb(), 16).Substring(2);
        } // colorToStr

        internal bool isOpenPoint(int x, int y)
        {
            return false;   // always false
        } // isOpenPoint

        /// <summary>
        /// Returns true and toggles the state when the point's x lies strictly inside the icon.
        /// Like cbx, x is measured from the cell's left edge.
        /// </summary>
        internal virtual bool isCheckBox(ref Point p)
        {
            if (ShowCheckbox() == false)
                return false;

            if (p.X > cbx && p.X < cbx + checkbox_width)
            {
                triggerCheckState();
                return true;
            }
            return false;
        } // isCheckBox

        /// <summary>
        /// Rewrites the value with a normalized prefix and keeps the text after the first '&gt;'.
        /// &lt;checkbox state=1 &gt;Done with state 0 becomes &lt;checkbox state="0"/&gt;Done.
        /// </summary>
        internal void setValueFromCheckState()
        {
            if (show_checkbox == 1)
                CurrentValue = "<checkbox state=\"" +
                checkState + "\"/>" + CurrentValue.Substring(CurrentValue.IndexOf(">") + 1);
        } // setValueFromCheckState

        /// <summary>
        /// Switches between 0 and 1, then writes the new state back into the value.
        /// </summary>
        internal void triggerCheckState()
        {
            checkState = 1 - checkState;
            setValueFromCheckState();
        } // triggerCheckState

        /// <summary>
        /// Clears strike-through and underline, resets bold and italic through setTextNormal, and
        /// repaints the whole row.
        /// </summary>
        internal void removeDecorations()
        {
            strikeThrough = false;
            underline = false;
            setTextNormal();
            this.Invalidate(true);
        }

        /// <summary>
        /// Draws a white rectangle one pixel inside the cell's client bounds, three pixels narrower
        /// and shorter, so it sits within the grid lines.
        /// </summary>
        internal void showInnerRectangleBorder(Graphics g)
        {
            if (row.grid.draw_grid)
            {
                g.ResetTransform();
                int offset = 1;
                Rectangle r = row.grid.getCellClientBounds(this);
                r.X = r.X + offset;
                r.Y = r.Y + offset;
                r.Width = r.Width - 3 * offset;
                r.Height = r.Height - 3 * offset;
                Pen p = Pens.White;

                g.DrawRectangle(p, r);
            }
        } // showInnerRectangleBorder

        /// <summary>
        /// Measures once per edit: it lays out CurrentValue in a rectangle as wide as the cell, so
        /// JustifyIfRequired can raise the row height through SetHeightFromCellDraw without drawing
        /// anything.
        /// </summary>
        internal void setTruthfulHeightIfNeed(Graphics g)
        {
            var txtRenderer = new TextRenderHelper(g);

            if (isTruthfulHeightCalculated)
                return;

            isTruthfulHeightCalculated = true;

            var s = CurrentValue;
            var r = new Rectangle(0, 0, row.GetCellWidth(this), 1);
            innerHTML html = new innerHTML(s, g, r, this, txtRenderer);
            html.JustifyIfRequired();
        }
        #region ICellComIncoming
        /// <summary>
        /// Each COM entry point in this region passes any exception to UnhandledErrorHandler and
        /// then rethrows it to the caller.
        /// </summary>
        public int GetRowSpan()
        {
            try
            {
                return this.rowspan;
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }
        /// <summary>
        /// Set id of combo-list associated with cell (when editType of cell is COMBO or MVLIST)
        /// </summary>
        /// <param name="id">id of the list</param>
        public void SetListId(int id)
        {
            try
            {
                // The id takes effect through ComboListId the next time the combo is filled or its
                // value is read.
                comboListId = id;
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }
        ///<summary>
        /// Set type of cell editing
        ///</summary>
        ///<remarks>
        /// call this function before setCombo and setCheckBox - because editType parameters has high priority
        ///</remarks>
        public void SetEditType(int editType, [Optional] object dropDownStyle)
        {
            try
            {
                this.editType = editType;
                if (editType == 2)
                {
                    // A new grid list is allocated only when none is assigned, so an id set by
                    // SetListId is kept.
                    if (comboListId == -1)
                        comboListId = row.grid.addComboList();

                    ComboType t;

                    // dropDownStyle may arrive as a ComboType or an int from COM. Anything else,
                    // including a missing argument, means Bound.
                    if (dropDownStyle is ComboType)
                        t = (ComboType)dropDownStyle;
                    else if (dropDownStyle is int)
                        t = (ComboType)((int)dropDownStyle);
                    else
                        t = ComboType.Bound;

                    comboType = t;
                }
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        ///<summary>
        /// Set back ground color (in Hex-value as "#RRGGBB")
        ///</summary>
        public void SetBgColor(string c)
        {
            try
            {
                // A blank or whitespace-only string restores the grid default. An invalid colour
                // string keeps the current colour, because Str2Color falls back to it.
                if (String.IsNullOrEmpty(c) || String.IsNullOrEmpty(c.Trim()))
                    bgColor = row.grid.props.bgColor;
                else
                    bgColor = Cell.Str2Color(c, bgColor);
                this.Invalidate(false);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }
        ///<summary>
        ///Get current back ground color of cell
        ///</summary>
        public string GetBgColor()
        {
            try
            {
                // Reports the effective colour from BGColor, which includes zebra and selection,
                // not only the stored bgColor.
                return Cell.colorToStr(this.BGColor);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        ///<summary>
        /// Set text color (in Hex-value as "#RRGGBB")
        ///</summary>
        public void SetTextColor(string c)
        {
            try
            {
                textColor = Cell.Str2Color(c, textColor);
                this.Invalidate(false);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        ///<summary>
        ///Get current text color of cell
        ///</summary>
        public string GetTextColor()
        {
            try
            {
                return Cell.colorToStr(this.textColor);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }
        ///<summary>
        ///Get current value of cell
        ///</summary>
        public String GetValue()
        {
            try
            {
                // Combo cells return the key rather than the label. Multi-value lists turn the
                // displayed labels back into keys through MVList.GetValues.
                if (IsCombobox)
                {
                    return (this.listValue != null ? this.listValue : this.CurrentValue);
                }
                else if (IsMVList)
                {
                    String[] labels = (String[])row.grid.comboList[ComboListId];
                    String[] values = (String[])(row.grid.comboListValues != null ? row.grid.comboListValues[ComboListId] : null);
                    if (values == null)
                        values = labels;

                    MVList mvList;
                    if (row.grid.mvList == null)
                        mvList = new MVList();
                    else
                        mvList = row.grid.mvList;
                    return (String)mvList.GetValues(labels, values, CurrentValue);
                }
                else
                {
                    return CurrentValue;
                }    
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        public string GetText()
        {
            try
            {
                return getLabel();
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }
        ///<summary>
        ///Set current value of cell
        /// call this function after setCombo and setCheckBox - because editType are set in these functions
        ///</summary>
        ///<remarks>
        ///Does not mark row as modified 
        ///</remarks>
        public void SetValue(object value)
        {
            try
            {
                // Marks the grid as edited by the user. Convert.ToString turns a null argument
                // into an empty string before storing. The grid container is then told the change
                // is complete.
                this.row.grid.dataWasEditedByUser = true;
                this.setValueSafe(Convert.ToString(value));
                this.Invalidate(true);
                row.grid.container.FireGridChangeComplete(this, null);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        ///<summary>
        ///Set link on cell
        ///</summary>
        public void SetLink(string value)
        {
            try
            {
                // "-" removes the link. While a link is set, CreateFontToDrawPart underlines the
                // text.
                if (value != null && value.Equals("-"))
                    value = null;
                this.link = value;
                Picture = null;

                this.Invalidate(false);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }


        ///<summary>
        ///Set cell's font
        ///</summary>
        ///
        ///<param name="value">value</param>
        public void SetFont(string value)
        {
            try
            {
                this.font = Cell.Str2Font(value);
                this.Invalidate(true);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }
        ///<summary>
        ///Get current font of cell
        ///</summary>
        public string GetFont()
        {
            try
            {
                return Cell.fontToStr(this.font);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        public IRectangleWrapperComIncoming GetBounds()
        {
            try
            {
                // Wraps the grid's client bounds for the cell so COM callers get a rectangle
                // object.
                return new RectangleWrapper(row.grid.getCellClientBounds(this));
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }

        }

        /// <summary>
        /// Set horisontal aligment of value in cell
        ///</summary>
        public void SetHorAlign(string value)
        {
            try
            {
                if (value == null || value.Length == 0) return;
                // Only the first letter counts, in any case. Other letters are ignored and cause
                // no repaint.
                char c = value.ToLower(CultureInfo.InvariantCulture)[0];
                if (c == 'r')
                    hor_align = Alignment.Right;
                else if (c == 'l')
                    hor_align = Alignment.Left;
                else if (c == 'c')
                    hor_align = Alignment.Center;
                else
                    return;

                this.Invalidate(false);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }
        ///<summary>
        ///Get horisontal aligment of value in cell
        ///</summary>
        public string GetHorAlign()
        {
            try
            {
                if (hor_align == Alignment.Right)
                    return "r";
                else if (hor_align == Alignment.Left)
                    return "l";
                else if (hor_align == Alignment.Center)
                    return "c";

                return "";
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }
        ///<summary>
        ///Set editable flag
        ///</summary>
        public void SetEditable(bool value)
        {
            try
            {
                editable = value;
                this.Invalidate(false);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        ///<summary>
        ///Is cell editable?
        ///</summary>
        public bool IsEditable()
        {
            try
            {
                // Column type 0 makes every cell in that column read-only, whatever the editable
                // flag says.
                return this.editable && row.grid.columns[this.column].type != 0;
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /**
         *  Programmatically starts/stops editing the cell. Needs to be called
         *  inside a GridSelectionChanged event callback only.
         *
         *  @param true rto start/false to stop the editing
         **/
        public void setEdit(bool b)
        {
            is_edit = b;
            // The snapshot is taken both when editing starts and when it stops.
            savedValue = CurrentValue;

            if (row.grid.use_rowspan)
                ((ExcelGrid)(object)row.grid.container).updateCell(this);

            if (b)
            {
                // Starting to edit forces the height to be measured again for the value being
                // edited.
                isTruthfulHeightCalculated = false;
            }
            Invalidate(false, true);
        }

        /**
         *  Checks if the cell is edited
         *
         *  @return boolean "true" if the cell is edited, "false" if not
         **/
        public bool IsEdited()
        {
            try
            {
                return is_edit;
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }


        internal int CheckState
        {
            get
            {
                return this.checkState;
            }
            // 0 and 1 also rewrite the checkbox prefix in the value. -1 is stored without touching
            // the value. Any other number is ignored.
            set
            {
                if (value == 0 || value == 1)
                {
                    this.checkState = value;
                    setValueFromCheckState();
                    this.Invalidate(false);
                }
                else if (value == -1)
                {
                    this.checkState = value;
                    this.Invalidate(false);
                }
            }
        }

        /// <summary>
        /// Is cell value is checkbox type?
        ///</summary>
        public bool IsCheckbox()
        {
            try
            {
                return ShowCheckbox();
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        ///<summary>
        ///Set ComboBoxList
        ///</summary> 
        ///<remarks>
        /// call this function after editType = EDIT_COMBO
        ///</remarks>
        ///<param name="labels">Labels of item "|" - separated</param>
        ///<param name="keys">Keys of item "|" - separated</param>
        ///<note>Keys are not required because labels enough for identify item</note>
        public void SetCombo(String labels, String values)
        {
            try
            {
                var id = this.ComboListId;
                this.row.grid.setComboList(this.row.grid.parseParameter(labels), id);
                this.row.grid.setComboListValues(this.row.grid.parseParameter(values), id);
                try
                {
                    // Failures while filling the editor are swallowed, so the lists set above stay
                    // in place.
                    fillCombo();
                }
                catch (Exception) { }
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        ///<summary>
        /// Is value of cell was changed?
        ///</summary>
        public bool WasChanged()
        {
            try
            {
                // Compares GetValue with the snapshot from setEdit. Two nulls count as unchanged;
                // one null counts as changed.
                String s = GetValue();
                if (s == null)
                    return (savedValue != null);
                else
                    return (savedValue == null || !savedValue.Equals(s));
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        ///<summary>
        ///Clean cell and initialize it by specified xml-string
        ///</summary>
        ///<param name="xml">xml string</param>
        public void InitXml(string xml)
        {
            try
            {
                // Malformed XML returns silently and leaves the cell unchanged. Attribute names
                // are upper-cased and passed to GridXMLLoader.initTD with a null row.
                System.Xml.XmlDocument doc = Aras.Net.WindowsAuthenticationHelper.CreateXmlDocument();
                try
                {
                    doc.LoadXml(xml);
                }
                catch (Exception) { return; }
                System.Xml.XmlAttributeCollection attrs = doc.DocumentElement.Attributes;
                Dictionary<string, string> atrs = new Dictionary<string, string>();
                for (int i = 0; i < attrs.Count; i++)
                {
                    atrs[attrs[i].LocalName.ToUpper(CultureInfo.InvariantCulture)] = attrs[i].Value;
                }
                GridXMLLoader.initTD(atrs, this, (Row)null);
                this.Invalidate(true);
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }
        ///<summary>
        ///Get index of column (begin with 0)
        ///</summary>
        public int GetColumnIndex()
        {
            try
            {
                return column;
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }
        ///<summary>
        ///Get id of row, cell belongs to
        ///</summary>
        public string GetRowId()
        {
            try
            {
                return row.GetRowId();
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        ///<summary>
        /// Set checked value of cell
        ///</summary>
        ///<remarks>
        /// call this function AFTER setCllType = CHECKBOX
        /// Doesn't mark row as modified
        ///</remarks>
        ///<param name="value">Boolean or Integer value</param>
        public virtual void SetChecked(object value)
        {
            try
            {
                // A bool becomes 1 or 0, and an int goes through CheckState, so only 0, 1 and -1
                // take effect. Any other type throws ArgumentException, which is reported and
                // rethrown.
                if (value is Boolean)
                    CheckState = (Boolean)value ? 1 : 0;
                else if (value is int)
                    CheckState = (int)value;
                else
                    throw new ArgumentException();
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }
        ///<summary>
        ///Get checked value of cell if cell is checkbox type, else - throw error
        ///</summary> 
        public virtual bool IsChecked()
        {
            try
            {
                // Any non-zero state, including -1, counts as checked.
                return CheckState == 0 ? false : true;
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }
        #endregion // ICellComIncoming

        /// <summary>
        /// Parses a cell's text into styled parts, measures them, wraps them into lines when
        /// required, and draws them. drawText and setTruthfulHeightIfNeed build a new instance each
        /// time they run.
        /// </summary>
        private class innerHTML
        {
            internal string html;
            List<part> parts = new List<part>();
            List<line> lines;
            internal float width;
            internal int height;
            Rectangle r;
            Graphics g;
            TextRenderHelper txtRenderer;
            Cell cell;


            internal innerHTML(string html, Graphics g, Rectangle r, Cell cell, TextRenderHelper txtRenderer)
            {
                // A null text is treated as empty.
                this.html = html != null ? html : "";
                this.g = g;
                this.r = r;
                this.cell = cell;
                this.txtRenderer = txtRenderer;

                // The checkbox markup up to the first '>' is drawn as an icon, not as text.
                if (cell.ShowCheckbox())
                {
                    int idx = this.html.IndexOf(">");
                    if (idx > -1)
                        this.html = (idx + 1 < this.html.Length ? this.html.Substring(idx + 1) : "");
                }

                if (!cell.row.grid.justify)
                    this.html = this.html.Replace(Environment.NewLine, "\u0014 ").Replace("\n", "\u0014 ");
                this.parse();
            }
            /// <summary>
            /// Splits html into parts. Tags are found in an upper-cased copy so matching ignores
            /// case, while each part's text is cut from the original. B, I, S and U switch their
            /// style on or off, BR marks the next part as starting a line, and FONT sets or clears
            /// face, size and colour. Any other tag is skipped. The text height and total width are
            /// computed at the end.
            /// </summary>
            internal virtual void parse()
            {
                string s = html.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
                int pos1 = 0, tgb, len = s.Length;

                int pos = s.IndexOf("<", pos1);

                // With HTML disabled the whole string is plain text, split only at newlines.
                if (!cell.row.grid.enableHtml)
                    pos = -1; // not display html text, make it as plain text.

                bool bold = false, italic = false, underline = false, lbr = false, strikeout = false;
                string face = null, size = null, color = null;

                // Each newline starts a part flagged as a line break: "a\nb" gives the parts "a"
                // and "b", with lineBreak set on "b".
                if (pos == -1)
                {
                    string pt = html;
                    int newLineLength = 0;
                    while ((pos = indexOfFirstNewLine(pt, out newLineLength)) > -1)
                    {
                        parts.Add(new part(pt.Substring(0, pos), false, false, null, null, null, false, lbr, false));
                        pt = pt.Substring(pos + newLineLength);
                        lbr = true;
                    }
                    parts.Add(new part(pt, false, false, null, null, null, false, lbr, false));
                }
                else if (pos > pos1)
                {
                    // Text before the first tag becomes an unstyled part unless it is blank.
                    string pt = html.Substring(pos1, pos - pos1);
                    if (pt.Trim().Length > 0)
                        parts.Add(new part(pt, false, false, null, null, null, false, false, false));
                }

                while (pos > -1)
                {
                    lbr = false;
                    int pos2 = s.IndexOf("<", pos + 1);
                    if (pos2 == -1) pos2 = s.Length;
                    tgb = s.IndexOf(">", pos);
                    int space = s.IndexOf(" ", pos);
                    // A '<' with no '>' before the next '<' is kept as literal text in the current
                    // style. For example, "<5 and <b>x</b>" yields the part "<5 and " first.
                    if (tgb == -1 || tgb >= pos2)
                    {
                        string pt = html.Substring(pos, pos2 - pos);
                        parts.Add(new part(pt, bold, italic, face, size, color, underline, lbr, strikeout));
                        pos = (pos2 == s.Length ? -1 : pos2);
                    }
                    else
                    {
                        if (space == -1) space = tgb;
                        int tg = s.IndexOf("/", pos);
                        bool not_ = true;
                        // A '/' right after '<' marks a closing tag, which turns the style off
                        // instead of on. pos moves to the slash so the name is read after it.
                        if (tg == pos + 1)
                        {
                            not_ = false;
                            pos = tg;
                        }
                        // tag name
                        string tag;
                        // The tag name ends at the first space or '>', whichever comes first, so
                        // "<FONT COLOR=...>" gives FONT.
                        if (tgb < space)
                            tag = s.Substring(pos + 1, tgb - (pos + 1));
                        else
                            tag = s.Substring(pos + 1, space - (pos + 1));

                        if ("B".Equals(tag)) bold = not_;
                        if ("I".Equals(tag)) italic = not_;
                        if ("S".Equals(tag)) strikeout = not_;
                        if ("U".Equals(tag)) underline = not_;
                        if ("BR".Equals(tag)) lbr = true;
                        // tag attributes
                        if ("FONT".Equals(tag))
                        {
                            if (not_)
                            {
                                Dictionary<string, string> atrs = parseAtr(tgb > space ? html.Substring(space + 1, tgb - (space + 1)) : "");
                                string atr;
                                if (atrs.TryGetValue("FACE", out atr) && !String.IsNullOrEmpty(atr))
                                    face = atr;
                                if (atrs.TryGetValue("SIZE", out atr) && !String.IsNullOrEmpty(atr))
                                    size = atr;
                                if (atrs.TryGetValue("COLOR", out atr) && !String.IsNullOrEmpty(atr))
                                    color = atr;
                            }
                            else
                            {
                                color = null;
                                size = null;
                                face = null;
                            }
                        }

                        // Text from the tag's '>' up to the next '<' becomes a part in the style
                        // now in force. Blank text is kept as a single space so words on either
                        // side of a tag don't run together.
                        pos1 = tgb;
                        //  this loop resets font style of text block
                        pos = s.IndexOf("<", pos1);
                        if (pos == -1) pos = len;
                        string pt = html.Substring(pos1 + 1, pos - (pos1 + 1));
                        if (pt.Trim().Length == 0)
                            pt = " ";

                        parts.Add(new part(pt, bold, italic, face, size, color, underline, lbr, strikeout));
                        pos = s.IndexOf("<", pos1);
                    }
                } //while

                // Redlinable grids append the previous value as a struck-through part, with tags
                // removed and dates or numbers localized as in getLabel. Its colour string is
                // parsed by Color.FromArgb in draw. Image values are not appended.
                if (cell.row.grid.is_redlinable)
                    if (!String.IsNullOrEmpty(cell.previousGenValue))
                    {
                        CultureInfo inv = CultureInfo.InvariantCulture;
                        CultureInfo locale = (this.cell.InputLocale != null) ? this.cell.InputLocale : inv;

                        I18NConverter converter = this.cell.row.grid.converter2N;
                        string val = RemoveTags(cell.previousGenValue);
                        string localizedValue = val;
                        if (this.cell.IsDate)
                        {
                            try
                            {
                                localizedValue = converter.ConvertToOrFromNeutral(val, "date", false, this.cell.InputFormat, locale.Name, null);
                            }
                            catch
                            {
                                localizedValue = val;
                            }
                        }
                        else if (this.cell.IsNumeric)
                        {
                            try
                            {
                                localizedValue = converter.ConvertToOrFromNeutral(val, "decimal", false, "", locale.Name, null);
                            }
                            catch
                            {
                                localizedValue = val;
                            }
                        }
                        if (!localizedValue.StartsWith("<img"))
                        {
                            parts.Add(new part(localizedValue, bold, italic, face, size, "-65536", underline, lbr, true));
                        }
                    }

                // The height is the font's line height minus its descent scaled to the font size.
                // With size 9, a descent of 434 and an em height of 2048, 9 * 434 / 2048 is 1 in
                // integer maths.
                int fontAscent = cell.font.FontFamily.GetCellDescent(cell.font.Style);
                int fontDescent = (int)cell.font.Size * fontAscent / cell.font.FontFamily.GetEmHeight(cell.font.Style);
                height = (int)cell.font.GetHeight() - fontDescent;

                // The width adds up the widths of all parts measured in the cell font. With no
                // parts, the whole html is measured.
                int cnt = parts.Count;
                if (cnt > 0)
                {
                    width = 0;
                    for (int ind = 0; ind < cnt; ind++)
                    {
                        part pt = parts[ind];
                        width += txtRenderer.MeasureTextWidth(pt.text, cell.font);
                    }
                }
                else
                    width = txtRenderer.MeasureTextWidth(html, cell.font);
            }

            /// <summary>
            /// Removes the first run of opening tags (with optional word="word" attributes) and the
            /// first run of closing tags, so "&lt;b&gt;old&lt;/b&gt;" becomes "old".
            /// </summary>
            private string RemoveTags(string text)
            {
                System.Text.RegularExpressions.Regex tagsBegin = new System.Text.RegularExpressions.Regex("(<\\w+( \\w+=\"\\w+\")*>)+");
                System.Text.RegularExpressions.Regex tagsEnd = new System.Text.RegularExpressions.Regex("(</\\w+>)+");
                var m = tagsBegin.Match(text);
                if (m.Success)
                {
                    text = text.Remove(m.Index, m.Length);
                    m = tagsBegin.Match(text);
                }
                m = tagsEnd.Match(text);
                if (m.Success)
                    text = text.Remove(m.Index, m.Length);
                return text;
            }
            /// <summary>
            /// Wraps the attribute text as " attrs/&gt;" so Grid.parseXMLproperties can read it.
            /// parse then looks names up in upper case.
            /// </summary>
            internal virtual Dictionary<string, string> parseAtr(string s)
            {
                return Grid.parseXMLproperties(" " + s + "/>");
            }

            /// <summary>
            /// Starts from an x set by horizontal alignment and a baseline set by vertical
            /// alignment. Without wrapped lines, the checkbox icon comes first and then each part
            /// left to right in its own font and colour. With lines, each line is aligned on its
            /// own and the baseline moves down line by line.
            /// </summary>
            internal virtual void draw()
            {
                float x = r.X;
                int baseline = r.Y;
                int cW = (int)width;
                int cH = height;
                int cbw = 0;
                if (cell.ShowCheckbox())
                    cbw = Cell.checkbox_width + (width < 5 ? -(int)width : 2);
                switch (cell.hor_align)
                {
                    case Alignment.Left:
                        if (cell.IsCheckbox())
                            x += 3;
                        break;
                    case Alignment.Center:
                        // Centre alignment: for r.Width 100, text width 40 and checkbox room 13, x
                        // moves by (100 - 40 - 13) / 2 = 23. A negative offset is dropped only
                        // when there is no checkbox.
                        int h1 = (r.Width - cW - cbw) / 2;
                        x = x + (h1 < 0 && cbw == 0 ? 0 : h1);
                        break;
                    case Alignment.Right:
                        if (cell.IsCheckbox())
                            x -= 3;
                        // Right-aligned text ends borderWidth pixels from the right edge. If it is
                        // wider than the cell, it starts no further left than r.X - cbw -
                        // borderWidth.
                        x += r.Width - cW - cbw - cell.borderWidth;
                        if (x < r.X - cbw - cell.borderWidth)
                            x = r.X - cbw - cell.borderWidth;
                        break;
                }
                // Top puts the baseline borderWidth plus one line height below the top. Center
                // puts it near the middle, and Bottom at the bottom edge.
                switch (cell.ver_align)
                {
                    case Alignment.Top:
                        baseline = baseline + cell.borderWidth + cH;
                        break;
                    case Alignment.Center:
                        baseline = baseline + (r.Height + cH) / 2 + 1;
                        break;
                    case Alignment.Bottom:
                        baseline = baseline + r.Height;
                        break;
                }
                int cnt = parts.Count;
                if (cnt > 0)
                {
                    Color cc = cell.FGColor;   // base text color
                    if (lines != null)
                    {
                        x = r.X;
                        baseline = r.Y;
                        // The baseline accumulates across lines. With top alignment, borderWidth 3
                        // and height 12, consecutive lines sit 15 pixels apart.
                        for (int i = 0; i < lines.Count; i++)
                        {
                            line l = lines[i];
                            cW = l.width;
                            cH = height;
                            x = r.X;
                            switch (cell.hor_align)
                            {
                                case Alignment.Center:
                                    int h = (r.Width - cW - cbw) / 2;
                                    x = x + (h < 0 && cbw == 0 ? 0 : h);
                                    break;
                                case Alignment.Right:
                                    x = x + r.Width - cW - cbw;
                                    break;
                            }
                            switch (cell.ver_align)
                            {
                                case Alignment.Top:
                                    baseline = baseline + cell.borderWidth + cH;
                                    break;
                                case Alignment.Center:
                                    baseline = baseline + (r.Height + cH) / 2 + 1;
                                    break;
                                case Alignment.Bottom:
                                    baseline = baseline + r.Height;
                                    break;
                            }
                            for (int j = 0; j < l.parts.Count; j++)
                            {
                                part p = l.parts[j];
                                Font fd = CreateFontToDrawPart(p);
                                Color pc = cc;
                                // A part colour that does not parse as an integer keeps the cell's
                                // text colour.
                                if (p.color != null)
                                    try { pc = Color.FromArgb(Int32.Parse(p.color)); }
                                    catch (Exception) { }
                                string s = p.text;
                                // The first part of each line is left-trimmed, so a wrapped line
                                // does not start with the space kept by split.
                                if (j == 0)
                                    s = ltrim(s);

                                SizeF size = getTextSizeFByCellWidth(s, fd, out var flags);
                                float textDrawingWidth = size.Width;
                                var textRectangle = new RectangleF(x, baseline - fd.GetHeight(), size.Width, size.Height);
                                
                                txtRenderer.DrawText(s, fd, pc, textRectangle, flags);

                                x = x + textDrawingWidth;
                                fd.Dispose();
                            }
                        }
                    }
                    else
                    {
                        if (cell.ShowCheckbox())
                        {
                            Image norm = (cell.checkState == 0 ? cell.row.grid.props.icon_chk0 : cell.row.grid.props.icon_chk1);
                            if (norm == null)
                                norm = EmptyBmp;
                            g.DrawImage(norm, x, r.Y + r.Height / 2 - Cell.checkbox_width / 2);
                            // cbx is stored relative to the cell so isCheckBox can compare it with
                            // a cell-relative x.
                            cell.cbx = x - r.X;
                            x = x + Cell.checkbox_width + 2;
                        }
                        for (int i = 0; i < cnt; i++)
                        {
                            part p = parts[i];
                            Font fd = CreateFontToDrawPart(p);

                            Color cl = cc;
                            if (p.color != null)
                                try
                                {
                                    cl = Color.FromArgb(Int32.Parse(p.color));
                                }
                                catch (Exception) { }
                            // In redlining grids, new rows override every part
                            // colour, including the colour of the old-value part.
                            if (cell.row.State == RowState.New && cell.row.grid.is_redlinable)
                            {
                                cl = Color.Blue;
                            }
                            Pen pen = new Pen(cl);
                            try
                            {
                                TextFormatFlags flags;
                                SizeF size = getTextSizeFByCellWidth(p.text, fd, out flags);
                                var width = size.Width;
                                
                                var textRectangle = new RectangleF(x, baseline - fd.GetHeight(), size.Width, size.Height);                              
                                // Right and centre alignment replace any EndEllipsis flag from
                                // measuring. Centred header cells use EndEllipsis instead.
                                if (cell.hor_align == Alignment.Right)
                                    flags = TextFormatFlags.Right;
                                else if (cell.hor_align == Alignment.Center)
                                {
                                    flags = TextFormatFlags.HorizontalCenter;
                                    if (cell is HeaderCell)
                                        flags = TextFormatFlags.EndEllipsis;
                                }
                                
                                txtRenderer.DrawText(p.text, fd, cl, textRectangle, flags);

                                if (cell.strikeThrough)
                                {
                                    // Cell-level strike-through is drawn as a line about half a
                                    // text height above the baseline, across the part's width.
                                    int n = baseline - cH / 2 + 1;
                                    g.DrawLine(pen, x, n, x + width, n);
                                }
                                x = x + width;
                            }finally
                            {
                                fd.Dispose();
                                if (pen != null)
                                {
                                    pen.Dispose();
                                }
                            }
                        }
                    }
                }
                else //cnt <= 0
                {
                    TextFormatFlags flags;
                    // With no parts, the whole html is drawn in the cell font and FGColor.
                    SizeF size = getTextSizeFByCellWidth(html, cell.font, out flags);

                    var textRectangle = new RectangleF(x, baseline - cell.font.GetHeight(), size.Width, size.Height);
                    txtRenderer.DrawText(html, cell.font, cell.FGColor, textRectangle, flags);
                }
            }
            private SizeF getTextSizeFByCellWidth(string txt, Font f, out TextFormatFlags specialFlags)
            {
                var size = txtRenderer.MeasureText(txt, f);
                
                if (size.Width > r.Width)
                {
                    size.Width = r.Width;
                    specialFlags = TextFormatFlags.EndEllipsis;
                }
                else
                    specialFlags = TextFormatFlags.Default;
                
                var heigt = size.Height;
                if (heigt > r.Height)
                {
                    heigt = heigt - f.GetHeight();
                }
                
                return new SizeF(size.Width, heigt);
            }

            /// <summary>
            /// Removes leading characters with codes up to and including space, which covers tabs
            /// and other control characters.
            /// </summary>
            internal virtual String ltrim(String s)
            {
                if (s == null)
                    return s;
                char[] c = s.ToCharArray();
                int i = 0;
                for (; i < c.Length && c[i] <= ' '; i++) { }
                if (i != 0)
                    return new String(c, i, c.Length - i);
                return s;
            } // ltrim

            // create font to draw the part
            private Font CreateFontToDrawPart(part p)
            {
                // Starts from the cell font and adds the part's style flags. A link or cell-level
                // underline forces underline. A size attribute n adds 2 * (n - 1) points, so size
                // 3 on 9pt gives 13pt; a size that does not parse is ignored.
                var font = cell.font;
                string name = font.Name;
                if (p.face != null) name = p.face;

                var fs = (font.Style
                  | (p.bold ? FontStyle.Bold : 0)
                  | (p.italic ? FontStyle.Italic : 0)
                  | (p.underline ? FontStyle.Underline : 0)
                  | (p.strikeout ? FontStyle.Strikeout : 0));

                if (cell.link != null || cell.underline)
                    fs = fs | FontStyle.Underline;

                float aSize = font.Size;
                if (p.size != null)
                    try { aSize = aSize + 2 * (Int32.Parse(p.size) - 1); }
                    catch (Exception) { }

                return new Font(name, aSize, fs);
            }

            private static int indexOfFirstNewLine(string str)
            {
                return indexOfFirstNewLine(str, out var tmp);
            }

            /// <summary>
            /// Returns whichever comes first, a lone LF or the platform NewLine, with its length.
            /// Where NewLine is CRLF, "a\r\nb" gives index 1, length 2, and "a\nb\r\n" gives index
            /// 1, length 1. With neither present it returns -1.
            /// </summary>
            private static int indexOfFirstNewLine(string str, out int newLineLength)
            {
                var indexOfCrLf = str.IndexOf(Environment.NewLine);
                var indexOfLf = str.IndexOf("\n");

                if (indexOfLf > -1 && (indexOfCrLf == -1 || (indexOfLf < indexOfCrLf)))
                {
                    newLineLength = 1;
                    return indexOfLf;
                }

                newLineLength = Environment.NewLine.Length;
                return indexOfCrLf;
            }

            /// <summary>
            /// Greedy wrap into lines no wider than r.Width. A part that fits and has no newline
            /// joins the current line. Otherwise it is split at a newline or at the last space that
            /// fits; the head ends the line and the rest continues on a new one. A word too wide
            /// for an empty line is placed alone. Blank parts that do not fit are dropped. Checkbox
            /// cells are not wrapped.
            /// </summary>
            private void justify()
            {
                if (cell.IsCheckbox())
                    return;

                lines = new List<line>();
                int width = r.Width;
                int n = parts.Count;
                int cLength = 0;

                var l = new line();
                lines.Add(l);
                for (int i = 0; i < n; i++)
                {
                    part pt = parts[i];
                    using (Font fd = CreateFontToDrawPart(pt))
                    {
                        while (true)
                        {
                            int wt = (int)Math.Ceiling(txtRenderer.MeasureTextWidth(pt.text, fd));

                            // A line break starts a new line before the part is placed. Halves
                            // made by cloneme have the flag cleared, so they do not break again.
                            if (pt.lineBreak)
                            {
                                cLength = 0; l = new line();
                                lines.Add(l);
                            }
                            if (cLength + wt <= width && indexOfFirstNewLine(pt.text) == -1)
                            {
                                l.add(pt, wt);
                                cLength = cLength + wt;
                                break;
                            }
                            if (pt.text.Trim().Length == 0)
                                break;
                            string[] s = split(pt.text, fd, width - cLength);
                            if (!string.IsNullOrEmpty(s[1]))
                            {
                                part pt1 = pt.cloneme();
                                part pt2 = pt.cloneme();
                                pt1.text = s[0];
                                pt2.text = s[1];
                                wt = (int)Math.Ceiling(txtRenderer.MeasureTextWidth(pt1.text, fd));
                                l.add(pt1, wt);
                                cLength = 0; l = new line();
                                lines.Add(l);
                                pt = pt2;
                            }
                            else
                            {
                                // A part that cannot be split and does not fit goes alone on an
                                // empty line. On a line that already has content, a new line is
                                // started and the part is tried again.
                                if (cLength == 0)
                                {
                                    l.add(pt, wt);
                                    if (i < n - 1)
                                    {
                                        cLength = 0; l = new line();
                                        lines.Add(l);
                                    }
                                    break;
                                }
                                cLength = 0; l = new line();
                                lines.Add(l);
                            }
                        }
                    }

                    // Sets the row height from the line count after each part. With borderWidth 3,
                    // line height 12 and two lines, that is (3 + 12) * 2 + 2 * 3 = 36.
                    int nesting = cell.borderWidth;
                    int nh = (nesting + height) * lines.Count + 2 * cell.borderWidth;
                    cell.row.SetHeightFromCellDraw(nh, cell);
                }
            }

            internal void JustifyIfRequired()
            {
                // Wrapping runs in justify grids, and whenever the text still contains a newline.
                if (cell.row.grid.justify || indexOfFirstNewLine(html) > -1)
                    this.justify();
            }
            // split string in to 2 parts not to exceed width w
            internal virtual string[] split(string in_, Font fm, int w)
            {
                int newLineLength;
                int pos = indexOfFirstNewLine(in_, out newLineLength);
                if (pos > -1)
                    return new string[] { in_.Substring(0, pos), in_.Substring(pos + newLineLength) };

                string res = in_;
                string res1 = ""; // rest

                // Drops whole words from the end until the head fits: "one two three", at a width
                // that fits "one two", gives ["one two", " three"]. When no space is left, the
                // head is returned even if it is still too wide.
                while ((int)Math.Ceiling(txtRenderer.MeasureTextWidth(res, fm)) > w)
                {
                    int pod = res.LastIndexOf(" ");
                    if (pod <= 0) break;  // rest 
                    res1 = res.Substring(pod) + res1;
                    res = res.Substring(0, pod);
                }
                return new string[] { res, res1 };
            } // split

            /// <summary>
            /// One wrapped row: its parts and their summed rounded widths, which draw uses for
            /// alignment.
            /// </summary>
            internal class line
            {
                internal int width = 0;
                internal List<part> parts = new List<part>();

                internal virtual void add(part p, int pw)
                {
                    this.parts.Add(p);
                    this.width += pw;
                }
            }

            /// <summary>
            /// A run of text with its style flags, font face, size and colour strings. The text is
            /// unescaped when the part is built.
            /// </summary>
            internal class part
            {
                internal string text;
                internal string face, size, color;
                internal bool bold, italic, underline, lineBreak, strikeout;

                internal part(string text, bool bold, bool italic, string face, string size, string color, bool underline, bool lineBreak, bool strikeout)
                {
                    this.text = unescape(text);
                    this.bold = bold;
                    this.italic = italic;
                    this.face = face;
                    this.size = size;
                    this.color = color;
                    this.underline = underline;
                    this.lineBreak = lineBreak;
                    this.strikeout = strikeout;
                }
                // clone
                internal virtual part cloneme()
                {
                    // Copies the style but clears lineBreak, so the halves of a split part
                    // continue without a forced break.
                    return new part(text, bold, italic, face, size, color, underline, false, strikeout);
                }
                // process escape sequences(note only standart)
                internal virtual string unescape(string s)
                {
                    string smb, smb1;
                    smb = "&lt;";
                    smb1 = "<";
                    int pos = s.IndexOf(smb);
                    while (pos != -1)
                    {
                        s = s.Substring(0, pos) + smb1 + s.Substring(pos + smb.Length);
                        pos = s.IndexOf(smb, pos + smb1.Length);
                    }
                    smb = "&gt;";
                    smb1 = ">";
                    pos = s.IndexOf(smb);
                    while (pos != -1)
                    {
                        s = s.Substring(0, pos) + smb1 + s.Substring(pos + smb.Length);
                        pos = s.IndexOf(smb, pos + smb1.Length);
                    }
                    smb = "&amp;";
                    smb1 = "&";
                    pos = s.IndexOf(smb);
                    while (pos != -1)
                    {
                        s = s.Substring(0, pos) + smb1 + s.Substring(pos + smb.Length);
                        pos = s.IndexOf(smb, pos + smb1.Length);
                    }
                    return s;
                }
            } //part
        } // innerHTML
        /// <summary>
        /// Cells are equal when their CurrentValue strings are equal, whatever their row or column.
        /// </summary>
        public override bool Equals(object obj)
        {
            var c = obj as Cell;
            if (c == null)
            {
                return false;
            }
            else
            {
                if (CurrentValue == c.CurrentValue)
                {
                    return true;
                }
                else return false;
            }
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Create a deep copy of this cell
        /// </summary>
        /// <returns>Deep copied cell</returns>
        public object Clone()
        {
            try
            {
                // The constructor computes a column index that is then overwritten with this
                // cell's. The font is cloned; Picture, bgPic and the date, numeric, locale and
                // format overrides are not copied and keep their defaults.
                var cellClone = new Cell(this.row);
                cellClone.fm = this.fm;
                cellClone.column = this.column;
                cellClone.font = (Font)this.font.Clone();
                cellClone.bgColor = this.bgColor;
                cellClone.textColor = this.textColor;
                cellClone.borderColor = this.borderColor;
                cellClone.CurrentValue = this.CurrentValue;
                cellClone.savedValue = this.savedValue;
                cellClone.listValue = this.listValue;
                cellClone.link = this.link;
                cellClone.bgImage = this.bgImage;
                cellClone.hor_align = this.hor_align;
                cellClone.ver_align = this.ver_align;
                cellClone.borderWidth = this.borderWidth;
                cellClone.checkState = this.checkState;
                cellClone.show_checkbox = this.show_checkbox;
                cellClone.colspan = this.colspan;
                cellClone.rowspan = this.rowspan;
                cellClone.column = this.column;
                cellClone.cbx = this.cbx;
                cellClone.selected = this.selected;
                cellClone.editable = this.editable;
                cellClone.is_edit = this.is_edit;
                cellClone.comboFilled = this.comboFilled;
                cellClone.strikeThrough = this.strikeThrough;
                cellClone.underline = this.underline;
                cellClone.borderRight = this.borderRight;
                cellClone.editType = this.editType;
                cellClone.comboListId = this.comboListId;
                return cellClone;
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        internal void Invalidate(bool invalidateWholeRow)
        {
            // A cell with no row raises no invalidation.
            if (row != null)
            {
                Invalidate(invalidateWholeRow, false);
            }
        }

        private void Invalidate(bool invalidateWholeRow, bool immediateRepaint)
        {
            // Raises the cell-invalidation event through IInvalidatingControl, carrying the
            // whole-row and immediate-repaint flags.
            var e = new CellInvalidateEventArgs(this);
            e.IsInvalidateWholeRow = invalidateWholeRow;
            e.IsImmediateRepaint = immediateRepaint;
            ((IInvalidatingControl) this).Invalidate(this, e);
        }

        /// <summary>
        /// Sets image which will be displayed at the right of current cell only when it has input focus.
        /// </summary>
        /// <param name="iurl">iurl of input helper image</param>
        public void SetInputHelperIcon(string iurl)
        {
            try
            {
                // When the loader calls back, the image is fetched by url, set as the helper icon,
                // and the cell is repainted. Draw shows the icon only while the cell is being
                // edited with the helper enabled.
                var grid = row.grid;
                new ConfigurableImageLoader(grid, iurl, () =>
                {
                    _inputHelper.Icon = ImageLoaderBase.GetImage(iurl);
                    Invalidate(false);
                }).LoadImages();
            }
            catch (Exception ex)
            {
                UnhandledErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Gets CellInputHelper instance.
        /// </summary>
        internal CellInputHelper InputHelper
        {
            get { return _inputHelper; }
        }

        /// <summary>
        /// Gets or sets I/O input helper.
        /// </summary>
        public bool InputHelperEnabled
        {
            get
            {
                try
                {
                    // Only the getter reports and rethrows errors; the setter writes the flag
                    // directly.
                    return _inputHelper.Enabled;
                }
                catch (Exception ex)
                {
                    UnhandledErrorHandler.HandleException(ex);
                    throw;
                }
            }
            set
            {
                _inputHelper.Enabled = value;
            }
        }

        /// <summary>
        /// The helper starts with the transparent placeholder as its icon until SetInputHelperIcon
        /// loads a real one.
        /// </summary>
        private readonly CellInputHelper _inputHelper = new CellInputHelper(EmptyBmp);

    } // Cell
}

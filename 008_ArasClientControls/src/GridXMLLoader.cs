/*
 * Builds a grid control from an XML table document and writes a grid back out as the same XML. Run
 * parses the string, and processNode walks the elements depth first. It calls onStartTag on entry,
 * onText for td, th and prop content, and onEndTag after the children. Start handlers leave cursor
 * state in fields (current row, cell, column lists, combo list) so that nested tags attach to
 * their latest parent. End handlers commit what was gathered: columns copies the collected Column
 * objects into the grid, and table finishes initialization. The static Get*XML methods emit the
 * same tags and attribute names from a live grid, so their output can be loaded again by Run.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Text;
using System.Xml;
using System.Diagnostics;
using System.Globalization;
using System.Security;
using System.Collections.Generic;
using Aras.Net;

namespace Aras.Client.Controls
{
  #region GridXMLLoader
  /// <summary>
  /// One instance carries the parse state for a document; its fields are cursors set by start tags
  /// and read by later tags or by the matching end tag.
  /// </summary>
  internal class GridXMLLoader
  {
    internal GridContainer container;
    internal string docName;
    /// <summary>
    /// Cell that receives element text; set by td or th start, cleared on their end and by row,
    /// header and table starts, so text arriving with no current cell is dropped by onText.
    /// </summary>
    internal Cell cur_cell;
    /// <summary>
    /// Row that new cells and userdata attach to: the header row inside thead, the input row when
    /// the row id matches, otherwise the last added data row.
    /// </summary>
    internal Row cur_row;
    /// <summary>
    /// Captured at tr start and applied at tr end, after all of the row's cells exist.
    /// </summary>
    internal bool cur_row_bold = false;
    internal bool cur_row_selected = false;
    /// <summary>
    /// Parallel lists created by a columns start tag; initCol appends one entry to each of the four
    /// per column tag, so index i in every list refers to the same column.
    /// </summary>
    internal List<Column> cols;
    internal List<string> init_widths;
    internal List<string> hor_aligns;
    internal List<string> col_orders;

    /// <summary>
    /// Set when initGrid had to create the grid; the table end tag then adds it to the container's
    /// controls.
    /// </summary>
    internal bool newGrid;

    /// <summary>
    /// Labels and values of the current list tag, paired by index; both are null outside a list
    /// that has an id, which makes listitem tags no-ops.
    /// </summary>
    internal int listId = 0;
    internal ArrayList list = null;
    internal ArrayList listvals = null;

    /// <summary>
    /// 0 does a full load (create or clear the grid, load icons); any positive value only reapplies
    /// table attributes, and 1 also clears row and cell variables first.
    /// </summary>
    internal int mode = 0;

    /// <summary>
    /// doc holds either XML text or another string; Run parses it only when it starts with '&lt;'.
    /// </summary>
    internal GridXMLLoader(GridContainer gridContainer, string doc) {
      container = gridContainer;
      docName = doc;
    }

    internal GridXMLLoader(GridContainer gridContainer, string doc, int mode) : this(gridContainer, doc) {
      this.mode = mode;
    }

    /// <summary>
    /// The mass-change begin/end pair brackets the whole load, and the finally block makes the end
    /// call run even when parsing throws. Exceptions are swallowed, so a malformed document keeps
    /// whatever was applied before the failure, and GridLoaderXmlLoaded is not raised.
    /// </summary>
    public void Run() {
      this.container.FireMassChangeBegin();
      try {
        // Any other string is ignored; only the begin and end notifications fire.
        if (docName.StartsWith("<"))
        {
          XmlDocument doc = WindowsAuthenticationHelper.CreateXmlDocument();
          doc.LoadXml(docName);
          this.processNode(doc.DocumentElement);
          // The text is dropped after a successful parse; a second Run call then dereferences the
          // null docName inside the try, and the catch swallows that exception.
          this.docName = null;
          if(GridLoaderXmlLoaded != null)
          {
            GridLoaderXmlLoaded(true);
          }
          // A fresh load counts as unedited, since every value came from the document.
          container.grid.dataWasEditedByUser = false;
        }
      }
      catch (Exception)
      {
      }
      finally
      {
        this.container.FireMassChangeEnd();
      }
    }


    /// <summary>
    /// Recursive depth-first walk. Attribute local names are upper-cased and the element name
    /// lower-cased with the invariant culture, so handlers can match keys such as WIDTH whether the
    /// XML says width or Width. Two attributes whose local names differ only in case collapse into
    /// one key, and the later one wins.
    /// </summary>
    private  void processNode(XmlElement node)
    {
        if (node == null)
        {
            return;
        }
        XmlAttributeCollection attributes = node.Attributes;
        Dictionary<string, string> attrs = new Dictionary<string, string>();
        for (int i = 0; i < attributes.Count; i++)
        {
            attrs[attributes[i].LocalName.ToUpper(CultureInfo.InvariantCulture)] = attributes[i].Value;
        }

        string name = node.LocalName.ToLower(CultureInfo.InvariantCulture);

        this.onStartTag(name, attrs);

        // InnerText includes all descendant text, so a td with child elements gets their text
        // concatenated as its value. prop text also reaches onText, but only a current cell
        // consumes it.
        if (name.Equals("td", StringComparison.Ordinal) || name.Equals("th", StringComparison.Ordinal) || name.Equals("prop", StringComparison.Ordinal))
            this.onText(node.InnerText);

        XmlNodeList nl = node.SelectNodes("./*");
        for (int i = 0; i < nl.Count; i++)
        {
            processNode((XmlElement)nl[i]); 
        }
        
        // Runs after the children, so commit logic sees all nested rows, cells, columns and items.
        this.onEndTag(name);
    }

    /// <summary>
    /// Dispatches on the lower-cased element name; names not listed, including prop, do nothing on
    /// start. An inputrow tag gets its ID forced to the grid's input row id, which initRow then
    /// recognizes to build the input row instead of a data row.
    /// </summary>
    public virtual void onStartTag(string name, Dictionary<string, string> attributes) {
      if (name.Equals("tr") || name.Equals("inputrow")) {
        if (name.Equals("inputrow")) attributes["ID"] = container.grid.input_row_id;
        initRow(attributes);
      } else
      if (name.Equals("td"))
        initTD(attributes);
      else
      if (name.Equals("th"))
        initTH(attributes);
      else
      if (name.Equals("userdata"))
        initUserdata(attributes);
      else
      if (name.Equals("column"))
        initCol(attributes);
      else
      if (name.Equals("menuitem"))
        initMenuItem(attributes);
      else
        if (name.Equals("separator"))
        {
          InitMenuSeparator(attributes);
        }
        else
          if (name.Equals("listitem"))
            initListItem(attributes);
          else
            if (name.Equals("thead"))
              InitHeader(attributes);
            else
              if (name.Equals("list"))
                initList(attributes);
              else
                if (name.Equals("columns"))
                  InitColumns(attributes);
                else
                  if (name.Equals("menu"))
                    initMenu(attributes);
                  else
                    if (name.Equals("table"))
                      initGrid(attributes);
    }

    public virtual void onEndTag(string name) {
      if (name.Equals("td") || name.Equals("th")) {
        cur_cell = null;
      } else
      if (name.Equals("tr")) {
        // Bold and selection are applied only after the cells exist; selection honours the grid's
        // multiselect flag.
        if (cur_row != null) {
          if (cur_row_bold)
            cur_row.SetRowBold();
          if (cur_row_selected)
            this.container.grid.setSelectedRow3(cur_row, container.grid.multiselect, false);
        }
        if (container.grid.hor_aligns != null)
          cur_row.SetHorAligns(container.grid.hor_aligns);
      } else
      if (name.Equals("thead")) {
        // The column count comes from the number of th cells collected in the header row, so three
        // th tags give col_num 3 before initHeader runs.
        container.grid.col_num = this.container.grid.HeaderRow.contents.Count;
        container.grid.initHeader();
      } else
      if (name.Equals("columns")) {
        if (this.cols != null) {
          container.grid.columns = new Column[this.cols.Count];
          for (int i=0; i<this.cols.Count; i++)
            container.grid.columns[i] = this.cols[i];
          // Widths are copied outside the try. The alignment and order steps are inside it, so a
          // non-numeric or out-of-range ORDER logs to standard error and stops at that entry,
          // leaving later columns unordered by this load.
          container.grid.InitWidths = this.init_widths.ToArray();
          try {
            container.grid.HorAligns = this.hor_aligns.ToArray();
            for (int i=0; i<this.col_orders.Count; i++) {
              int ord = int.Parse(this.col_orders[i]);
              this.container.grid.columns[i].Order = ord;
              // orderCol maps display position to column index: orders "1","0" for two columns
              // give orderCol[1]=0 and orderCol[0]=1.
              this.container.grid.orderCol[ord] = i;
            }
          } catch(Exception error) {
            Console.Error.WriteLine(error.Message + error.StackTrace);
          }
        }
      } else
      if (name.Equals("list")) {
        // Labels and values go to the grid as two parallel arrays under the same list id. The
        // fields are then nulled so stray listitem tags after the list are ignored.
        string[] lst = new string[this.list.Count];
        this.list.CopyTo(lst);
        this.list = null;
        container.grid.setComboList(lst, this.listId);
        lst = new string[this.listvals.Count];
        this.listvals.CopyTo(lst);
        this.listvals = null;
        container.grid.setComboListValues(lst, this.listId);
      } else
      if (name.Equals("table")) {
        // A new grid is attached to the container only once all rows exist; Initialize(false) runs
        // for new and reused grids alike.
        if (newGrid) {
          this.container.Controls.Add(this.container.grid);
          this.container.PerformLayout();
        }
        container.grid.Initialize(false);
      }
    }

    /// <summary>
    /// Text is stored only when a td or th is open; InitValue interprets it for that cell.
    /// </summary>
    public virtual void onText(string text) {
      if (this.cur_cell != null) {
        this.cur_cell.InitValue(text);
      }
    }

    /// <summary>
    /// Called by initGrid only when the container has no grid yet.
    /// </summary>
    internal virtual void createGrid() {
      container.grid = new Grid(container, null);
    }

    protected virtual void initGrid(Dictionary<string, string> attr)
    {
      // Attribute-only reload: the existing grid keeps its rows, columns and icons, and just the
      // table flags are re-read.
      if (mode > 0) {
        if (mode == 1) 
          container.grid.ClearRowAndCellVariables();

        InitGridVariables(attr);
        return;
      }

      // A full load either creates the grid or clears the existing one before anything else is
      // applied.
      if (container.grid == null) {
        createGrid();
        newGrid = true;
      }
      else {
        container.grid.Clear();
      }

      // Resetting cols makes initCol ignore column tags until a columns tag starts new lists.
      this.cols = null;
      this.cur_cell = null;

      // A missing attribute leaves the out variable null, and the icon loaders receive that null.
      string iconChk0;
      attr.TryGetValue("ICONCHK0", out iconChk0);
      string iconChk1;
      attr.TryGetValue("ICONCHK1", out iconChk1);
      container.LoadCheckboxIcons(iconChk0, iconChk1);

      string sortUp;
      attr.TryGetValue("SORT_UP", out sortUp);
      string sortDown;
      attr.TryGetValue("SORT_DOWN", out sortDown);
      container.LoadSortIcons(sortUp, sortDown);

      InitGridVariables(attr);
    }

    /// <summary>
    /// Each attribute overrides a grid setting only when present and non-empty; the current value
    /// is passed as the default, so absent attributes keep what the grid already has. Negatively
    /// named flags are inverted both ways: with is_sortable true, NOSORT="true" gets default false,
    /// parses true, and stores !true = false.
    /// </summary>
    private void InitGridVariables(Dictionary<string, string> attr)
    {
      int fixedCols;
      string value;
      if (attr.TryGetValue("DELIM", out value) && !String.IsNullOrEmpty(value))
      {
        container.grid.par_delim = value;
      }

      if (attr.TryGetValue("SEL_BGCOLOR", out value) && !String.IsNullOrEmpty(value))
      {
        this.container.grid.props.hlBgColor = Cell.Str2Color(value, this.container.grid.props.hlBgColor);
      }

      if (attr.TryGetValue("SEL_TEXTCOLOR", out value) && !String.IsNullOrEmpty(value))
      {
        this.container.grid.props.hlTextColor = Cell.Str2Color(value, this.container.grid.props.hlTextColor);
      }

      if (attr.TryGetValue("FONT", out value) && !String.IsNullOrEmpty(value))
      {
        container.grid.FontStr = value;
      }

      if (attr.TryGetValue("INPUT_ROW", out value) && !String.IsNullOrEmpty(value))
      {
        this.container.InputRow = value;
      }

      // FIXEDCOLS is applied only when it parses as an integer; other text leaves fixedCols
      // unchanged.
      if (attr.TryGetValue("FIXEDCOLS", out value) && !String.IsNullOrEmpty(value) && Int32.TryParse(value, out fixedCols))
      {
        this.container.grid.fixedCols = fixedCols;
      }

      // NOHEADER can only hide the header. If the header is already hidden, the default true keeps
      // it hidden and hrowShift is zeroed again. NOHEADER="false" returns false and leaves
      // show_hrow as it was.
      if (InitVariable("NOHEADER", attr, !container.grid.show_hrow))
      {
        container.grid.hrowShift = 0;
        container.grid.show_hrow = false;
      }

      container.grid.is_colresizable =     InitVariable("COLUMN_RESIZABLE", attr, container.grid.is_colresizable);
      container.grid.draw_grid =           InitVariable("DRAW_GRID", attr, container.grid.draw_grid);

      container.grid.is_sortable =         !InitVariable("NOSORT", attr, !container.grid.is_sortable);
      container.grid.is_editable =         InitVariable("EDITABLE", attr, container.grid.is_editable);
      container.grid.may_select_row =      !InitVariable("NOROWSELECT", attr, !container.grid.may_select_row);
      container.grid.multiselect =         InitVariable("MULTISELECT", attr, container.grid.multiselect);
      container.grid.is_coldraggable =     InitVariable("COLUMN_DRAGGABLE", attr, container.grid.is_coldraggable);
      // HIDE_ON_LOAD="true" turns painting off; it stays off until something re-enables it.
      container.grid.PaintEnabled =        !InitVariable("HIDE_ON_LOAD", attr, !container.grid.PaintEnabled);
      container.grid.enterAsTab =          InitVariable("ENTERASTAB", attr, container.grid.enterAsTab);
      container.grid.thin_border =         InitVariable("THINBORDER", attr, container.grid.thin_border);
      container.grid.bg_invert =           InitVariable("BGINVERT", attr, container.grid.bg_invert);
      container.grid.justify =             InitVariable("JUSTIFY", attr, container.grid.justify);
      container.grid.headerFlat =          InitVariable("HEADERFLAT", attr, container.grid.headerFlat);
      container.grid.fillHeaderSpace =     InitVariable("FILLHEADERSPACE", attr, container.grid.fillHeaderSpace);
      container.grid.copyToClipboardAllowed = InitVariable("COPYTOCLIPBOARDALLOWED", attr, container.grid.copyToClipboardAllowed);
      container.grid.zebra =               InitVariable("ZEBRA", attr, container.grid.zebra);
      container.grid.sortOnInsert =        InitVariable("SORTONINSERT", attr, container.grid.sortOnInsert);
      container.grid.enableHtml =          InitVariable("ENABLEHTML", attr, container.grid.enableHtml);
    }

    /// <summary>
    /// Shorthand whose default is false.
    /// </summary>
    internal static bool InitVariable(string varName, Dictionary<string, string> attr)
    {
      return InitVariable(varName, attr, false);
    }

    /// <summary>
    /// An absent or empty attribute returns the default. A present value must pass
    /// Boolean.TryParse, which is case-insensitive and ignores surrounding whitespace. Anything
    /// else, such as "1" or "yes", yields false rather than the default.
    /// </summary>
    internal static bool InitVariable(string varName, Dictionary<string, string> attr, bool defaulValue)
    {
      bool result = defaulValue;
      string value;
      if (attr.TryGetValue(varName, out value) && !String.IsNullOrEmpty(value))
      {
        result = (Boolean.TryParse(value, out result)) ? result : false;
      }
      return result;
    }

    /// <summary>
    /// Replaces any existing header row and points cur_row at it, so the following th cells land in
    /// the header. HEIGHT is taken only when it is a positive integer.
    /// </summary>
    internal void InitHeader(Dictionary<string, string> attr)
    {
      this.cur_cell = null;
      this.container.grid.HeaderRow = new HeaderRow(this.container.grid);
      this.cur_row = container.grid.HeaderRow;

      string value;
      int height;
      if (attr.TryGetValue("HEIGHT", out value) && !String.IsNullOrEmpty(value) && Int32.TryParse(value, out height) && height > 0)
      {
        this.cur_row.height = height;
      }
    }

    /// <summary>
    /// Header cells use exactly the td attribute handling.
    /// </summary>
    internal virtual void initTH(Dictionary<string, string> attr) {
      this.initTD(attr);
    }

    /// <summary>
    /// Overridable hook for adding a data row; initRow uses it for every row except the input row.
    /// </summary>
    internal virtual Row AddRow(string id) {
      return container.grid.AddRow(id);
    }

    /// <summary>
    /// A row whose ID equals the grid's input row id becomes the input row, replacing the saved
    /// one, instead of being appended. A missing ID gives a null id, which matches only when
    /// input_row_id is also null.
    /// </summary>
    internal virtual void initRow(Dictionary<string, string> attr)
    {
      string value;

      string id;
      attr.TryGetValue("ID", out id);

      this.cur_cell = null;
      if (container.grid.input_row_id == id) {
        this.container.grid.SavedInputRow = null;
        container.grid.InputRow = this.cur_row = new Row(container.grid, id);
        // VISIBLE defaults to true, so the input row is shown unless visible="false". Each shown
        // input row shifts data rows down by one.
        if (InitVariable("VISIBLE",attr, true)) {
          container.grid.show_input_row = true;
          container.grid.hrowShift++;
        }
      } else
        this.cur_row = AddRow(id);

      // Without an ACTION attribute, the row's action falls back to its row id.
      if(attr.TryGetValue("ACTION", out value) && !String.IsNullOrEmpty(value)) {
        this.cur_row.Action = value;
      } else {
        this.cur_row.Action = this.cur_row.GetRowId();
      }

      // Both default to false for each row and are applied at tr end.
      this.cur_row_bold = InitVariable("BOLD", attr);
      this.cur_row_selected = InitVariable("SELECTED", attr);
      // Font and colours are kept as strings on the row so that initTD can use them as fallbacks
      // for cells without their own values.
      if (attr.TryGetValue("FONT", out value) && !String.IsNullOrEmpty(value))
        this.cur_row.font = value;
      if (attr.TryGetValue("TEXTCOLOR", out value) && !String.IsNullOrEmpty(value))
        this.cur_row.textColor = value;
      if (attr.TryGetValue("BGCOLOR", out value) && !String.IsNullOrEmpty(value))
        this.cur_row.bgColor = value;
      int height;
      // Unlike the header height, any integer is accepted here, including zero or negative values.
      if (attr.TryGetValue("HEIGHT", out value) && !String.IsNullOrEmpty(value) && Int32.TryParse(value, out height))
        this.cur_row.height = height;
    }

    /// <summary>
    /// A td with no current row is dropped; otherwise a new cell is appended to the row and becomes
    /// the target for text.
    /// </summary>
    internal virtual void initTD(Dictionary<string, string> attr) {
      if (this.cur_row == null)
        return;
      this.cur_cell = this.cur_row.AddCell();
      GridXMLLoader.initTD(attr, this.cur_cell, this.cur_row);
    }

    /// <summary>
    /// Runs the column parser on the cell's own attributes, so a td can carry EDIT, SORT,
    /// INPUTFORMAT or LOCALE like a column. Because a fresh Column is used, a cell without them
    /// gets the default format fields, which overwrite whatever the cell held.
    /// </summary>
    internal static void initTD(Dictionary<string, string> attr, Cell cell2init, Row parentRow)
    {
      // copy format & other stuff from column attributes
      Column col = new Column();
      GridXMLLoader.initCol(attr, col);
      if (col != null)
      {
        cell2init.inputFormat = col.inputFormat;
        cell2init.inputLocale = col.inputLocale;
        cell2init.isDate      = col.isDate;
        cell2init.isNumeric   = col.isNumeric;
        cell2init.type        = col.type;
        cell2init.comboType   = col.comboType;
      }

      string value;

      // The cell's attribute wins and the row value is the fallback. For example, a row with
      // bgColor="red" and a td without BGCOLOR gives red, while a td with BGCOLOR="blue" gives
      // blue.
      if (attr.TryGetValue("FONT", out value) && !String.IsNullOrEmpty(value) || parentRow != null && !String.IsNullOrEmpty(parentRow.font))
      {
        if (String.IsNullOrEmpty(value))
          value = parentRow.font;
        cell2init.SetFont(value);
      }

      if (attr.TryGetValue("TEXTCOLOR", out value) && !String.IsNullOrEmpty(value) || parentRow != null && !String.IsNullOrEmpty(parentRow.textColor))
      {
        if (String.IsNullOrEmpty(value))
          value = parentRow.textColor;
        cell2init.SetTextColor(value);
      }

      if (attr.TryGetValue("BGCOLOR", out value) && !String.IsNullOrEmpty(value) || parentRow != null && !String.IsNullOrEmpty(parentRow.bgColor))
      {
        if (String.IsNullOrEmpty(value))
          value = parentRow.bgColor;
        cell2init.SetBgColor(value);
      }

      if (attr.TryGetValue("ALIGN", out value) && !String.IsNullOrEmpty(value))
        cell2init.SetHorAlign(value);

      if (attr.TryGetValue("LINK", out value) && !String.IsNullOrEmpty(value))
        cell2init.SetLink(value);

      // These keep the cell's current value when the attribute is absent.
      cell2init.underline =        InitVariable("UNDERLINE", attr, cell2init.underline);
      cell2init.strikeThrough =    InitVariable("STRIKETHROUGH", attr, cell2init.strikeThrough);
      cell2init.editable =         InitVariable("EDITABLE", attr, cell2init.editable);
    }

    /// <summary>
    /// Stores one key/value pair on the current row; a missing KEY or VALUE is passed as null.
    /// </summary>
    internal virtual void initUserdata(Dictionary<string, string> attr) {
      if (this.cur_row == null)
        return;
      
      string key;
      attr.TryGetValue("KEY", out key);
      
      string value;
      attr.TryGetValue("VALUE", out value);

      this.cur_row.SetUserdata(key, value);
    }

    /// <summary>
    /// Passes the menu tag's attribute names, upper-cased, and not their values to the grid; a bare
    /// menu tag passes an empty array. Items arrive later from menuitem children.
    /// </summary>
    internal virtual void initMenu(Dictionary<string, string> attr) {
      string[] menuItems = new string[attr.Count];
      attr.Keys.CopyTo(menuItems, 0);
      container.grid.initMenu(menuItems);
    }

    /// <summary>
    /// The label is used as both the item's text and its Name, and clicks go to the grid's
    /// actionPerformed. Items without a label are skipped.
    /// </summary>
    internal virtual void initMenuItem(Dictionary<string, string> attr) {
      string label;
      if (attr.TryGetValue("LABEL", out label) && !String.IsNullOrEmpty(label))
        container.grid.contextMenu.Items.Add(new ToolStripMenuItemWrapper(label, null, container.grid.actionPerformed) { Name = label });
    }

    /// <summary>
    /// A separator is added whatever attributes it carries.
    /// </summary>
    internal void InitMenuSeparator(Dictionary<string, string> attr)
    {
      this.container.grid.contextMenu.Items.Add(new ToolStripSeparator());
    }

    /// <summary>
    /// Starts empty parallel lists that collect the column tags inside this element until the
    /// columns end tag commits them.
    /// </summary>
    internal void InitColumns(Dictionary<string, string> attr) {
      this.cols = new List<Column>();
      this.init_widths = new List<string>();
      this.hor_aligns = new List<string>();
      this.col_orders = new List<string>();
    }

    /// <summary>
    /// A non-numeric id makes Int32.Parse throw, which ends the whole load in Run's catch. Without
    /// an id, item collection is turned off.
    /// </summary>
    internal virtual void initList(Dictionary<string, string> attr) {
      string id;
      if (attr.TryGetValue("ID", out id) && !String.IsNullOrEmpty(id)) {
        listId = Int32.Parse(id);
        list = ArrayList.Synchronized(new ArrayList(10));
        listvals = ArrayList.Synchronized(new ArrayList(10));
      } else {
        listId = 0;
        list = listvals = null;
      }
    }

    /// <summary>
    /// Only items with both LABEL and VALUE attributes are collected; empty strings are still
    /// accepted.
    /// </summary>
    internal virtual void initListItem(Dictionary<string, string> attr) {
      if (this.list == null || this.listvals == null)
        return;
      string label;
      string value;
      if ((attr.TryGetValue("LABEL", out label) && attr.TryGetValue("VALUE", out value))) {
        list.Add(label);
        listvals.Add(value);
      }
    }

    /// <summary>
    /// Missing WIDTH, ALIGN and ORDER default to "0", "" and the column's index, so the third
    /// column without ORDER gets "2". Column tags outside a columns element return null and are
    /// ignored.
    /// </summary>
    internal virtual Column initCol(Dictionary<string, string> attr) {
      if (this.cols == null)
        return null;
      Column col = new Column();
      this.cols.Add(col);

      string value;
      if (attr.TryGetValue("WIDTH", out value)) {
        this.init_widths.Add(value);
      } else {
        this.init_widths.Add("0");
      }
      if (attr.TryGetValue("ALIGN", out value)) {
        this.hor_aligns.Add(value);
      } else {
        this.hor_aligns.Add("");
      }
      if (attr.TryGetValue("ORDER", out value)) {
        this.col_orders.Add(value);
      } else {
        this.col_orders.Add(this.col_orders.Count.ToString());
      }
      GridXMLLoader.initCol(attr, col);
      return col;
    }

    /// <summary>
    /// EDIT has the form TYPE or TYPE:param. "FIELD:20" gives a FIELD column with maxlen 20, and
    /// "COMBO:3" a combo bound to list 3. An unrecognized type leaves col.type unchanged, and a
    /// non-numeric param makes Int32.Parse throw.
    /// </summary>
    internal static void initCol(Dictionary<string, string> attr, Column col) {

      string editTypeAndParam;
      if(attr.TryGetValue("EDIT",out editTypeAndParam) && !String.IsNullOrEmpty(editTypeAndParam)) {
        int index = editTypeAndParam.IndexOf(":");
        string editType = (index > -1? editTypeAndParam.Substring(0,index) : editTypeAndParam).ToUpper(CultureInfo.InvariantCulture);
        if (editType.Equals("NOEDIT")) {
          col.type = Column.NOEDIT;
        } else if (editType.Equals("FIELD")) {
          col.type = Column.FIELD;
          if (index > -1)
            col.maxlen = Int32.Parse(editTypeAndParam.Substring(index + 1));
        } else if (editType.Equals("COMBO")) {
          col.type = Column.COMBO;
          // COMBO_TYPE is an integer cast to ComboType. A parse failure falls back to Bound, and
          // the cast accepts any integer.
          ComboType ct = ComboType.Bound;
          try {
            string comboType;
            if(attr.TryGetValue("COMBO_TYPE", out comboType) && !String.IsNullOrEmpty(comboType))
              ct = (ComboType)Int32.Parse(comboType);
          } catch(Exception) {
            ct = ComboType.Bound;
          }
          col.comboType = ct;
          if (index > -1)
              col.list = Int32.Parse(editTypeAndParam.Substring(index + 1));
        } else if (editType.Equals("MV_LIST")) {
          col.type = Column.MV_LIST;
          if (index > -1)
              col.list = Int32.Parse(editTypeAndParam.Substring(index + 1));
        }
      }

      string typeColumn;
      // Only the exact, case-sensitive value IMAGE attaches the image flyweight.
      if (attr.TryGetValue("TYPE", out typeColumn) && !String.IsNullOrEmpty(typeColumn)) {
        if (typeColumn.Equals("IMAGE"))
        {
          col.Flyweight = new VaultImageCellFlyweight();
        }
      }

      string value;
      if (attr.TryGetValue("COLNAME", out value))
        col.columnName = value;

      col.bg_invert =            InitVariable("BGINVERT", attr, col.bg_invert);
      col.text_invert =          InitVariable("TEXTCOLORINVERT", attr, col.text_invert);
      col.resizable =            InitVariable("RESIZABLE", attr, col.resizable);
      col.visible =              InitVariable("VISIBLE", attr, col.visible);
      // WIDTH="0" hides the column and blocks resizing, overriding VISIBLE and RESIZABLE. Only the
      // exact string "0" triggers this, so "00" does not.
      if (attr.TryGetValue("WIDTH", out value) && "0".Equals(value)) {
        col.resizable = false;
        col.visible = false;
      }

      // Each SORT value sets one flag and clears none, so a column that was numeric stays numeric
      // when DATE is applied.
      if (attr.TryGetValue("SORT", out editTypeAndParam) && !String.IsNullOrEmpty(editTypeAndParam)) {
        editTypeAndParam = editTypeAndParam.ToUpper(CultureInfo.InvariantCulture);
        if (editTypeAndParam.Equals("NOSORT")) {
          col.sortable = false;
        } else if (editTypeAndParam.Equals("NUMERIC")) {
          col.isNumeric = true;
        } else if (editTypeAndParam.Equals("DATE")) {
          col.isDate = true;
        }
      }
      if (attr.TryGetValue("INPUTFORMAT", out value))
        col.inputFormat = value;
      if (attr.TryGetValue("LOCALE", out value) && !String.IsNullOrEmpty(value)) {
        // A four-character code is split into language and region: "enUS" becomes "en-US". This
        // path has no try, so an invalid code throws; other lengths are tried directly and fall
        // back to null on failure.
        if (value.Length == 4) {
          col.inputLocale = new CultureInfo(value.Substring(0,2) + "-" + value.Substring(2));
        } else {
          try {
            col.inputLocale = new CultureInfo(value);
          } catch(Exception) {
            col.inputLocale = null;
          }
        }
      }

      // Unlike the flags above, PASSWORD defaults to false rather than the column's current value,
      // so an absent attribute clears it.
      col.isPassword =             InitVariable("PASSWORD", attr);
    }

    /// <summary>
    /// Output order is table attributes, header, columns, lists, menu, then rows, matching what the
    /// loader reads. Rows in Delete state are left out, and the buffer capacity assumes about 16
    /// characters per cell.
    /// </summary>
    internal static string GetGridXML(Grid grid, bool useValues) {
      int rowCount = grid.rows.Count;
      int colCount = grid.columns.Length;
      StringBuilder retBuf = new StringBuilder(rowCount  * colCount * 16);

      retBuf.Append("<table ");

      retBuf.Append(GetGridAttributesXML(grid));

      retBuf.Append(">");

      retBuf.Append(GridXMLLoader.getGridHeadXML(grid, useValues));
      for (int i=0; i<rowCount; i++) {
        Row row = (Row) grid.rows[i];
        if (row.State == RowState.Delete)
          continue;
        retBuf.Append(GridXMLLoader.GetRowXML(row, useValues));
      }

      retBuf.Append("</table>");
      return retBuf.ToString();
    }

    /// <summary>
    /// The names match those InitGridVariables reads, since processNode upper-cases them. Each
    /// boolean is written only in one state, so on reload the other state is whatever the loading
    /// grid already holds. Font and highlight colours are always written.
    /// </summary>
    internal static string GetGridAttributesXML(Grid grid)
    {
      string ret;
      ret = "";
      if (grid.is_editable)
        ret += " editable=\""               + bool.TrueString + "\"";
      ret += " font=\""                     + grid.FontStr    + "\"";
      ret += " sel_bgColor=\""              + Cell.colorToStr(grid.props.hlBgColor) + "\"";
      ret += " sel_TextColor=\""            + Cell.colorToStr(grid.props.hlTextColor) + "\"";
      if (grid.draw_grid)
        ret += " draw_grid=\""              + bool.TrueString + "\"";
      if (!grid.is_sortable)
        ret += " noSort=\""                 + bool.TrueString + "\"";
      if (!grid.may_select_row)
        ret += " noRowSelect=\""            + bool.TrueString + "\"";
      if (grid.multiselect)
        ret += " multiselect=\""            + bool.TrueString + "\"";
      if (grid.is_coldraggable)
        ret += " column_draggable=\""       + bool.TrueString + "\"";
      if (!grid.show_hrow)
        ret += " noHeader=\""               + bool.TrueString + "\"";
      if (grid.justify)
        ret += " justify=\""                + bool.TrueString + "\"";
      if (!grid.enableHtml)
        ret += " enableHtml=\""             + bool.FalseString + "\"";
      if (!grid.is_colresizable)
        ret += " column_resizable=\""       + bool.FalseString + "\"";
      if (grid.fixedCols > 0)
        ret += " fixedCols=\""              + grid.fixedCols + "\"";
      if (!grid.enterAsTab)
        ret += " enterAsTab=\""             + bool.FalseString + "\"";
      if (grid.thin_border)
        ret += " thinBorder=\""             + bool.TrueString + "\"";
      if (!grid.bg_invert)
        ret += " bgInvert=\""               + bool.FalseString + "\"";
      if (grid.headerFlat)
          ret += " headerFlat=\""           + bool.TrueString + "\"";
      if (!grid.fillHeaderSpace)
          ret += " fillHeaderSpace=\""      + bool.FalseString + "\"";
      if (!grid.copyToClipboardAllowed)
          ret += " copyToClipboardAllowed=\"" + bool.FalseString + "\"";
      if (grid.zebra)
          ret += " zebra=\""                + bool.TrueString + "\"";
      if (grid.sortOnInsert)
        ret += " sortOnInsert=\""           + bool.TrueString + "\"";
      return ret;
    }

    internal static string getGridHeadXML(Grid grid, bool useValues) {
      string retStr;
      int i;
      Column col;

      // The header row comes first, as a thead element.
      retStr = GridXMLLoader.GetRowXML(grid.HeaderRow, useValues);

      retStr += "<columns>";
      for (i=0; i<grid.columns.Length; i++) {
        col = grid.columns[i];
        retStr += "<column ";

        retStr += "width=\""                + grid.columns[i].Width + "\" ";

        string boolPatternFalse  = "=\"" + bool.FalseString + "\" ";
        string boolPatternTrue   = "=\"" + bool.TrueString  + "\" ";
        retStr += "edit=\"";
        // Reverses initCol's EDIT parsing. For COMBO, COMBO_TYPE is spliced in by closing the edit
        // quote early: list 3 with type 1 yields edit="COMBO:3" COMBO_TYPE="1".
        if(col.type == Column.NOEDIT) {
          retStr += "NOEDIT";
        } else if(col.type == Column.FIELD) {
          retStr += "FIELD";
          if (col.maxlen > -1)
              retStr += ":" + col.maxlen;
        } else if(col.type == Column.COMBO) {
          retStr += "COMBO";
          if (col.list > -1)
              retStr += ":" + col.list;
          retStr += "\" COMBO_TYPE=\"" + ((int)col.comboType);
        } else if (col.type == Column.MV_LIST) {
          retStr += "MV_LIST";
          if (col.list > -1)
              retStr += ":" + col.list ;
        }
        retStr += "\" ";
        // The image type is recognized by its full type name string.
        if (col.Flyweight != null && col.Flyweight.GetType().FullName.Equals("Aras.Client.Controls.VaultImageCellFlyweight")){
          retStr += "TYPE=\"IMAGE\" ";
        }
        // Only one sort value is written, with NOSORT taking priority, so a non-sortable numeric
        // column comes back as just NOSORT.
        if(!col.sortable || col.isNumeric || col.isDate) {
          retStr += "sort=\"";
          if(!col.sortable) {
            retStr += "NOSORT";
          } else if(col.isNumeric) {
            retStr += "NUMERIC";
          } else if(col.isDate) {
            retStr += "DATE";
          }
          retStr += "\" ";
        }

        if(!col.resizable)
          retStr += "resizable" + boolPatternFalse;
        if(col.inputFormat != null)
          retStr += "inputformat=\"" + escapeXML(col.inputFormat) + "\" ";
        if(col.inputLocale != null) {
          // The locale is written as language plus region, with en-US giving "enUS", which initCol
          // splits back into a culture name.
          retStr += "locale=\"" + col.inputLocale.TwoLetterISOLanguageName +
                                  new System.Globalization.RegionInfo(col.inputLocale.LCID).TwoLetterISORegionName + "\" ";
        }
        if(grid.hor_aligns != null && i < grid.hor_aligns.Length)
          retStr += "align=\"" + grid.hor_aligns[i] + "\" ";
        // Order is always written, so a reload restores the display order through orderCol.
        retStr += "order=\"" + grid.columns[i].Order + "\" ";
        if(!col.bg_invert)
          retStr += "bgInvert" + boolPatternFalse;
        if (col.isPassword)
          retStr += "password" + boolPatternTrue;

        retStr += "/>";
      }
      retStr += "</columns>";

      // Each list id is its index in comboList.
      if (grid.comboList != null) {
        for (int k=0; k<grid.comboList.Count; k++) {
          // List ids are written as their index in comboList; ids that no list uses are skipped.
          if (grid.comboList[k] == null)
            continue;
          retStr += "<list id=\"" + k + "\">";
          string[] lst = (string[])grid.comboList[k];
          // When no values array exists for a list, the labels double as values.
          string[] lstvals = lst;
          if(grid.comboListValues != null && k < grid.comboListValues.Count)
            lstvals = (string[])grid.comboListValues[k];
          for (int j=0; j<lst.Length; j++) {
            retStr += "<listitem value=\"" + escapeXML(lstvals[j]) + "\" label=\"" + escapeXML(lst[j]) + "\"/>";
          }
          retStr += "</list>";
        }
      }
      if (grid.contextMenu != null) {
        retStr += "<menu>";
        for(i=0 ; i < grid.contextMenu.Items.Count; i++)
          retStr += "<menuitem label=\"" + escapeXML(grid.contextMenu.Items[i].Text) + "\"/>";
        retStr += "</menu>";
      }
      return retStr;
    }

    /// <summary>
    /// A HeaderRow becomes thead and every other row becomes tr. Cells come first, then one
    /// userdata element per stored key.
    /// </summary>
    internal static string GetRowXML(Row row, bool useValues) {
      StringBuilder retXml = new StringBuilder(1024);
      string tag_name = row is HeaderRow ? "thead" : "tr";
      retXml.Append('<');
      retXml.Append(tag_name);

      retXml.Append(GetRowAttributesXML(row));

      retXml.Append('>');
      for (int i=0; i<row.contents.Count; i++) {
        retXml.Append(GridXMLLoader.getCellXML(row.cell(i), useValues));
      }
      // store userdata
      if (row.user_datax != null) {
        IEnumerator keys = row.user_datax.Keys.GetEnumerator();
        while(keys.MoveNext()) {
          string key = (string)keys.Current;
          retXml.Append("<userdata key=\"");
          retXml.Append(GridXMLLoader.escapeXML(key));
          retXml.Append("\" value=\"");
          retXml.Append(GridXMLLoader.escapeXML((string)row.user_datax[key]));
          retXml.Append("\"/>");
        }
      }
      retXml.Append("</");
      retXml.Append(tag_name);
      retXml.Append('>');
      return retXml.ToString();
    }

    internal static string GetRowAttributesXML(Row row)
    {
      StringBuilder retXml = new StringBuilder(256);

      // Header rows carry no id or action.
      if (!(row is HeaderRow)) { // not header
        retXml.Append(" id=\"");
        retXml.Append(GridXMLLoader.escapeXML(row.row_id));
        retXml.Append("\"");

        retXml.Append(" action=\"");
        retXml.Append(GridXMLLoader.escapeXML(row.Action));
        retXml.Append("\"");
      }

      if (row is TreeRow) {
        retXml.Append(" level=\"");
        retXml.Append(((TreeRow)row).Level);
        retXml.Append("\"");
      }

      if (row.selected) {
        retXml.Append(" selected=\"");
        retXml.Append(bool.TrueString);
        retXml.Append("\"");
      }
      if (row.is_bold) {
        retXml.Append(" bold=\"");
        retXml.Append(bool.TrueString);
        retXml.Append("\"");
      }

      // Height is written only when it differs from the grid's default row height.
      if (row.height != row.grid.DefaultRowHeight) {
        retXml.Append(" height=\"");
        retXml.Append(row.height);
        retXml.Append("\"");
      }

      return retXml.ToString();
    }

    /// <summary>
    /// useValue chooses between the cell's stored value and its display label as the element text.
    /// </summary>
    internal static string getCellXML(Cell cell, bool useValue) {
      string tag_name = cell.row is HeaderRow ? "th" : "td";
      string retStr = "<" + tag_name + GetCellAttributesXML(cell) + ">";

      retStr += GridXMLLoader.escapeXML(useValue? cell.GetValue() : cell.getLabel());
      retStr = retStr + "</" + tag_name + ">";

      return retStr;
    }

    /// <summary>
    /// Font and colours are written only where the cell differs from the grid's defaults. Alignment
    /// is always written for header cells; for other cells it is written when grid alignments exist
    /// and differ from the column's.
    /// </summary>
    internal static string GetCellAttributesXML(Cell cell)
    {
      string retStr = "";
      if (!cell.row.grid.Font.Equals(cell.font))
        retStr += " font=\""         + cell.GetFont()                         + "\"";
      if (!cell.row.grid.props.textColor.Equals(cell.textColor))
        retStr += " textColor=\""    + Cell.colorToStr(cell.textColor)        + "\"";
      if (!cell.row.grid.props.bgColor.Equals(cell.bgColor))
        retStr += " bgColor=\""      + Cell.colorToStr(cell.bgColor)          + "\"";
      if(cell is HeaderCell
         || cell.row.grid.hor_aligns != null && !cell.GetHorAlign().Equals(cell.row.grid.hor_aligns[cell.column]))
        retStr += " align=\""     + cell.GetHorAlign()                     + "\"";
      if (cell.getLink() != null) {
        retStr += " link=\"" + GridXMLLoader.escapeXML(cell.getLink().ToString()) + "\"";
      }
      if (cell.isUnderline())
        retStr += " underline=\""    + bool.TrueString + "\"";
      if (cell.isStrikeThrough())
        retStr += " strikeThrough=\""+ bool.TrueString + "\"";
      return retStr;
    }

    /// <summary>
    /// SecurityElement.Escape replaces &lt;, &gt;, &amp;, " and ' with entities; null or empty
    /// strings are returned as they are.
    /// </summary>
    internal static string escapeXML(string s) {
      if(!string.IsNullOrEmpty(s)) {
       s = SecurityElement.Escape(s);
      }
      return s;
    }

        /// <summary>
        /// Raised with true only after a document has been parsed without an exception.
        /// </summary>
        public event GridLoaderXmlLoadedDelegate GridLoaderXmlLoaded;
    }
  #endregion

}

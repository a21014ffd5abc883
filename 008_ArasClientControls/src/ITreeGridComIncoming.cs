/*
 * Declares the contract a grid control exposes to COM callers. Appearance and behavior settings
 * are string, bool and int properties. Methods load rows from XML, read and write cells by row id
 * and column index, and manage selection, menus, sorting and a diff view. A further set of
 * operations treats rows as a tree of parents and children. Two internal enums follow: a
 * combinable set of popup animation flags and an edit state for rows.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Aras.Client.Controls
{
	/// <summary>
	/// InterfaceIsIDispatch exposes the interface only through IDispatch, so COM clients bind late
	/// and resolve members by name at run time. The Guid fixes the interface's COM identity, and
	/// changing it gives the interface a new one.
	/// </summary>
	[System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Runtime.InteropServices.Guid("5D6F28BA-CD8E-43f8-8123-E6C5409A7EF3")]	
	public interface ITreeGridComIncoming
	{
		bool AllowDrop { get; set; }

        string BGColor { get; set; }

        bool BGInvert { get; set; }

        string BorderGColor { get; set; }

        bool ColumnDraggable { get; set; }

        string ColumnFixed { get; set; }

        bool ColumnResizable { get; set; }

        string Delimeter { get; set; }

        bool DrawGrid { get; set; }

        bool Editable { get; set; }

        bool EnableHTML { get; set; }

        bool EnterAsTab { get; set; }

        string Font { get; set; }

        string HeaderAligns { get; set; }

        string HeaderBGColor { get; set; }

        bool HeaderFlat { get; set; }

        string HeaderFont { get; set; }

        int HeaderHeight { get; set; }

        string HeaderTextColor { get; set; }

        bool HideHeaderSpace { get; set; }

        bool HideOnLoad { get; set; }

        string IconSortDown { get; set; }

        string IconSortUp { get; set; }

        string InitWidthsPerc { get; set; }

        string InitWidthsPix { get; set; }

        string InputRow { get; set; }

        bool Justify { get; set; }

        bool NoCrosses { get; set; }

        bool NoHeader { get; set; }

        bool NoRowSelect { get; set; }

        bool NoSort { get; set; }

        string RowHeight { get; set; }

        string SelBGColor { get; set; }

        string SelectedItem { get; set; }

        string SelTextColor { get; set; }

        bool SortOnInsert { get; set; }

        string TextColor { get; set; }

        bool ThinBorder { get; set; }

        string XMLDoc { get; set; }

        string Zebra { get; set; }

		/// <summary>
		/// Most members below identify a row by its string id and a cell by that id plus an int
		/// column index. AddColumn instead describes the new column with a header text and a
		/// properties string.
		/// </summary>
		void AddColumn(string headerText, string columnProperties);

        void AddRow(string newID, string text, string action);

        void AddXMLRows(string doc);

        bool CellIsCheckbox(string id, int col);

        /// <summary>
        /// Returns the cell as another COM-visible interface, so a caller can keep working with
        /// that single cell object after the lookup.
        /// </summary>
        ICellComIncoming Cells(string id, int col);

        void SelectAll();

        /// <summary>
        /// Counterpart of Cells that takes the row identifier as an int instead of a string.
        /// </summary>
        ICellComIncoming Cells2(int id, int col);

        bool CellWasChanged(string id, int col);

        void Clear();

        void CopyRowContent(string fromID, string toID);

        void DeleteColumn(int index);

        void DeleteRow(string id);

        void DeleteSelectedItem();

        void Deselect();

        void DisableSortingByColumn();

        void Disable();

        void EditCell(string rowID, int col);

        void EditCellX(ICellComIncoming c);

        void Enable();

        void EnablePopup(bool val);

        string GetAction(string id);

        string GetAllItemIds(string separator);

        int GetCellHeight(string id, int col);

        string GetCellValue(string id, int col);

        int GetCellX(string id, int col);

        string GetCellXY(string id, int col);

        int GetCellY(string id, int col);

        int GetColumnAt(int x);

        int GetColumnCount();

        int GetColumnOrder(int col);

        int GetColWidth(int col);

        string GetColWidths();

        IComboBoxWrapperComIncoming GetCombo();

        int GetCurRow();

        string GetHeader();

        string GetHeaderCol(int i);

        int GetHeaderIndex(string label);

        string GetHorAligns();

        IContextMenuWrapperComIncoming GetMenu();

        string GetRowAt(int y);

        int GetRowCount();

        string GetRowId(int index);

        int GetRowIndex(string rowID);

        int GetRowsNum();

        ICellComIncoming GetSelectedCell();

        string GetSelectedID();

        string GetSelectedItemIDs(string delim);

        string GetUserControlInfo();

        /// <summary>
        /// An object parameter marked Optional lets COM callers leave it out, and the
        /// implementation then receives System.Reflection.Missing.Value in its place. GetUserDataX,
        /// by contrast, always requires a string key.
        /// </summary>
        string GetUserData(string id, [System.Runtime.InteropServices.Optional]object key);

        string GetUserDataX(string id, string key);

        string GetVisibleItemIDs(string delim);

        /// <summary>
        /// Both flags are object, so a COM caller may omit either or pass any VARIANT; the
        /// implementation has to tell omitted arguments apart from supplied values.
        /// </summary>
        string GetXml([System.Runtime.InteropServices.Optional]object useValues, [System.Runtime.InteropServices.Optional]object withSubRows);

        void InitXML(string doc);

        void InitXMLRows(string doc);

        void InsertRowAt(int index, string newID, string text, string action);

        void LoadBaselineXml(string init);

        /// <summary>
        /// The diff-view members name columns by string, while most other column members in this
        /// interface take an int index.
        /// </summary>
        bool EnableDiffMode { get; set; }

        void AddColumnToDiffView(string name);

        void AddAllColumnsToDiffView();

        bool RemoveColumnFromDiffView(string name);

        void RemoveAllColumnsFromDiffView();

        bool IsColumnVisible(int col);

        bool IsEditable();

        bool IsInputRowVisible();

        bool IsItemExists(string id);

        bool IsMultiselect();

        void LoadCheckboxIcons(string image0, string image1);

        void LoadSortIcons(string image0, string image1);

        IContextMenuWrapperComIncoming Menu();

        /// <summary>
        /// The image argument may be omitted, in which case the menu entry is added with only its
        /// text.
        /// </summary>
        void MenuAdd(string text, [System.Runtime.InteropServices.Optional] object image);

        void MenuAddSeparator();

        void MenuRemoveAll();

        /// <summary>
        /// The menu entry is addressed by position, and its enabled state arrives as an int flag
        /// rather than a bool.
        /// </summary>
        void MenuSetEnabled(int pos, int flag);

        void MoveRowDown(string id);

        void MoveRowUp(string id);

        void RemoveAllRows();

        void RequestFocus();

        void ScrollToColumn(int index);

        void SetAction(string id, string action);

        void SetCellCombo(string id, int col, string labs, string vals);

        void SetCellFont(string id, int col, string val);

        void SetCellLink(string id, int col, string val);

        void SetCellTextColor(string id, int col, string val);

        void SetRowBgColor(string id, string val);

        void SetCellValue(string id, int col, string val);

        void SetColumnCount(int value);

        int GetColumnIndex(string columnName);

        string GetColumnName(int columnIdx);

        string GetLogicalColumnOrder();

        void SetColumnOrder(int col, int newPos);

        void SetColumnProperties(string s, int index);

        void SetColumnVisible(int col, bool visible, int col_width);

        void SetColWidth(int col, int width);

        void SetComboList(string s, int i);

        void SetCursor(int c);

        void SetEditable(bool v);

        void SetHeader(string value);

        void SetHeaderCol(int i, string val);

        void SetHorAligns(string value);

        void SetInitWidths(string value);

        void SetInitWidthsP(string widths_in_pixels);

        void SetMultiselect(bool value);

        void SetPaintEnabled(bool b);

        void SetRowTextBold(string b);

        void SetRowTextNormal(string b);

        /// <summary>
        /// rowID is typed Object so a COM caller can pass any VARIANT as the row identifier. The
        /// show argument may be left out altogether.
        /// </summary>
        void SetSelectedRow(Object rowID, bool multi, [System.Runtime.InteropServices.Optional] object show);

        /// <summary>
        /// arg3 may be omitted here. SetUserDataX is the form in which id, key and data are all
        /// named and all required as strings.
        /// </summary>
        void SetUserData(string arg1, string arg2, [System.Runtime.InteropServices.Optional] object arg3);

        void SetUserDataX(string id, string key, string userData);

        void ShowContent();

        void ShowInputRow(bool b);

        void ShowRow(string rowID);

        void Sort(int column, bool asc);

        /// <summary>
        /// Takes the same column as Sort, but the sort direction is an int instead of a bool.
        /// </summary>
        void SortEx(int column, int asc);

        void StretchColumnWidths();

        void TurnEditOff();

        void SetUserDragData(Object dragData);

        /// <summary>
        /// Members from here on treat rows as a hierarchy. They cover parent, child and sibling
        /// lookups, levels, inserting roots and children, expanding and collapsing rows, and check
        /// states.
        /// </summary>
        string IconCheckBox0 { get; set; }
        string IconCheckBox1 { get; set; }
        int ExpandCategoryDelay { get; set; }
        void CloseItem(string id);
        string FindRowByLabel(string label);
        /// <summary>
        /// Both _parent and all are optional objects, so a caller may pass only the separator.
        /// </summary>
        string GetCheckedItemIds(string separator, [System.Runtime.InteropServices.Optional] object _parent, [System.Runtime.InteropServices.Optional] object all);
        string GetChildId(string _id);
        int GetChildItemsCount(string id);
        string GetChildItemsId(string id, Boolean all, string separator);
        int GetLevel(string id);
        string GetNextId(string _id);
        string GetOpenedItems(string d);
        string GetParentId(string _id);
        string GetPrevId(string _id);
        int GetRootItemsCount();
        /// <summary>
        /// Both icon arguments are optional. The same pattern appears in InsertNewNext and
        /// InsertRoot, so a row can be inserted without icons.
        /// </summary>
        void InsertNewChild(string parent_id, string new_id, string text, string action, [System.Runtime.InteropServices.Optional] object icon0, [System.Runtime.InteropServices.Optional] object icon1);
        void InsertNewNext(string parent_id, string new_id, string text, string action, [System.Runtime.InteropServices.Optional] object icon0, [System.Runtime.InteropServices.Optional] object icon1);
        void InsertRoot(string new_id, string text, string action, [System.Runtime.InteropServices.Optional] object icon0, [System.Runtime.InteropServices.Optional] object icon1);
        bool IsChecked(string _id);
        bool IsRowBold(string id);
        /// <summary>
        /// id is typed Object, unlike CloseItem, which takes a string id.
        /// </summary>
        void OpenItem(Object id);
        void PasteRow(string id, string pid, bool after);
        /// <summary>
        /// The _child argument is optional, so a caller can set the check state with only the row
        /// id and the value.
        /// </summary>
        void SetChecked(string _id, bool val, [System.Runtime.InteropServices.Optional] object _child);
        void SetRowHasChildren(string value);
        void SetRowIcons(string id, string icon1, string icon2);

        void ExpandAll();
        void CollapseAll();
        bool IsOpen(string id);

        string GetPlusMinusXY(string id);
        string GetLabelXY(string id);

        string GetLabelById(string id);

        bool IsSelected(string id);
        bool IsVisible(string id);

    }

    /// <summary>
    /// Each member occupies its own bit, so values combine with bitwise OR. For example,
    /// LeftToRight | Slide equals 0x00040001, and None (0) is the empty combination.
    /// </summary>
    [Flags]
    internal enum PopupAnimations
    {
        None = 0,
        LeftToRight = 0X00000001,
        RightToLeft = 0X00000002,
        TopToBottom = 0X00000004,
        BottomToTop = 0X00000008,
        Center = 0X00000010,
        Slide = 0X00040000,
        Blend = 0X00080000,
        Roll = 0X00100000,
        SystemDefault = 0X00200000
    }

    /// <summary>
    /// NoChange is -1, outside the zero-based run of the other members. A default-initialized
    /// RowState is therefore 0, which is New rather than NoChange.
    /// </summary>
    internal enum RowState
    {
        NoChange = -1,
        New = 0,
        Delete = 1,
        Edit = 2
    }
}

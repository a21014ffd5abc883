/*
 * Declares the late-bound COM surface of a spreadsheet-style grid. It covers building columns and
 * rows directly or from XML strings, reading and styling cells, selection, sorting, column layout,
 * the context menu, user data, and a diff view against a baseline. It also adds item-level members
 * such as child items, levels and the current cell, which IGridComIncoming lacks. Most members
 * address rows by string id and columns by int index, and colors, fonts, widths and lists travel
 * as strings.
 */
using System;

using System.Runtime.InteropServices;

namespace Aras.Client.Controls
{
	/// <summary>
	/// COM-visible, with a fixed GUID for registration and dispatch-only binding, so callers reach
	/// members by name.
	/// </summary>
	[Guid("8BE294D3-A72B-4005-AC17-56A6AB832FCF"),
	ComVisible(true),
	InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IExcelGridComIncoming
	{
		void AddColumn(string headerText, string columnProperties);
		void AddRow(string newID, string text, string action);
		void AddXMLRows(string doc);
		bool AllowDrop { get; set; }
		string BGColor { get; set; }
		bool BGInvert { get; set; }
		string BorderGColor { get; set; }
		bool CellIsCheckbox(string id, int col);
		/// <summary>
		/// Cells takes the row as a string id; Cells2 takes it as an int, and both return the same
		/// cell interface.
		/// </summary>
		ICellComIncoming Cells(string id, int col);
		void SelectAll();
		ICellComIncoming Cells2(int id, int col);
		bool CellWasChanged(string id, int col);
		void Clear();
		void CopyRowContent(string fromID, string toID);
		bool ColumnDraggable { get; set; }
		string ColumnFixed { get; set; }
		bool ColumnResizable { get; set; }
		void DeleteColumn(int index);
		void DeleteRow(string id);
		/// <summary>
		/// The member is spelled Delimeter, and because IDispatch binds by name, COM clients must
		/// use that exact spelling.
		/// </summary>
		string Delimeter { get; set; }
		void DeleteSelectedItem();
		void Deselect();
		void DisableSortingByColumn();
		void Disable();
		bool DrawGrid { get; set; }
		bool Editable { get; set; }
		void EditCell(string rowID, int col);
		void EditCellX(ICellComIncoming c);
		void Enable();
		void EnablePopup(bool val);
		bool EnableHTML { get; set; }
		bool EnterAsTab { get; set; }
		string Font { get; set; }
		string GetAction(string id);
		string GetAllItemIds(string separator);
		int GetCellHeight(string id, int col);
		string GetCellValue(string id, int col);
		int GetCellX(string id, int col);
		/// <summary>
		/// Unlike GetCellX and GetCellY, which return ints, this returns both coordinates in one
		/// string.
		/// </summary>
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
		/// The key is optional here, while GetUserDataX requires it; SetUserData and SetUserDataX
		/// differ in the same way.
		/// </summary>
		string GetUserData(string id, [Optional] object key);
        string GetUserDataX(string id, string key);
		string GetVisibleItemIDs(string delim);
		/// <summary>
		/// Both flags are object-typed and optional, so a caller may pass any VARIANT or omit
		/// either one, and an omitted flag arrives as Missing.
		/// </summary>
		string GetXml([Optional] object useValues, [Optional] object withSubRows);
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
		void InitXML(string doc);
		void InitXMLRows(string doc);
		void InsertRowAt(int index, string newID, string text, string action);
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
		/// <summary>
		/// LoadBaselineXml, EnableDiffMode and the diff-view column members that follow form one
		/// group; of these, only RemoveColumnFromDiffView returns a result.
		/// </summary>
		void LoadBaselineXml(string init);

		bool EnableDiffMode
		{
			get;
			set;
		}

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
		/// The image is object-typed and optional, unlike the text, which must be a string.
		/// </summary>
		void MenuAdd(string text, [Optional] object image);
		void MenuAddSeparator();
		void MenuRemoveAll();
		/// <summary>
		/// Both the position and the flag are ints, so the enabled state is passed as a number
		/// rather than a Boolean.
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
		/// <summary>
		/// Visibility and width are set together in a single call.
		/// </summary>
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
		/// rowID is object-typed, unlike the string row ids used elsewhere, and show may be
		/// omitted.
		/// </summary>
		void SetSelectedRow(object rowID, bool multi, [Optional] object show);
		/// <summary>
		/// arg3 is optional; SetUserDataX names id, key and data explicitly and requires all three.
		/// </summary>
		void SetUserData(string arg1, string arg2, [Optional] object arg3);
        void SetUserDataX(string id, string key, string userData);
		void ShowContent();
		void ShowInputRow(bool b);
		void ShowRow(string rowID);
		void Sort(int column, bool asc);
		/// <summary>
		/// SortEx takes the direction as an int, where Sort takes a bool.
		/// </summary>
		void SortEx(int column, int asc);
		void StretchColumnWidths();
		void TurnEditOff();
		void SetUserDragData(Object dragData);
		/// <summary>
		/// The members from here through ShowItems appear only on this interface, not on
		/// IGridComIncoming.
		/// </summary>
		void AddChildItem(string pid, string id, string text, string bgColor, string textColor, string font);
		void ClearCurCell();
		void DefineLevels(string s);
		void DeleteItem(string id);
		ICellComIncoming GetCurCell();
		string GetItemId(string row_id, int col);
		string GetParentId();
		void ReloadData(string doc);
		void RemoveAllItems();
		void SetCurCell(string id, int col);
		void SetItemBgColor(string id, int col, string value);
		void SetItemTextColor(string id, int col, string value);
		void SetItemFont(string id, int col, string value);
		void SetItemProp(string id, int col, string value);
		void ShowItems();
		/// <summary>
		/// Zebra is a string property here, not a bool flag.
		/// </summary>
		string Zebra { get; set; }
	}
}

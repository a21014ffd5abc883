/*
 * Declares two grid event interfaces with pinned dispatch ids, plus IGridComIncoming, the members
 * a COM client calls on the grid. ITreeGridComEvents repeats all 19 events of IGridComEvents under
 * the same names, signatures and ids, and adds three tree-node events. A given dispatch id
 * therefore means the same event in either interface. Strings are marshaled as BSTR and object
 * arguments as IDispatch, and several events return a bool or object to the caller.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using Aras.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Resources;

namespace Aras.Client.Controls
{
	/// <summary>
	/// Dispatch-only interface whose ids are fixed by DispId, so they do not depend on member
	/// order.
	/// </summary>
	[ComVisible(true)]
	[Guid("AA555883-848F-4788-9228-C66A6BA7B6B8"),
	InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface ITreeGridComEvents
	{
		/// <summary>
		/// The ids run consecutively from 1610743808, and the first 19 match IGridComEvents one for
		/// one.
		/// </summary>
		[DispId(1610743808)]
		void GridLinkClick([In, MarshalAs(UnmanagedType.BStr)] string link);

		/// <summary>
		/// A menu pick is described by three values: the item as a string, the row id, and the
		/// column position as an int.
		/// </summary>
		[DispId(1610743809)]
		void GridMenuClick(
				[In, MarshalAs(UnmanagedType.BStr)] string menuItem
				, [In, MarshalAs(UnmanagedType.BStr)] string menuRowID
				, int menuColumnPosition
		);

		/// <summary>
		/// Returns a bool to the caller; p arrives as an IDispatch wrapper that exposes only X and
		/// Y.
		/// </summary>
		[DispId(1610743810)]
		bool GridMenuInit(
			[In, MarshalAs(UnmanagedType.BStr)]string menuRowID
			, int menuColumnPosition
			, [In, MarshalAs(UnmanagedType.IDispatch)] IPointWrapperComIncoming p
		);

		[DispId(1610743811)]
		void GridClick([In, MarshalAs(UnmanagedType.BStr)] string rowID, int column);

		[DispId(1610743812)]
		void GridDoubleClick([In, MarshalAs(UnmanagedType.BStr)] string rowID, int column);

		/// <summary>
		/// The key event arrives as IKeyEventArgsWrapperComIncoming, and the handler's result comes
		/// back as an untyped object.
		/// </summary>
		[DispId(1610743813)]
		object GridKeyPress([In, MarshalAs(UnmanagedType.IDispatch)] IKeyEventArgsWrapperComIncoming e);

		[DispId(1610743814)]
		void GridStart(bool isSuccess);

		/// <summary>
		/// type is an int code; the untyped return lets the handler send back any VARIANT.
		/// </summary>
		[DispId(1610743815)]
		object GridEditCell(int type, [In, MarshalAs(UnmanagedType.BStr)] string rowID, int column);

		/// <summary>
		/// Passes the whole cell as ICellComIncoming rather than a row id and column.
		/// </summary>
		[DispId(1610743816)]
		void GridSelectCell([In, MarshalAs(UnmanagedType.IDispatch)] ICellComIncoming c);

		[DispId(1610743817)]
		void GridRowSelect([In, MarshalAs(UnmanagedType.BStr)] string rowID, bool multi);

		/// <summary>
		/// All selected row ids arrive joined in one BSTR.
		/// </summary>
		[DispId(1610743818)]
		void GridSelectionChange([In, MarshalAs(UnmanagedType.BStr)] string selectedRowIDs);

		/// <summary>
		/// The drag kind and row id are strings, the column is an int, and the point is an
		/// IDispatch wrapper.
		/// </summary>
		[DispId(1610743819)]
		void GridDrag([In, MarshalAs(UnmanagedType.BStr)] string type, [In, MarshalAs(UnmanagedType.BStr)]string rowID, int columnNum, [In, MarshalAs(UnmanagedType.IDispatch)] IPointWrapperComIncoming p);

		/// <summary>
		/// Has the same single bool parameter as GridLoaderXmlLoadedDelegate.
		/// </summary>
		[DispId(1610743820)]
		void GridXmlLoaded(bool isSuccess);

		/// <summary>
		/// Returns a bool; saved_order is a third flag besides the column and the direction.
		/// </summary>
		[DispId(1610743821)]
		bool GridSort(int colnum, bool asc, bool saved_order);

		/// <summary>
		/// DragEnter and DragDrop pass the WinForms DragEventArgs itself, marshaled as IDispatch,
		/// unlike DragStart, which passes a row id and a point wrapper.
		/// </summary>
		[DispId(1610743822)]
		void DragEnter(
			[In, MarshalAs(UnmanagedType.IDispatch)]object sender,
			[In, MarshalAs(UnmanagedType.IDispatch)]DragEventArgs e
		);

		[DispId(1610743823)]
		void DragDrop(
			[In, MarshalAs(UnmanagedType.IDispatch)]object sender,
			[In, MarshalAs(UnmanagedType.IDispatch)]DragEventArgs e
		);

		[DispId(1610743824)]
		void DragStart([In, MarshalAs(UnmanagedType.BStr)] string rowID, [In, MarshalAs(UnmanagedType.IDispatch)] IPointWrapperComIncoming p);

		/// <summary>
		/// Takes no arguments and only returns a bool.
		/// </summary>
		[DispId(1610743825)]
		bool GridGetOrder();

		[DispId(1610743826)]
		void GridInputHelperClick([In, MarshalAs(UnmanagedType.BStr)]string rowID, int column);

		/// <summary>
		/// The three tree events from here on exist only in this interface, and their ids continue
		/// from 1610743827, after the last shared id, 1610743826.
		/// </summary>
		[DispId(1610743827)]
		void TreeGridOpenNode([In, MarshalAs(UnmanagedType.BStr)]string rowID);

		[DispId(1610743828)]
		void TreeGridCloseNode([In, MarshalAs(UnmanagedType.BStr)]string rowID);

		/// <summary>
		/// Takes three string arguments with generic names, so their position is the only contract.
		/// </summary>
		[DispId(1610743829)]
		void TreeGridClick(
				[In, MarshalAs(UnmanagedType.BStr)] string arg0
				, [In, MarshalAs(UnmanagedType.BStr)] string arg1
				, [In, MarshalAs(UnmanagedType.BStr)] string arg2
		);
	}

	/// <summary>
	/// Carries the same 19 events, signatures and ids as the start of ITreeGridComEvents. If an id
	/// or signature changes here but not there, the same id stops meaning the same event in both.
	/// </summary>
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
	 ComVisible(true),
	 Guid("01E20398-49DE-4e84-9469-4338C5AA9EC8")]
	public interface IGridComEvents
	{
		/// <summary>
		/// 1610743808 is shared with ITreeGridComEvents.GridLinkClick.
		/// </summary>
		[DispId(1610743808)]
		void GridLinkClick([In, MarshalAs(UnmanagedType.BStr)] string link);

		[DispId(1610743809)]
		void GridMenuClick(
				[In, MarshalAs(UnmanagedType.BStr)] string menuItem
				, [In, MarshalAs(UnmanagedType.BStr)] string menuRowID
				, int menuColumnPosition
		);

		[DispId(1610743810)]
		bool GridMenuInit(
			[In, MarshalAs(UnmanagedType.BStr)]string menuRowID
			, int menuColumnPosition
			, [In, MarshalAs(UnmanagedType.IDispatch)]IPointWrapperComIncoming p
		);

		[DispId(1610743811)]
		void GridClick([In, MarshalAs(UnmanagedType.BStr)] string rowID, int column);

		[DispId(1610743812)]
		void GridDoubleClick([In, MarshalAs(UnmanagedType.BStr)] string rowID, int column);

		/// <summary>
		/// As in the tree interface, the key result is an untyped object, so any VARIANT can come
		/// back.
		/// </summary>
		[DispId(1610743813)]
		object GridKeyPress([In, MarshalAs(UnmanagedType.IDispatch)]IKeyEventArgsWrapperComIncoming e);

		[DispId(1610743814)]
		void GridStart(bool isSuccess);

		/// <summary>
		/// The return value is untyped, so the handler may answer with any VARIANT.
		/// </summary>
		[DispId(1610743815)]
		object GridEditCell(int type, [In, MarshalAs(UnmanagedType.BStr)] string rowID, int column);

		[DispId(1610743816)]
		void GridSelectCell([In, MarshalAs(UnmanagedType.IDispatch)] ICellComIncoming c);

		[DispId(1610743817)]
		void GridRowSelect([In, MarshalAs(UnmanagedType.BStr)] string rowID, bool multi);

		[DispId(1610743818)]
		void GridSelectionChange([In, MarshalAs(UnmanagedType.BStr)] string selectedRowIDs);

		[DispId(1610743819)]
		void GridDrag([In, MarshalAs(UnmanagedType.BStr)] string type, [In, MarshalAs(UnmanagedType.BStr)]string rowID, int columnNum, [In, MarshalAs(UnmanagedType.IDispatch)] IPointWrapperComIncoming p);

		[DispId(1610743820)]
		void GridXmlLoaded(bool isSuccess);

		[DispId(1610743821)]
		bool GridSort(int colnum, bool asc, bool saved_order);

		[DispId(1610743822)]
		void DragEnter(
			[In, MarshalAs(UnmanagedType.IDispatch)]object sender,
			[In, MarshalAs(UnmanagedType.IDispatch)]DragEventArgs e
		);

		[DispId(1610743823)]
		void DragDrop(
			[In, MarshalAs(UnmanagedType.IDispatch)]object sender,
			[In, MarshalAs(UnmanagedType.IDispatch)]DragEventArgs e
		);

		[DispId(1610743824)]
		void DragStart([In, MarshalAs(UnmanagedType.BStr)] string rowID, [In, MarshalAs(UnmanagedType.IDispatch)] IPointWrapperComIncoming p);

		[DispId(1610743825)]
		bool GridGetOrder();

		/// <summary>
		/// This is the last event here, at id 1610743826.
		/// </summary>
		[DispId(1610743826)]
		void GridInputHelperClick([In, MarshalAs(UnmanagedType.BStr)]string rowID, int column);
	}

	/// <summary>
	/// Has no DispId attributes, unlike the event interfaces, so its dispatch ids are not pinned.
	/// Its members match the leading members of IExcelGridComIncoming.
	/// </summary>
	[ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[Guid("19B17EDA-A91D-417c-BFFA-8AE328525E8E")]
	public interface IGridComIncoming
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
		/// Cells addresses the row by string id, while Cells2 below takes an int.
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
		/// The member is spelled Delimeter, and clients binding by name must use that exact
		/// spelling.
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
		string Font{ get; set; }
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
		/// The key may be omitted here; GetUserDataX requires one.
		/// </summary>
		string GetUserData(string id, [Optional] object key);
        string GetUserDataX(string id, string key);
		string GetVisibleItemIDs(string delim);
		/// <summary>
		/// Both parameters are optional objects, so any VARIANT or nothing may be passed.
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
		/// Baseline loading, diff mode and the diff-view column members that follow belong
		/// together; only RemoveColumnFromDiffView returns a result.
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

		void MenuAdd(string text, [Optional] object image);
		void MenuAddSeparator();
		void MenuRemoveAll();
		/// <summary>
		/// The enabled state is passed as an int flag, not a bool.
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
		/// rowID is object-typed, and show is optional.
		/// </summary>
		void SetSelectedRow(object rowID, bool multi, [Optional] object show);
		void SetUserData(string arg1, string arg2, [Optional] object arg3);
        void SetUserDataX(string id, string key, string userData);
		void ShowContent();
		void ShowInputRow(bool b);
		void ShowRow(string rowID);
		void Sort(int column, bool asc);
		/// <summary>
		/// The direction is an int here, while Sort takes a bool.
		/// </summary>
		void SortEx(int column, int asc);
		void StretchColumnWidths();
		void TurnEditOff();
		/// <summary>
		/// The drag data is typed as plain Object, so any value is accepted.
		/// </summary>
		void SetUserDragData(Object dragData);
		/// <summary>
		/// Zebra comes last here, while IExcelGridComIncoming places it after its extra item
		/// members.
		/// </summary>
		string Zebra { get; set; }
	}
}

/*
 * Shows a tree of items in a grid where each tree level owns a fixed block of adjacent columns, so
 * an item and its first child share one row while later children start new rows under merged
 * ancestor cells. The model is a synchronized id map, an id list in load order and linked sibling
 * lists headed by root_item; grid cells point back to items through row userdata keyed C plus the
 * column index. DefineLevels must run before items are added, because its column counts size every
 * item's arrays and place its cells. LoadXml either patches changed cells in place or clears the
 * model and hands the XML to ExcelGridXMLLoader, after which ReInitRows redraws all rows from the
 * tree and GetXml writes the model back out.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Xml;
using System.Globalization;
using Aras.Diagnostics;
using Aras.Net;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Aras.Client.Controls
{
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("D3363349-2CC3-4358-B088-207809BB4E39")]
	[ComSourceInterfaces(typeof(IGridComEvents))]
	[ComVisible(true)]
	public class ExcelGrid : GridContainer,
		IExcelGridComIncoming
	{
		/// <summary>
		/// Maps item id to its ExcelItem; the ids in itemsOrder and in row userdata refer to
		/// entries here.
		/// </summary>
		private Hashtable items = Hashtable.Synchronized(new Hashtable());
		/// <summary>
		/// Count element equal columns count
		/// </summary>
		private int[] levels;
		/// <summary>
		/// Count element equal columns count
		/// </summary>
		private int[] clevels;
		/// <summary>
		/// Item ids in load order; GetXml writes items in this order and the fast reload compares
		/// it with the order of the new XML.
		/// </summary>
		private ArrayList itemsOrder = ArrayList.Synchronized(new ArrayList());
		/// <summary>
		/// Head of the linked list of top-level items; ReInitRows starts drawing here and
		/// DeleteItem moves it on when the head is removed.
		/// </summary>
		private ExcelItem root_item;
		/// <summary>
		/// Row index recorded by showChildItems just before a top-level row is added; setRowspans
		/// starts from it before looking up ancestor rows.
		/// </summary>
		private int idx;
		private bool init_done;
		/// <summary>
		/// XML of the last load; null until a first load, and while null every reload becomes a
		/// full load.
		/// </summary>
		private string latestLoadedXml;

		internal override void init()
		{
			// Base initialization and the grid settings run only once, even when init is called
			// again.
			if (!init_done)
			{
				base.init();
				init2();
				init_done = true;
			}
		}
		internal void init2()
		{
			if (grid != null)
			{
				// Rowspan must be on for the merged ancestor cells set by setRowspans; sorting is
				// off so rows stay in the tree order that ReInitRows builds.
				grid.is_sortable = false;
				grid.may_select_row = false;
				grid.justify = true;
				grid.use_rowspan = true;
			}
		}

		#region IExcelGridComIncoming Members
		/// <summary>
		/// Reload that keeps the scroll position and, where possible, the existing rows; errors go
		/// to UnhandledErrorHandler and are then rethrown to the caller.
		/// </summary>
		public void ReloadData(string doc)
		{
			try
			{
				LoadXml(doc, true);
			}
			catch (Exception exc)
			{
				UnhandledErrorHandler.HandleException(exc);
				throw;
			}
		}
		#endregion

		#region IGridComIncoming Members
		/// <summary>
		/// Full load: the tree and rows are rebuilt from doc without trying to keep the current
		/// view.
		/// </summary>
		public override void InitXML(string doc)
		{
			try
			{
				LoadXml(doc, false);
			}
			catch (Exception exc)
			{
				UnhandledErrorHandler.HandleException(exc);
				throw;
			}
		}
		#endregion

		/// <summary>
		/// With reloadDataOnly false the XML goes straight to the loader. With it true, the new
		/// Item list is compared with the current model first: unchanged data or pending user edits
		/// end the call, a list of the same size or with one added only child in the same order is
		/// patched cell by cell, and anything else clears the model and reloads while saving the
		/// scroll position.
		/// </summary>
		internal override void LoadXml(string xml, bool reloadDataOnly)
		{
			Point ptTopLeftVisibleAreaPosition = Point.Empty;
			string topRowId = null;

			bool reloadFaster = false;

			if (reloadDataOnly)
			{
				XmlDocument doc = WindowsAuthenticationHelper.CreateXmlDocument();
				try
				{
					doc.LoadXml(xml);
				}
				catch (Exception)
				{
					// Unparsable XML ends the reload silently, leaving the grid as it is.
					return;
				}
				XmlNodeList columns = doc.SelectNodes("//columns/column");
				// A changed column count, or no earlier load to compare with, turns the call into
				// a full load without scroll restore.
				reloadDataOnly = (columns.Count == grid.columns.Length) && latestLoadedXml != null;
				if (reloadDataOnly)
				{
					// AppendChild moves each Item out of its table into this res element, so xml
					// becomes a bare list of Items, the form stored in latestLoadedXml and
					// compared on the next reload.
					XmlElement xmlRes = doc.CreateElement("res");
					XmlNodeList nodes = doc.SelectNodes("//table/Item");
					foreach (XmlNode node in nodes)
						xmlRes.AppendChild(node);
					xml = xmlRes.OuterXml;
					// User edits are not overwritten and identical data needs no work; listeners
					// are still told the load succeeded.
					if (grid.dataWasEditedByUser || latestLoadedXml == xml)
					{
						FireXmlLoaded(true);
						return;
					}
					// Example: 4 current items and 5 new Item elements may be a single addition;
					// any other count difference goes to the full reload.
					bool topLevelItemWasAdded = nodes.Count == items.Count + 1;
					if (nodes.Count == items.Count || topLevelItemWasAdded)
						reloadFaster = true;

					if (reloadFaster)
					{
						#region reloadFaster - fix view based on latestLoadedXml and new Xml
						XmlDocument curDoc = WindowsAuthenticationHelper.CreateXmlDocument();
						try
						{
							curDoc.LoadXml(latestLoadedXml);
						}
						catch (XmlException)
						{
							curDoc.LoadXml("<table/>");
						}

						// Every Item is parsed into a detached ExcelItem; ids must be unique,
						// since Hashtable.Add throws on a duplicate and the reload fails.
						Hashtable newItems = new Hashtable();
						Hashtable newItemsOrder = new Hashtable(); // Maps item_id -> its_order_in_xml_list
						ArrayList newItemsOrderFull = new ArrayList();

						int itemsCount = 0;
						foreach (XmlElement itemElem in xmlRes.SelectNodes("Item"))
						{
							ExcelItem item = new ExcelItem();
							item.id = itemElem.GetAttribute("id");
							item.pid = itemElem.GetAttribute("pid");

							XmlNodeList props = itemElem.SelectNodes("prop");
							string[] cells = new string[props.Count];
							string[] bgColors = new string[props.Count];
							string[] textColors = new string[props.Count];
							string[] fonts = new string[props.Count];
							int cellsCount = 0;
							foreach (XmlElement prop in props)
							{
								cells[cellsCount] = prop.InnerText;
								string bg = "";
								string fg = "";
								string fn = "";
								foreach (XmlAttribute attr in prop.Attributes)
								{
									// Attribute names match in any letter case; a missing
									// attribute leaves an empty string for that cell.
									if (attr.Name.ToLower(CultureInfo.InvariantCulture) == "bgcolor")
										bg = attr.Value;
									if (attr.Name.ToLower(CultureInfo.InvariantCulture) == "textcolor")
										fg = attr.Value;
									if (attr.Name.ToLower(CultureInfo.InvariantCulture) == "font")
										fn = attr.Value;
								}
								bgColors[cellsCount] = bg;
								textColors[cellsCount] = fg;
								fonts[cellsCount] = fn;

								cellsCount++;
							}
							// Arrays are sized by the prop count here, not by the level's column
							// count as in addChildItem.
							item.setText(cells.Length, cells);
							item.setBgColor(bgColors.Length, bgColors);
							item.setTextColor(textColors.Length, textColors);
							item.setFont(fonts.Length, fonts);

							newItems.Add(item.id, item);
							newItemsOrder.Add(item.id, itemsCount);
							newItemsOrderFull.Add(item.id);
							itemsCount++;
						}

						string topLevelItemId = null;
						int topLevelItemIndex = Int32.MaxValue;

						// An id missing from the current model is accepted only if its parent is
						// in the new data and has no other child there, because such a child is
						// drawn on its parent's row and can be painted in by updateParentRowCells.
						// With an unchanged count, any new id cancels the fast path.
						foreach (string item_id in newItems.Keys)
						{
							ExcelItem item = (ExcelItem)newItems[item_id];
							if (items.Contains(item_id))
								continue;
							if (topLevelItemWasAdded)
							{
								string pid = item.pid;
								ExcelItem newItem = (ExcelItem)newItems[pid];
								if (newItem != null)
								{
									string newItemId = newItem.id;
									// Counts the parent's children in the new data; a second child
									// disqualifies the addition.
									itemsCount = 0;
									foreach (string key in newItems.Keys)
									{
										item = (ExcelItem)newItems[key];
										if (item.pid == newItemId)
										{
											itemsCount++;
											if (itemsCount > 1)
											{
												newItem = null;
												break;
											}
										}
									}
								}
								if (newItem == null)
								{
									topLevelItemWasAdded = false;
								}
							}
							if (!topLevelItemWasAdded)
							{
								reloadFaster = false;
								break;
							}
							topLevelItemId = item_id;
							// Position of the added item in the new XML, used to shift later
							// positions in the order check.
							topLevelItemIndex = (int) newItemsOrder[item_id];
						}

						if (reloadFaster)
						{
							// Check the order of rows
							foreach (String item_id in newItems.Keys)
							{
								ExcelItem item = (ExcelItem)newItems[item_id];
								if (!items.Contains(item_id))
								{
									continue;
								}
								// Positions after the added item drop by one to line up with the
								// old list. Example: old A,B,C and new A,X,B,C put X at 1, and B
								// at 2 becomes 1, matching itemsOrder[1].
								int newOrder = (int) newItemsOrder[item_id];
								newOrder = (newOrder > topLevelItemIndex) ? newOrder - 1 : newOrder;
								if (item_id != (String)itemsOrder[newOrder])
								{
									reloadFaster = false;
									break;
								}
							}
						}

						if (reloadFaster)
						{
							// Editing is turned off before cells are overwritten.
							grid.TurnEditOff();
							if (topLevelItemId != null)
							{
								ExcelItem item = (ExcelItem)newItems[topLevelItemId];
								// The addition is linked into the tree and map, then itemsOrder is
								// replaced by the full new order instead of keeping the id
								// appended at the end.
								addChildItem(item.pid, item.id, item.cells, item.bgColors, item.textColors, item.fonts);
								itemsOrder = newItemsOrderFull;
								item = (ExcelItem)items[item.id];
								// The stored copy is read back from items because
								// updateParentRowCells needs the tree links the parsed copy lacks.
								updateParentRowCells(item);
							}


							foreach (string item_id in newItems.Keys)
							{
								if (item_id == topLevelItemId)
								{
									continue;
								}
								ExcelItem oldItem = (ExcelItem) items[item_id];
								ExcelItem newItem = (ExcelItem) newItems[item_id];
								// Item column j sits at grid column shift + j; only visible
								// columns are compared and patched.
								int shift = oldItem.level > 0 ? levels[oldItem.level - 1] : 0;
								for (int j = 0; j < newItem.cells.Length; j++)
								{
									if (!grid.columns[shift + j].visible)
									{
										continue;
									}
									string curCell = oldItem.cells[j];
									string newCell = newItem.cells[j];
									// Null and empty count as equal, so only real differences
									// reach SetItemProp, SetItemBgColor, SetItemTextColor and
									// SetItemFont, which update both the model and the drawn cell.
									if (curCell == null)
									{
										curCell = "";
									}
									if (newCell == null)
									{
										newCell = "";
									}
									if (curCell != newCell)
									{
										SetItemProp(item_id, j, newCell);
									}
									curCell = oldItem.bgColors[j];
									newCell = newItem.bgColors[j];
									if (curCell == null)
									{
										curCell = "";
									}
									if (newCell == null)
									{
										newCell = "";
									}
									if (curCell != newCell)
									{
										SetItemBgColor(item_id, j, newCell);
									}
									curCell = oldItem.textColors[j];
									newCell = newItem.textColors[j];
									if (curCell == null)
									{
										curCell = "";
									}
									if (newCell == null)
									{
										newCell = "";
									}
									if (curCell != newCell)
									{
										SetItemTextColor(item_id, j, newCell);
									}
									curCell = oldItem.fonts[j];
									newCell = newItem.fonts[j];
									if (curCell == null)
									{
										curCell = "";
									}
									if (newCell == null)
									{
										newCell = "";
									}
									if (curCell != newCell)
									{
										SetItemFont(item_id, j, newCell);
									}
								}
							}
							latestLoadedXml = xml;
							grid.ClearCellVariables();
							// As after a full load, the values patched in above are no user edits.
							grid.dataWasEditedByUser = false;
							FireXmlLoaded(true);
							return;
						}
						#endregion
					}	
				}

				if (!reloadFaster && reloadDataOnly)
				{					
					#region WITHOUT reloadFaster - inform grid to update the view
					// Scroll position and first fully visible row are saved before the model is
					// cleared so the view can be restored after the rows are rebuilt.
					ptTopLeftVisibleAreaPosition = grid.AutoScrollPosition;
					topRowId = grid.GetFirstCompletelyVisibleRowId();
					grid.ClearRowAndCellVariables();
					clearAll();
					#endregion
				}
			}

			latestLoadedXml = xml;
			{
				ExcelGridXMLLoader loader = new ExcelGridXMLLoader(this, xml);

				if (reloadDataOnly)
				{
					// Handlers run in the order added, so rows are rebuilt from the new tree
					// before FireXmlLoaded notifies listeners.
					loader.GridLoaderXmlLoaded += FireReInitRows;
				}
				loader.GridLoaderXmlLoaded += FireXmlLoaded;

				loader.Run();
				if (reloadDataOnly && !grid.IsAnyCellSelected())
				{
					grid.TryToRestoreAutoScrollPosition(ptTopLeftVisibleAreaPosition, topRowId);
					grid.HideWidgets();
				}
			}
		}

		#region IGridComIncoming Members
		/// <summary>
		/// These calls have no effect on this grid; data comes in through InitXML and ReloadData.
		/// </summary>
		public override void InitXMLRows(string doc)
		{
		}
		#endregion

		#region IGridComIncoming Members
		public override void AddXMLRows(string doc)
		{
		}
		#endregion

		#region IGridComIncoming Members
		/// <summary>
		/// useValues defaults to true unless passed as a bool; with false, each prop holds the grid
		/// cell's label instead of the stored value wherever that cell is found.
		/// </summary>
		public override string GetXml(
			[Optional] object useValues, [Optional] object withSubRows)
		{
			try
			{
				bool useValues_ = true;
				if (useValues is bool)
				{
					useValues_ = (bool)useValues;
				}
				string res = "<Items>";
				// An id in itemsOrder with no entry in items gives a null item, which getItemXML
				// writes as nothing.
				for (int i = 0, count = itemsOrder.Count; i < count; i++)
				{
					res += getItemXML((ExcelItem)items[(string)itemsOrder[i]], useValues_);
				}
				res += "</Items>";
				return (res);
			}
			catch (Exception exc)
			{
				UnhandledErrorHandler.HandleException(exc);
				throw;
			}
		}
		#endregion

		private string getItemXML(ExcelItem i, bool useValues)
		{
			if (i == null)
			{
				return ("");
			}
			// pid comes from the tree link, not the stored pid field, so top-level items get no
			// pid attribute.
			string res = "<Item id=\"" + i.id + "\"" +
				(i.i_parent == null ? "" : " pid=\"" + i.i_parent.id + "\"") + ">";
			Cell c = null;
			for (int j = 0; j < i.cells.Length; j++)
			{
				if (!useValues)
				{
					c = getCell(i.id, j);
				}
				res += "<prop";
				// property is defined ?
				if (i.bgColors[j] != null)
				{
					res += " bgcolor=\"" + i.bgColors[j] + "\" ";
				}
				if (i.textColors[j] != null)
				{
					res += " textcolor=\"" + i.textColors[j] + "\" ";
				}
				if (i.fonts[j] != null)
				{
					res += " font=\"" + i.fonts[j] + "\"";
				}
				// A null value is written as an empty prop with is_null set to True; other values
				// are escaped with GridXMLLoader.escapeXML.
				res += (i.cells[j] == null) ? " is_null=\"" + Boolean.TrueString + "\"/>"
					: ">" + GridXMLLoader.escapeXML((!useValues && c != null) ? c.getLabel() : i.cells[j]) + "</prop>";
			}
			res += "</Item>";
			return (res);
		}

		#region IExcelGridComIncoming Members
		/// <summary>
		/// Example: entries 2, 3 and 2 give clevels [2,3,2] and levels [2,5,7], so level 0 uses
		/// columns 0-1, level 1 columns 2-4 and level 2 columns 5-6. A non-numeric entry is
		/// swallowed and leaves both entries at that index 0.
		/// </summary>
		public void DefineLevels(string s)
		{
			try
			{
				string[] levelsS = grid.parseParameter(s);
				levels = new int[levelsS.Length];
				clevels = new int[levelsS.Length];
				for (int i = 0; i < levels.Length; i++)
				{
					try
					{
						clevels[i] = int.Parse(levelsS[i]);
						levels[i] = clevels[i] + (i > 0 ? levels[i - 1] : 0);
					}
					catch (Exception)
					{
					}
				}
			}
			catch (Exception exc)
			{
				UnhandledErrorHandler.HandleException(exc);
				throw;
			}
		}
		#endregion

		#region IExcelGridComIncoming Members
		/// <summary>
		/// Each string is split by the grid's parseParameter into one value per column of the
		/// item's level.
		/// </summary>
		public void AddChildItem(string pid, string id, string text, string bgColor, string textColor, string font)
		{
			try
			{
				addChildItem(pid, id, grid.parseParameter(text), grid.parseParameter(bgColor),
					grid.parseParameter(textColor), grid.parseParameter(font));
			}
			catch (Exception exc)
			{
				UnhandledErrorHandler.HandleException(exc);
				throw;
			}
		}
		#endregion

		/// <summary>
		/// A null pid appends a top-level item at the end of the root list; an unknown pid adds
		/// nothing; otherwise the item becomes its parent's last child one level deeper. clevels
		/// must cover the item's level since it sizes the arrays: with 3 columns, values a,b,c,d
		/// keep a,b,c and a lone a is padded with two nulls. Nothing is redrawn until ShowItems.
		/// </summary>
		internal void addChildItem(string pid, string id, string[] text, string[] bgColor, string[] textColor, string[] font)
		{
			ExcelItem item = new ExcelItem();
			item.id = id;
			if (pid == null)
			{
				item.level = 0;
				if (root_item == null)
				{
					root_item = item;
				}
				else
				{
					ExcelItem i;
					// Walks to the last top-level item, since the root list has no last-item
					// pointer.
					for (i = root_item; i.i_next != null; i = i.i_next)
					{
					}
					i.i_next = item;
					item.i_prev = i;
				}
			}
			else
			{
				ExcelItem par = (ExcelItem)items[pid];
				if (par == null)
				{
					return;
				}
				item.i_parent = par;
				item.level = par.level + 1;
				if (par.i_child == null)
				{
					par.i_child = par.i_lastchild = item;
				}
				else
				{
					par.i_lastchild.i_next = item;
					item.i_prev = par.i_lastchild;
					par.i_lastchild = item;
				}
			}
			item.setText(clevels[item.level], text);
			item.setBgColor(clevels[item.level], bgColor);
			item.setTextColor(clevels[item.level], textColor);
			item.setFont(clevels[item.level], font);
			this.items.Add(id, item);
			this.itemsOrder.Add(id);
		}

		#region IExcelGridComIncoming Members
		/// <summary>
		/// Unlinks the item from its siblings, fixing the parent's first and last child and the
		/// root head, then drops it and all descendants from the id map and order list; an unknown
		/// id does nothing. Rows on screen stay until ShowItems rebuilds them.
		/// </summary>
		public void DeleteItem(string id)
		{
			try
			{
				ExcelItem item = (ExcelItem)items[id];
				if (item == null)
				{
					return;
				}
				if (item.i_prev != null)
				{
					item.i_prev.i_next = item.i_next;
				}
				if (item.i_prev == null && item.i_parent != null)
				{
					item.i_parent.i_child = item.i_next;
				}
				if (item.i_next == null && item.i_parent != null)
				{
					item.i_parent.i_lastchild = item.i_prev;
				}
				if (item.i_next != null)
				{
					item.i_next.i_prev = item.i_prev;
				}
				if (item == root_item)
				{
					root_item = item.i_next;
				}
				items.Remove(id);
				itemsOrder.Remove(id);
				removeAllChildItems(item);
			}
			catch (Exception exc)
			{
				UnhandledErrorHandler.HandleException(exc);
				throw;
			}
		}
		#endregion

		/// <summary>
		/// Depth-first removal of every descendant from items and itemsOrder; the removed nodes
		/// keep their links to one another.
		/// </summary>
		private void removeAllChildItems(ExcelItem i)
		{
			if (i == null)
			{
				return;
			}
			i = i.i_child;
			while (i != null)
			{
				removeAllChildItems(i);
				items.Remove(i.id);
				itemsOrder.Remove(i.id);
				i = i.i_next;
			}
		}

		/// <summary>
		/// Row userdata C plus the column holds the id of the item drawn in that cell; the result
		/// is empty when there is no cell or the column holds padding.
		/// </summary>
		private string GetItemId(Cell cell)
		{
			string id = "";
			if (cell != null)
			{
				id = (string)cell.row.GetUserdata("C" + cell.column);
			}
			if (id != null)
			{
				return (id);
			}
			return ("");
		}
		#region IExcelGridComIncoming Members
		public string GetItemId(string row_id, int col)
		{
			try
			{
				Cell c = (Cell)Cells(row_id, col);
				return (this.GetItemId(c));
			}
			catch (Exception exc)
			{
				UnhandledErrorHandler.HandleException(exc);
				throw;
			}
		}
		#endregion

		#region IExcelGridComIncoming Members
		public override string GetSelectedID()
		{
			try
			{
				return (this.GetItemId(grid.ex_cell));
			}
			catch (Exception exc)
			{
				UnhandledErrorHandler.HandleException(exc);
				throw;
			}
		}
		#endregion

		#region IExcelGridComIncoming Members
		/// <summary>
		/// For a cell that belongs to an item, returns that item's parent id, null at top level.
		/// For a padding cell, returns the nearest item id to its left, so an empty cell after the
		/// deepest item in a row names that item. Null when no cell is selected or nothing is
		/// found.
		/// </summary>
		public string GetParentId()
		{
			try
			{
				string id = null;
				if (grid.ex_cell != null)
				{

					id = (string)grid.ex_cell.row.GetUserdata("C" + grid.ex_cell.column);
					if (id == null)
					{
						for (int j = grid.ex_cell.column - 1; j >= 0; j--)
						{
							if ((id = (string)grid.ex_cell.row.GetUserdata("C" + j)) != null)
							{
								break;
							}
						}
					}
					else
					{
						ExcelItem i = (ExcelItem)items[id];
						id = (i.i_parent == null) ? null : i.i_parent.id;
					}
				}
				return (id);
			}
			catch (Exception exc)
			{
				UnhandledErrorHandler.HandleException(exc);
				throw;
			}
		}
		#endregion

		#region IExcelGridComIncoming Members
		public ICellComIncoming GetCurCell()
		{
			try
			{
				return grid.ex_cell;
			}
			catch (Exception exc)
			{
				UnhandledErrorHandler.HandleException(exc);
				throw;
			}
		}
		#endregion

		#region IExcelGridComIncoming Members
		public void ClearCurCell()
		{
			try
			{
				grid.SetSelectedCell(null);
			}
			catch (Exception exc)
			{
				UnhandledErrorHandler.HandleException(exc);
				throw;
			}
		}
		#endregion

		#region IExcelGridComIncoming Members
		public void SetCurCell(string id, int col)
		{
			try
			{
				grid.SetSelectedCell(grid.cells(id, col));
				grid.Focus();
			}
			catch (Exception exc)
			{
				UnhandledErrorHandler.HandleException(exc);
				throw;
			}
		}
		#endregion

		/// <summary>
		/// Clears only the model; grid rows remain until ReInitRows runs.
		/// </summary>
		internal void clearAll()
		{
			items.Clear();
			itemsOrder.Clear();
			root_item = null;
		}
		#region IExcelGridComIncoming Members
		public void RemoveAllItems()
		{
			try
			{
				clearAll();
				this.ShowItems();
			}
			catch (Exception exc)
			{
				UnhandledErrorHandler.HandleException(exc);
				throw;
			}
		}
		#endregion

		#region IExcelGridComIncoming Members
		public void SetItemProp(string id, int col, string value)
		{
			try
			{
				setItemParameter(id, col, value, "prop");
			}
			catch (Exception exc)
			{
				UnhandledErrorHandler.HandleException(exc);
				throw;
			}
		}
		#endregion

		#region IExcelGridComIncoming Members
		public void SetItemBgColor(string id, int col, string value)
		{
			try
			{
				setItemParameter(id, col, value, "bgcolor");
			}
			catch (Exception exc)
			{
				UnhandledErrorHandler.HandleException(exc);
				throw;
			}
		}
		#endregion

		#region IExcelGridComIncoming Members
		public void SetItemTextColor(string id, int col, string value)
		{
			try
			{
				setItemParameter(id, col, value, "textcolor");
			}
			catch (Exception exc)
			{
				UnhandledErrorHandler.HandleException(exc);
				throw;
			}
		}
		#endregion

		#region IExcelGridComIncoming Members
		public void SetItemFont(string id, int col, string value)
		{
			try
			{
				setItemParameter(id, col, value, "font");
			}
			catch (Exception exc)
			{
				UnhandledErrorHandler.HandleException(exc);
				throw;
			}
		}
		#endregion

		/// <summary>
		/// paramName must be prop, bgcolor, textcolor or font in any case; anything else, or an
		/// unknown id, does nothing. The column is shifted into the item's level block, e.g. column
		/// 1 of a level-1 item with levels [2,5,7] is grid column 3, and the first row whose C3
		/// userdata is the id gets both model and cell updated. With no such row the model stays
		/// unchanged as well.
		/// </summary>
		internal void setItemParameter(string id, int col, string value, string paramName)
		{
			int i_col = col;
			if (paramName == null)
			{
				return;
			}
			string prop = "prop";
			string bgcolor = "bgcolor";
			string textcolor = "textcolor";
			string font = "font";
			paramName = paramName.ToLower(CultureInfo.InvariantCulture);
			if (paramName != prop && paramName != bgcolor && paramName != textcolor && paramName != font)
			{
				return;
			}
			ExcelItem item = (ExcelItem)items[id];
			if (item == null)
			{
				return;
			}
			col += (item.level > 0 ? levels[item.level - 1] : 0);
			string userdata = "C" + col;
			for (int i = 0, count = grid.rows.Count; i < count; i++)
			{
				if (id.Equals((((Row)grid.rows[i]).GetUserdata(userdata))))
				{
					if (paramName == prop)
					{
						item.cells[i_col] = value;
						grid.cells2(i, col).SetValue(value);
					}
					else if (paramName == bgcolor)
					{
						item.bgColors[i_col] = value;
						grid.cells2(i, col).SetBgColor(value);
					}
					else if (paramName == textcolor)
					{
						item.textColors[i_col] = value;
						grid.cells2(i, col).SetTextColor(value);
					}
					else if (paramName == font)
					{
						item.fonts[i_col] = value;
						grid.cells2(i, col).SetFont(value);
					}
					return;
				}
			}
		}

		#region IExcelGridComIncoming Members
		public override void EditCell(string id, int col)
		{
			try
			{
				grid.editCell(getCell(id, col));
			}
			catch (Exception exc)
			{
				UnhandledErrorHandler.HandleException(exc);
				throw;
			}
		}
		#endregion

		/// <summary>
		/// Same column shift and row search as setItemParameter; null when the item or its cell is
		/// not found.
		/// </summary>
		private Cell getCell(string id, int col)
		{
			ExcelItem item = (ExcelItem)items[id];
			if (item == null)
			{
				return (null);
			}
			col += (item.level > 0 ? levels[item.level - 1] : 0);
			string userdata = "C" + col;
			for (int i = 0, count = grid.rows.Count; i < count; i++)
			{
				if (id.Equals(((Row)grid.rows[i]).GetUserdata(userdata)))
				{
					return grid.cells2(i, col);
				}
			}
			return null;
		}

		/// <summary>
		/// Copies a grid cell's value back into its item, undoing the level shift: grid column 3 of
		/// a level-1 item with levels [2,5,7] goes to cells[1].
		/// </summary>
		internal void updateCell(Cell c)
		{
			if (c == null)
			{
				return;
			}
			string id = (string)c.row.GetUserdata("C" + c.column);
			if (id == null)
			{
				return;
			}
			ExcelItem item = (ExcelItem)items[id];
			if (item == null)
			{
				return;
			}
			int shift = (item.level > 0 ? levels[item.level - 1] : 0);
			item.cells[c.column - shift] = c.GetValue();
		}

		/// <summary>
		/// Handles only a childless first child whose parent has no other child: such an item is
		/// drawn on an ancestor's row, so its values are painted into that row from the column
		/// where its level starts. Empty values keep the current cell content, and each touched
		/// cell is tagged with the item id.
		/// </summary>
		internal void updateParentRowCells(ExcelItem i)
		{
			if (i == null)
			{
				return;
			}
			ExcelItem parent = i.i_parent;
			if (parent == null || i.i_prev != null ||
				i.i_child != null)
			{
				return;
			}
			//contin. check for max
			int nextCount = 0;
			foreach (ExcelItem item in items.Values)
			{
				if (parent == item.i_parent)
				{
					nextCount++;
				}
				if (nextCount > 1)
				{
					return;
				}
			}
			int ridx = -1;
			ExcelItem o_parent = parent;
			// Rows are keyed by the item that starts them, so the search climbs until it reaches
			// an ancestor that owns a row.
			while (o_parent != null)
			{
				ridx = grid.GetRowIndex(o_parent.id);
				if (ridx >= 0)
				{
					break;
				}
				o_parent = o_parent.i_parent;
			}
			if (ridx < 0)
			{
				return;
			}
			Row row = grid.GetRow(o_parent.id);
			if (row == null)
			{
				return;
			}
			int shift = levels[i.level - 1];
			int j;
			for (j = shift; j < row.contents.Count; j++)
			{
				// Stops at the item's last value or the row's last cell, whichever comes first.
				if (j - shift >= i.cells.Length)
				{
					return;
				}
				Cell cell = row.cell(j);
				string attrTextCell = i.cells[j - shift];
				string attrBgColorCell = i.bgColors[j - shift];
				string attrTextColorCell = i.textColors[j - shift];
				string attrFontCell = i.fonts[j - shift];
				if (!String.IsNullOrEmpty(attrTextCell))
				{
					cell.SetValue(attrTextCell);
				}
				if (!String.IsNullOrEmpty(attrBgColorCell))
				{
					cell.SetBgColor(attrBgColorCell);
				}
				if (!String.IsNullOrEmpty(attrTextColorCell))
				{
					cell.SetTextColor(attrTextColorCell);
				}
				if (!String.IsNullOrEmpty(attrFontCell))
				{
					cell.SetFont(attrFontCell);
				}
				row.SetUserdata("C" + cell.column, i.id);
			}
		}

		/// <summary>
		/// Builds one row starting at item i: blank cells up to i's level, then the values of i,
		/// its first child, that child's first child and so on, each cell tagged with its item id,
		/// then blanks up to the total column count. Example with levels [2,5,7]: a level-1 item
		/// with a first child gets blanks in 0-1, its own values in 2-4 and the child's in 5-6.
		/// </summary>
		private void AddRow(ExcelItem i)
		{
			Row r = grid.AddRow(i.id);
			if (i.level > 0)
			{
				for (int j = 0; j < levels[i.level - 1]; j++)
				{
					r.AddCell().setValueSafe(null);
				}
			}
			ExcelItem next = i;
			((IInvalidatingControl) r).SuspendInvalidation();
			while (next != null)
			{
				for (int k = 0; k < next.cells.Length; k++)
				{
					Cell c = r.AddCell();
					c.setValueSafe(next.cells[k]);
					c.SetBgColor(next.bgColors[k]);
					c.SetTextColor(next.textColors[k]);
					c.SetFont(next.fonts[k]);
					r.SetUserdata("C" + c.column, next.id);
				}
				next = next.i_child;
			}
			((IInvalidatingControl)r).ResumeInvalidation();
			// Pads a row whose first-child chain ends above the deepest level.
			while (r.contents.Count < levels[levels.Length - 1])
			{
				r.AddCell().setValueSafe(null);
			}

			// Runs after the row exists, since the ancestor cells grow to cover this new row.
			setRowspans(i);
		}

		/// <summary>
		/// For a row started by a non-top-level item, each ancestor row gets the cells in front of
		/// the lower level's block extended one row down. Example with levels [2,5,7]: a second
		/// level-2 child whose nearest row owner is its level-0 grandparent widens the rowspan of
		/// columns 0-4 on that grandparent's row.
		/// </summary>
		private void setRowspans(ExcelItem i)
		{
			if (i.level > 0)
			{
				int ridx = idx;
				ExcelItem o_parent = i.i_parent;
				while (o_parent != null)
				{
					ridx = grid.GetRowIndex(o_parent.id);
					if (ridx >= 0)
					{
						break;
					}
					o_parent = o_parent.i_parent;
				}
				int idx_ = ridx;
				do
				{
					int start = (o_parent.level < 1) ? 0 : levels[o_parent.level - 1];
					Row parent_row = (Row)grid.rows[idx_];
					((IInvalidatingControl) parent_row).SuspendInvalidation();
					for (int l = start; l < levels[i.level - 1]; l++)
					{
						grid.cells2(idx_, l).setRowSpan(grid.cells2(idx_, l).GetRowSpan() + 1);
					}
					((IInvalidatingControl)parent_row).ResumeInvalidation();
					// Climbs to the next ancestor owning a row so its cells in front of the
					// current block also span the new row.
					i = o_parent;
					o_parent = o_parent.i_parent;
					while (o_parent != null)
					{
						idx_ = grid.GetRowIndex(o_parent.id);
						if (idx_ >= 0)
						{
							break;
						}
						o_parent = o_parent.i_parent;
					}
				} while (o_parent != null);
			}
		}

		/// <summary>
		/// A cell with rowspan n sets rowspan 0 on the same column in the next n-1 rows, marking
		/// those cells as covered; rows past the end are skipped.
		/// </summary>
		private void normalizeRowspans()
		{
			int rowCount = grid.rows.Count;
			int cellCount = grid.columns.Length;
			for (int i = 0; i < rowCount; i++)
			{
				Row r = (Row)grid.rows[i];
				for (int j = 0; j < cellCount; j++)
				{
					Cell c = r.cell(j);
					for (int l = 1; l < c.rowspan; l++)
					{
						if ((i + l) < rowCount)
						{
							((Row)grid.rows[i + l]).cell(j).rowspan = 0;
						}
					}
				}
			}
		}

		#region IExcelGridComIncoming Members
		/// <summary>
		/// Painting is off while all rows are rebuilt from the tree.
		/// </summary>
		public void ShowItems()
		{
			try
			{
				SetPaintEnabled(false);
				ReInitRows();
				SetPaintEnabled(true);
			}
			catch (Exception exc)
			{
				UnhandledErrorHandler.HandleException(exc);
				throw;
			}
		}
		#endregion

		/// <summary>
		/// Matches the loader's GridLoaderXmlLoaded signature; rows are rebuilt whatever isSuccess
		/// says.
		/// </summary>
		private void FireReInitRows(bool isSuccess)
		{
			ReInitRows();
		}

		#region IExcelGridComIncoming Members
		string IExcelGridComIncoming.Font
		{
			get
			{
				try
				{
					return ((IGridComIncoming)this).Font;
				}
				catch (Exception exc)
				{
					UnhandledErrorHandler.HandleException(exc);
					throw;
				}
			}
			set
			{
				try
				{
					((IGridComIncoming)this).Font = value;
				}
				catch (Exception exc)
				{
					UnhandledErrorHandler.HandleException(exc);
					throw;
				}
			}
		}
		#endregion

		/// <summary>
		/// Drops every row and the selected cell, then, when there is a tree, draws all items,
		/// collapses covered cells and refreshes; an empty tree leaves the grid with no rows.
		/// </summary>
		private void ReInitRows()
		{
			grid.rows.Clear();
			grid.ex_cell = null;
			if (root_item != null)
			{
				idx = 0;
				((IInvalidatingControl) grid).SuspendInvalidation();
				showChildItems(root_item);
				normalizeRowspans();
				grid.HorAligns = grid.hor_aligns;
				((IInvalidatingControl)grid).ResumeInvalidation();
				grid.SetAutoScrollMinSize();
				grid.Refresh();
			}
		}

		/// <summary>
		/// Draws i1 and everything after it at the same or a deeper level. After the row for i1 and
		/// its first-child chain, the recursive call draws the siblings of the deepest first child,
		/// and the inner loop climbs until an ancestor has a next sibling. The outer loop stops on
		/// climbing above the starting level, so a recursive call ends where its caller carries on.
		/// </summary>
		private void showChildItems(ExcelItem i1)
		{
			if (i1 == null)
			{
				return;
			}

			ExcelItem topLevel = i1;
			do
			{
				if (i1.level == 0)
				{
					// Recorded before the top-level row is added, for use by setRowspans.
					idx = grid.rows.Count - 1;
				}
				AddRow(i1);
				if (i1.i_child != null)
				{
					for (; i1.i_child != null; i1 = i1.i_child)
					{
					}
					showChildItems(i1.i_next);
					i1 = i1.i_parent;
				}
				do
				{
					if (i1.i_next == null)
					{
						i1 = i1.i_parent;
					}
					else
					{
						i1 = i1.i_next;
						break;
					}
				} while (i1 != null);
			} while (i1 != null && i1 != topLevel && i1.level >= topLevel.level);
		}
	}
	/// <summary>
	/// Node of the item tree: values and styles for its own level's columns, with parent, first and
	/// last child, and doubly linked sibling pointers.
	/// </summary>
	internal class ExcelItem
	{
		public string id;
		/// <summary>
		/// Parent id as read from the XML in the fast reload; tree code uses i_parent instead.
		/// </summary>
		internal string pid;
		public string[] cells;
		public string[] bgColors;
		public string[] textColors;
		public string[] fonts;
		/// <summary>
		/// 0 for top-level items, parent level plus one otherwise; selects the item's column block.
		/// </summary>
		public int level;

		public ExcelItem i_parent;
		public ExcelItem i_child;
		public ExcelItem i_lastchild;
		public ExcelItem i_next;
		public ExcelItem i_prev;

		/// <summary>
		/// Allocates k entries and copies as many values as fit, leaving the rest null; the other
		/// three setters follow the same rule.
		/// </summary>
		public void setText(int k, string[] text)
		{
			cells = new string[k];
			for (int i = 0; i < text.Length && i < cells.Length; i++)
			{
				cells[i] = text[i];
			}
		}

		public void setBgColor(int k, string[] bgColor)
		{
			bgColors = new string[k];
			for (int i = 0; i < bgColor.Length && i < bgColors.Length; i++)
			{
				bgColors[i] = bgColor[i];
			}
		}

		public void setTextColor(int k, string[] textColor)
		{
			textColors = new string[k];
			for (int i = 0; i < textColor.Length && i < textColors.Length; i++)
			{
				textColors[i] = textColor[i];
			}
		}

		public void setFont(int k, string[] font)
		{
			fonts = new string[k];
			for (int i = 0; i < font.Length && i < fonts.Length; i++)
			{
				fonts[i] = font[i];
			}
		}
	}
}

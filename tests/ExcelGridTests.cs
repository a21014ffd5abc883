/*
 * Tests ExcelGrid's row layout, reload behaviour, building by API, item-addressed cell access and
 * XML export. xUnit builds a new instance per test, so each test gets a freshly loaded grid on its
 * own form. The constructor attaches the handlers before InitXML so the load result lands in log.
 * Dispose closes that form. Cells are addressed by row id and column, and each tree level takes
 * two columns. For example, item t1 (level 2) shows its first property at row r1, column 4, and d1
 * (level 1) sits at row r1, column 2.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Aras.Client.Controls;
using Xunit;

namespace Tests
{
    /// <summary>ExcelGrid (008) on hostdata/sheet.xml, the Host's item sheet, driven as the page drives it.</summary>
    public class ExcelGridTests : IDisposable
    {
        /// <summary>
        /// Each GridXmlLoaded result as "loaded True"/"loaded False", in order.
        /// </summary>
        readonly List<string> log = new List<string>();
        readonly ExcelGrid sheet = new ExcelGrid();
        readonly Form form;
        readonly string xml = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "hostdata", "sheet.xml"));

        public ExcelGridTests()
        {
            sheet.GridXmlLoaded += ok => log.Add("loaded " + ok);
            // Returning true allows editing; E4's EditCell relies on it.
            sheet.GridEditCell += (type, row, col) => true; // a page's handler lets cells be edited
            form = UI.Show(sheet);
            sheet.InitXML(xml);
            UI.Pump();
        }

        public void Dispose()
        {
            form.Close();
            form.Dispose();
        }

        string Rows()
        {
            // Row ids in display order, comma-joined; an empty grid gives "".
            string[] ids = new string[sheet.GetRowCount()];
            for (int i = 0; i < ids.Length; i++)
                ids[i] = sheet.GetRowId(i);
            return string.Join(",", ids);
        }

        [Fact]
        public void E1_LoadsItemsOnePerFirstChildChainWithRowSpans()
        {
            Assert.Equal(new[] { "loaded True" }, log);
            Assert.Equal(6, sheet.GetColumnCount());
            Assert.Equal("r1,t2,d2,r2", Rows());
            Assert.Equal("R-1", sheet.GetCellValue("r1", 0));
            Assert.Equal("Cold start", sheet.GetCellValue("r1", 4));
            Assert.Equal("Warm start", sheet.GetCellValue("t2", 4));
            // R-1's cell covers its three rows r1, t2 and d2; d1's cell at column 2 covers r1 and
            // t2.
            Assert.Equal(3, sheet.Cells("r1", 0).GetRowSpan());
            Assert.Equal(2, sheet.Cells("r1", 2).GetRowSpan());
            Assert.Equal(1, sheet.Cells("d2", 2).GetRowSpan());
            Assert.Equal(0, sheet.Cells("t2", 0).GetRowSpan()); // covered by R-1
            Assert.Equal("#c0f0c0", sheet.Cells("r1", 3).GetBgColor());
            Assert.Equal("#c00000", sheet.Cells("t2", 5).GetTextColor());
            Assert.Equal("t2", sheet.GetItemId("t2", 5));
            // Column 0 of row t2 is covered by r1's span, so no item is reported there.
            Assert.Equal("", sheet.GetItemId("t2", 0));
        }

        [Fact]
        public void E2_ReloadPatchesChangedCellsOrRebuilds()
        {
            // Kept to check, by identity, whether a reload patched cells in place or rebuilt them.
            ICellComIncoming cell = sheet.Cells("r2", 1);
            sheet.ReloadData(xml.Replace("Log every error", "Log all errors").Replace("#008000\">Pass", "#0000ff\">Pass"));
            Assert.Equal("Log all errors", cell.GetValue()); // the same cell, patched
            Assert.Same(cell, sheet.Cells("r2", 1));
            Assert.Equal("#0000ff", sheet.Cells("r1", 5).GetTextColor());
            sheet.ReloadData(xml.Replace("</table>", "<Item id=\"t4\" pid=\"d3\"><prop>Log flood</prop><prop>Pass</prop></Item></table>"));
            Assert.Equal("Log flood", sheet.GetCellValue("r2", 4)); // one new item: put into its parent's row
            Assert.Equal("t4", sheet.GetItemId("r2", 4));
            Assert.Same(cell, sheet.Cells("r2", 1));

            // Cuts t2's element from its opening tag through the first "</Item>" after it (7
            // characters long), so t2 must hold no nested Item.
            int at = xml.IndexOf("<Item id=\"t2\""), end = xml.IndexOf("</Item>", at) + 7;
            sheet.ReloadData(xml.Remove(at, end - at));
            Assert.Equal("r1,d2,r2", Rows());
            Assert.Equal(2, sheet.Cells("r1", 0).GetRowSpan());
            // Removing an item changes the rows, so the grid is rebuilt and cell objects are new.
            Assert.NotSame(cell, sheet.Cells("r2", 1));
            // One load from the constructor plus the three reloads above.
            Assert.Equal(new[] { "loaded True", "loaded True", "loaded True", "loaded True" }, log);
        }

        [Fact]
        public void E3_BuildsItemsByApi()
        {
            sheet.RemoveAllItems();
            Assert.Equal(0, sheet.GetRowCount());
            // Three levels of two columns each, matching the two pipe-separated values per item
            // below.
            sheet.DefineLevels("2|2|2");
            sheet.AddChildItem(null, "x", "X-1|Safety", "", "", "");
            // Colours are pipe-separated per property: "|#ff0000" colours y's second value, which
            // lands in row x, column 3.
            sheet.AddChildItem("x", "y", "Guard|Open", "|#ff0000", "", "");
            sheet.AddChildItem("y", "w", "Drop test|Pass", "", "", "");
            sheet.AddChildItem("x", "z", "Sensor|Done", "", "", "");
            sheet.ShowItems();
            Assert.Equal("x,z", Rows());
            Assert.Equal("Drop test", sheet.GetCellValue("x", 4));
            Assert.Equal("#ff0000", sheet.Cells("x", 3).GetBgColor());
            Assert.Equal(2, sheet.Cells("x", 0).GetRowSpan());
            Assert.Equal("z", sheet.GetItemId("z", 2));

            // Deleting y drops its child w too; z then moves up into row x at column 2.
            sheet.DeleteItem("y");
            sheet.ShowItems();
            Assert.Equal("x", Rows());
            Assert.Equal("Sensor", sheet.GetCellValue("x", 2));
            Assert.DoesNotContain("\"w\"", sheet.GetXml());

            sheet.AddChildItem(null, "v", "X-2|Power", "", "", "");
            sheet.DeleteItem("x"); // the first top-level item
            sheet.ShowItems();
            Assert.Equal("v", Rows());
        }

        [Fact]
        public void E4_ReachesCellsByItem()
        {
            // Each setter takes an item id and a property index; the asserts read the same cells
            // back by row and column.
            sheet.SetItemProp("t2", 1, "Pass");
            sheet.SetItemBgColor("d2", 1, "#ff0000");
            sheet.SetItemTextColor("r2", 0, "#0000ff");
            sheet.SetItemFont("t1", 0, "Arial-italic-10");
            Assert.Equal("Pass", sheet.GetCellValue("t2", 5));
            Assert.Equal("#ff0000", sheet.Cells("d2", 3).GetBgColor());
            Assert.Equal("#0000ff", sheet.Cells("r2", 0).GetTextColor());
            Assert.EndsWith("-italic-10", sheet.Cells("r1", 4).GetFont()); // Arial or the font standing for it
            Assert.Equal("d1", sheet.GetItemId("r1", 2));

            // Column 4 of row r1 holds t1, so the selection reports t1 and its parent d1.
            sheet.SetCurCell("r1", 4);
            Assert.Equal("t1", sheet.GetSelectedID());
            Assert.Equal("d1", sheet.GetParentId());
            Assert.Equal("Cold start", sheet.GetCurCell().GetValue());
            sheet.ClearCurCell();
            Assert.Null(sheet.GetCurCell());

            sheet.EditCell("t1", 0);
            Assert.True(sheet.Cells("r1", 4).IsEdited());
            sheet.TurnEditOff();
        }

        [Fact]
        public void E5_ExportsItems()
        {
            sheet.SetItemProp("t2", 1, "Pass");
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(sheet.GetXml());
            // The export is flat: one Item per item, nesting kept only in pid, which is empty for
            // top-level items.
            Assert.Equal(8, doc.SelectNodes("/Items/Item").Count);
            XmlElement t2 = (XmlElement)doc.SelectSingleNode("/Items/Item[@id='t2']");
            Assert.Equal("d1", t2.GetAttribute("pid"));
            Assert.Equal("Warm start", t2.ChildNodes[0].InnerText);
            Assert.Equal("Pass", t2.ChildNodes[1].InnerText);
            Assert.Equal("Arial-bold-9", ((XmlElement)t2.ChildNodes[1]).GetAttribute("font"));
            Assert.Equal("", ((XmlElement)doc.SelectSingleNode("/Items/Item[@id='r1']")).GetAttribute("pid"));
        }
    }
}

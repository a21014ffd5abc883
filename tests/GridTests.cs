/*
 * Tests the grid control by hosting it on a form, loading one shared XML table and driving it
 * three ways: through its public calls, by calling the inner control's protected mouse handlers
 * directly, or by posting window messages that only take effect once a message loop runs. The
 * constructor subscribes to the grid's events and turns each one into a short text line in events,
 * and the tests assert on those lines. xUnit builds a new instance for each test, so the list,
 * grid and form are fresh every time, and Dispose closes the form. Tests that post input must call
 * Loop so the messages are dispatched. Painted and Picture render the inner control to a bitmap so
 * colours can be checked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Aras.Client.Controls;
using Aras.Client.Controls.ImageLoader;
using Xunit;

namespace Tests
{
    /// <summary>One test per GridContainer job G1-G20, driven as the page drives the control.</summary>
    public class GridTests : IDisposable
    {
        /// <summary>
        /// The folder that must hold the hostdata and data folders read below and in G08.
        /// </summary>
        static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Read once for the class; tests that need variants apply Replace to a copy and leave this
        /// text unchanged.
        /// </summary>
        static readonly string Table = File.ReadAllText(Path.Combine(Dir, "hostdata", "table.xml"));
        /// <summary>
        /// Entries are exact strings such as "click r3 0" or "edit 1 r1 0", and assertions match
        /// them whole, so changing a format here breaks the tests that look for it.
        /// </summary>
        readonly List<string> events = new List<string>();
        readonly GridContainer grid = new GridContainer();
        Form form;
        /// <summary>
        /// Returned by the GridEditCell handler; G10 sets it to false to veto an edit.
        /// </summary>
        bool allowEdit = true;

        public GridTests()
        {
            // G01 calls nothing and still expects "start True", so GridStart must be raised after
            // these subscriptions, by the time the constructor returns.
            grid.GridStart += ok => events.Add("start " + ok);
            grid.GridXmlLoaded += ok => events.Add("loaded " + ok);
            grid.GridClick += (r, c) => events.Add("click " + r + " " + c);
            grid.GridRowSelect += (r, m) => events.Add("rowselect " + r);
            grid.GridSelectionChange += ids => events.Add("selection " + ids);
            // The value returned here goes back to the grid, so allowEdit decides whether an edit
            // may go on.
            grid.GridEditCell += (t, r, c) => { events.Add("edit " + t + " " + r + " " + c); return allowEdit; };
            grid.GridKeyPress += e => { events.Add("key " + e.keyCode); return true; };
            grid.GridMenuInit += (r, c, p) => { events.Add("menuinit " + r + " " + c); return true; };
            grid.GridMenuClick += (i, r, c) => events.Add("menuclick " + i + " " + r + " " + c);
            // Reports the sort and returns false; G11 still expects the rows reordered after a
            // header click.
            grid.GridSort += (c, asc, saved) => { events.Add("sort " + c); return false; };
            grid.GridDrag += (t, r, c, p) => events.Add("drag " + t + " " + r);
            grid.DragStart += (r, p) => events.Add("dragstart " + r);
            grid.GridVScroll += y => events.Add("vscroll " + y);
            // Kept so Dispose can close it and so tests can add controls to it or resize it.
            form = UI.Show(grid);
        }

        public void Dispose()
        {
            form.Close();
            form.Dispose();
        }

        /// <summary>
        /// The grid's first child is the surface that paints, takes the mouse, holds the cell
        /// editors and scrolls; G12 and G19 cast it to ScrollableControl.
        /// </summary>
        Control Inner { get { return grid.Controls[0]; } }

        void Load()
        {
            grid.InitXML(Table);
            // Lets queued layout and painting run before the test reads pixels or positions.
            UI.Pump();
        }

        /// <summary>The user's mouse on the inner grid (On* as the window's messages call them).</summary>
        void Mouse(string what, MouseButtons button, int x, int y)
        {
            // Calls Control's protected handler, such as OnMouseDown, on the inner surface,
            // bypassing the message queue, so the grid reacts and its events are recorded before
            // this returns. Each call is a single click with no wheel delta.
            typeof(Control).GetMethod("On" + what, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Inner, new object[] { new MouseEventArgs(button, 1, x, y, 0) });
        }

        void Click(string row, int col)
        {
            // The 5-pixel offset puts the point inside the cell rather than on its top-left edge.
            int x = grid.GetCellX(row, col) + 5, y = grid.GetCellY(row, col) + 5;
            Mouse("MouseDown", MouseButtons.Left, x, y);
            Mouse("MouseUp", MouseButtons.Left, x, y);
        }

        /// <summary>A message for the window, queued for the application's message loop as the user's input is.</summary>
        static void Post(Control to, int msg, int x = 0, int y = 0)
        {
            // The third argument carries the button-state flag (1 for a left press, 2 for a right
            // press, 0 for anything else). The fourth packs y into the high 16 bits and x into the
            // low 16, so x=5, y=20 gives (20 << 16) | 5 = 1310725.
            UI.Post(to.Handle, msg, msg == 0x201 ? 1 : msg == 0x204 ? 2 : 0, (y << 16) | x);
        }

        /// <summary>The mouse moved to x,y of the window, and its left (0x201) or right (0x204) button pressed and released.</summary>
        static void PostClick(Control to, int x, int y, int down = 0x201)
        {
            // The move comes first so the window sees the pointer at the point. down + 1 is the
            // matching release, 0x202 after 0x201 or 0x205 after 0x204.
            Post(to, 0x200, x, y);
            Post(to, down, x, y);
            Post(to, down + 1, x, y);
        }

        /// <summary>Keys, written as for SendKeys, queued for the window as the user's keys are (SendKeys itself types into
        /// the active window, which only a window manager sets; none runs under xvfb-run).</summary>
        static void Type(Control to, string keys)
        {
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
            // Parse fills SendKeys' non-public static keys queue, and the next line passes that
            // queue to XplatUI.SendInput for the target window's handle. If either name is absent,
            // GetMethod or GetType returns null and the call throws NullReferenceException.
            typeof(SendKeys).GetMethod("Parse", flags).Invoke(null, new object[] { keys });
            typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("SendInput", flags).Invoke(null, new object[] { to.Handle, typeof(SendKeys).GetField("keys", flags).GetValue(null) });
        }

        /// <summary>Runs the application's message loop, with its message filters and key preprocessing that DoEvents
        /// skips under Mono, until the condition holds (or ten seconds pass).</summary>
        static void Loop(Func<bool> until)
        {
            // Application.Run blocks this thread until ExitThread. The Windows Forms timer ticks
            // on the same thread every 20 ms, checks the condition and ends the loop. After ten
            // seconds it ends the loop anyway, so the assertion that follows fails instead of the
            // test hanging.
            ApplicationContext loop = new ApplicationContext();
            Timer timer = new Timer { Interval = 20 };
            DateTime end = DateTime.Now.AddSeconds(10);
            timer.Tick += delegate { if (until() || DateTime.Now > end) { timer.Stop(); loop.ExitThread(); } };
            timer.Start();
            Application.Run(loop);
            timer.Dispose();
        }

        /// <summary>Whether some pixel of the rectangle in the painted grid fits.</summary>
        bool Painted(Rectangle area, Func<Color, bool> fits)
        {
            // The rectangle must lie inside the bitmap or GetPixel throws
            // ArgumentOutOfRangeException. The scan stops at the first pixel that fits.
            using (Bitmap b = Picture())
                for (int x = area.Left; x < area.Right; x++)
                    for (int y = area.Top; y < area.Bottom; y++)
                        if (fits(b.GetPixel(x, y))) return true;
            return false;
        }

        Bitmap Picture()
        {
            // The bitmap has the inner control's size, so the cell coordinates the grid reports
            // can be used as pixel coordinates in it.
            Bitmap bitmap = new Bitmap(Inner.Width, Inner.Height);
            Inner.DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size));
            return bitmap;
        }

        [Fact]
        public void G01_StartsAndReportsReady()
        {
            Assert.Contains("start True", events);
            // Before any table is loaded the grid reports one column.
            Assert.Equal(1, grid.GetColumnCount());
        }

        [Fact]
        public void G02_LoadsTableFromXmlAndPaintsIt()
        {
            Load();
            Assert.Contains("loaded True", events);
            Assert.Equal(5, grid.GetRowCount());
            Assert.Equal(6, grid.GetColumnCount());
            Assert.Equal("Status", grid.GetHeaderCol(1));
            Assert.Equal("open", grid.GetCellValue("r1", 1));
            Assert.Equal("P-1", grid.GetUserData("r1", "part"));
            Assert.Equal(3, grid.GetMenu().GetItemCount());
            // The pixel at 2,2 falls in the header and the other one in the first row, so the
            // header must be painted in a different colour from that row.
            using (Bitmap b = Picture())
                Assert.NotEqual(b.GetPixel(2, 2).ToArgb(), b.GetPixel(2, grid.GetCellY("r1", 0) + 2).ToArgb());
        }

        [Fact]
        public void G02_NegativeFlagsInXmlMeanWhatTheySay()
        {
            grid.InitXML(Table.Replace("<table ", "<table noSort=\"true\" noHeader=\"true\" noRowSelect=\"true\" "));
            Assert.True(grid.NoSort);
            Assert.True(grid.NoHeader);
            Assert.True(grid.NoRowSelect);
            grid.InitXML(grid.GetXml(true, false));
            Assert.True(grid.NoSort && grid.NoHeader && grid.NoRowSelect);
        }

        [Fact]
        public void G03_ReplacesAndAppendsRows()
        {
            Load();
            // InitXMLRows replaces every row, and AddXMLRows then appends after the existing ones.
            grid.InitXMLRows("<table><tr id='a'><td>A</td></tr><tr id='b'><td>B</td></tr></table>");
            Assert.Equal("a|b", grid.GetAllItemIds("|"));
            grid.AddXMLRows("<table><tr id='c'><td>C</td></tr></table>");
            Assert.Equal("a|b|c", grid.GetAllItemIds("|"));
        }

        [Fact]
        public void G04_ExportsXmlThatLoadsBack()
        {
            // lists that don't use every id from 0
            grid.InitXML(Table.Replace("COMBO:0", "COMBO:2").Replace("list id=\"0\"", "list id=\"2\"").Replace("MV_LIST:1", "MV_LIST:3").Replace("list id=\"1\"", "list id=\"3\""));
            // The list ids and the column references to them are renumbered to 2 and 3, and the
            // export must still carry list 3 with its items.
            Assert.Contains("<list id=\"3\"><listitem value=\"red\"", grid.GetXml(true, false));
            Load();
            string xml = grid.GetXml(true, false);
            Assert.Contains("id=\"r1\"", xml);
            Assert.Contains("menuitem label=\"Delete\"", xml);
            grid.InitXML(xml);
            Assert.Equal(5, grid.GetRowCount());
            Assert.Equal("12.5", grid.GetCellValue("r1", 4));
        }

        [Fact]
        public void G05_DefinesColumnsAndHeader()
        {
            Load();
            // Only the first two headers are given, so column 2 keeps "Done".
            grid.SetHeader("A$B");
            Assert.Equal("A", grid.GetHeaderCol(0));
            Assert.Equal("B", grid.GetHeaderCol(1));
            Assert.Equal("Done", grid.GetHeaderCol(2));
            Assert.Equal(4, grid.GetColumnIndex("cost"));
            // One letter per column joined by "$": l, c or r for left, centre or right.
            Assert.Equal("l$c$c$c$r$l", grid.GetHorAligns());
            grid.AddColumn("Extra", "");
            Assert.Equal(7, grid.GetColumnCount());
            // Column indices start at 0, so 6 is the column AddColumn just appended.
            grid.DeleteColumn(6);
            Assert.Equal(6, grid.GetColumnCount());
        }

        [Fact]
        public void G06_AddsInsertsMovesAndDeletesRows()
        {
            Load();
            // Values are "$"-separated, one per column of the loaded table, six in all.
            grid.AddRow("r9", "x$open$a$2026-01-01$1$red", "myaction");
            Assert.Equal("myaction", grid.GetAction("r9"));
            grid.InsertRowAt(0, "r0", "y$open$a$2026-01-01$1$red", "act0");
            Assert.Equal("r0", grid.GetRowId(0));
            grid.MoveRowDown("r0");
            // r0 was inserted first, and moving it down swaps it with r1; the first five
            // characters cover just those two ids.
            Assert.Equal("r1|r0", grid.GetAllItemIds("|").Substring(0, 5));
            grid.DeleteRow("r9");
            Assert.False(grid.IsItemExists("r9"));
            grid.SetUserDataX("r1", "k", "v");
            Assert.Equal("v", grid.GetUserDataX("r1", "k"));
        }

        [Fact]
        public void G07_ReadsAndWritesCells()
        {
            Load();
            Assert.Equal("Bolt M6", grid.Cells("r1", 0).GetValue());
            Assert.True(grid.CellIsCheckbox("r1", 2));
            Assert.True(grid.Cells("r1", 2).IsChecked());
            grid.Cells("r1", 2).SetChecked(false);
            // Cells2 addresses the row by index, and index 0 is r1, so this reads the cell that
            // was just unchecked.
            Assert.False(grid.Cells2(0, 2).IsChecked());
            grid.SetCellValue("r2", 4, "7");
            Assert.Equal("7", grid.GetCellValue("r2", 4));
            Assert.True(grid.GetCellX("r2", 1) > grid.GetCellX("r2", 0));
            // HTML text with a <font> tag that has no attributes paints its words
            grid.SetCellValue("r4", 0, "<font>Spring coil</font>");
            // Looks for dark pixels in the first 60 px of the cell, where the words are expected
            // to be painted.
            Assert.True(Painted(new Rectangle(grid.GetCellX("r4", 0), grid.GetCellY("r4", 0), 60, grid.GetCellHeight("r4", 0)), c => c.GetBrightness() < 0.3));
        }

        [Fact]
        public void G08_DrawsPicturesResolvedThroughTheServer()
        {
            // The user is set statically, so it stays set for later tests in the same process. The
            // server's getFileUrls turns a file id into a file URL from the filename of the
            // matching File element in gridserver.xml, relative to that file's folder, or from the
            // id itself if no element matches.
            InnovatorUser.Current = new InnovatorUser { ISConnection = new Stubs.Server.InnovatorServer(Path.Combine(Dir, "data", "gridserver.xml")), UserName = "admin", Password = "", DatabaseName = "db" };
            grid.InitXML("<table><thead><th>P</th></thead><columns><column width='60' type='IMAGE'/></columns><tr id='p' height='30'><td>&lt;img src=\"vault:///?fileId=F1\"&gt;</td></tr></table>");
            UI.Pump();
            Assert.True(Painted(new Rectangle(grid.GetCellX("p", 0), grid.GetCellY("p", 0), 60, 30), c => c.GetBrightness() < 0.2));
        }

        [Fact]
        public void G09_SelectsRowsAndReportsIt()
        {
            Load();
            Click("r3", 0);
            Assert.Contains("click r3 0", events);
            Assert.Contains("rowselect r3", events);
            // Click calls the handlers directly, so selection and events are recorded by the time
            // it returns.
            Assert.Equal("r3", grid.GetSelectedID());
            grid.Deselect();
            grid.SelectAll();
            Assert.Equal(5, grid.GetSelectedItemIDs("|").Split('|').Length);
            grid.Deselect();
            Assert.Equal("", grid.GetSelectedItemIDs("|"));
            grid.SetSelectedRow("r2", false, true);
            Assert.Equal("r2", grid.GetSelectedID());
        }

        [Fact]
        public void G10_EditsCellsInPlaceWithVeto()
        {
            Load();
            // EditCell is expected to put a visible TextBox among the inner control's children.
            grid.EditCell("r1", 0);
            TextBox box = null;
            foreach (Control c in Inner.Controls)
                if (c is TextBox && c.Visible) box = (TextBox)c;
            Assert.NotNull(box);
            box.Text = "Bolt M8";
            grid.TurnEditOff();
            Assert.Equal("Bolt M8", grid.GetCellValue("r1", 0));
            // The type is 0 when the edit starts and 1 when TurnEditOff commits the value.
            Assert.Contains("edit 0 r1 0", events);
            Assert.Contains("edit 1 r1 0", events);
            allowEdit = false;
            // Cleared so the r1 entries recorded above can't satisfy the checks for r2.
            events.Clear();
            grid.EditCell("r2", 0);
            Assert.Contains("edit 0 r2 0", events);
            // Once the handler returns false for the start of the edit, no commit is reported for
            // r2.
            Assert.DoesNotContain("edit 1 r2 0", events);
        }

        [Fact]
        public void G10_ClickOutsideTheEditorEndsTheEdit()
        {
            Load();
            Button outside = new Button();
            form.Controls.Add(outside);
            grid.EditCell("r1", 0);
            foreach (Control c in Inner.Controls)
                if (c is TextBox && c.Visible) c.Text = "Bolt M8";
            // a press on another window
            Post(outside, 0x201);
            // A press on another window is reported with type 2 and keeps the typed value.
            Loop(() => events.Contains("edit 2 r1 0"));
            Assert.Equal("Bolt M8", grid.GetCellValue("r1", 0));
            Assert.Contains("edit 2 r1 0", events);
            // but not a pick in the combo's open list (under Mono a window of its own); the arrow keys change it too
            grid.EditCell("r1", 1);
            ComboBox combo = Inner.Controls.OfType<ComboBox>().First(c => c.Visible);
            // One Down arrow moves the combo from the cell's value to the next list item, "work".
            Type(combo, "{DOWN}");
            Loop(() => grid.GetCellValue("r1", 1) == "work");
            Assert.Equal("work", grid.GetCellValue("r1", 1));
            PostClick(combo, 5, 5);
            Loop(() => combo.DroppedDown);
            // listbox_ctrl is the combo's non-public drop-down list. A y of 2.5 item heights, for
            // example 32 when ItemHeight is 13, falls in the middle of the third item, which the
            // test expects to be "closed".
            PostClick((Control)typeof(ComboBox).GetField("listbox_ctrl", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(combo), 5, combo.ItemHeight * 5 / 2);
            Loop(() => !combo.DroppedDown);
            Assert.Equal("closed", grid.GetCellValue("r1", 1));
            // Exactly two commits are expected, one for the arrow-key change and one for the pick,
            // with no ending like the outside press above.
            Assert.Equal(2, events.FindAll(e => e == "edit 1 r1 1").Count);
        }

        [Fact]
        public void G10_NumericCellWithoutLocaleTakesInput()
        {
            Load();
            grid.EditCell("r1", 4);
            foreach (Control c in Inner.Controls)
                if (c is TextBox && c.Visible) c.Text = "8.25";
            grid.TurnEditOff();
            // The value typed with a period as separator is kept as typed.
            Assert.Equal("8.25", grid.GetCellValue("r1", 4));
        }

        [Fact]
        public void G11_SortsByColumn()
        {
            Load();
            grid.Sort(4, true);
            Assert.Equal("r3|r2|r1|r5|r4", grid.GetAllItemIds("|"));
            grid.Sort(3, false);
            Assert.Equal("r5", grid.GetRowId(0));
            // y = 5 lies in the header, so this clicks the header of column 0 and the grid reports
            // "sort 0".
            Mouse("MouseDown", MouseButtons.Left, grid.GetCellX("r1", 0) + 5, 5);
            Mouse("MouseUp", MouseButtons.Left, grid.GetCellX("r1", 0) + 5, 5);
            Assert.Contains("sort 0", events);
            Assert.Equal("r2", grid.GetRowId(0));
            // sort on insert: the first row of the emptied grid, then one that sorts before it
            grid.SortOnInsert = true;
            grid.Sort(0, true);
            grid.RemoveAllRows();
            grid.AddRow("n1", "Nut M8$open$a$2026-01-01$1$red", "add");
            grid.AddRow("n2", "Bolt M4$open$a$2026-01-01$1$red", "add");
            // With SortOnInsert set and column 0 sorted ascending, "Bolt M4" goes before "Nut M8"
            // although it was added second.
            Assert.Equal("n2|n1", grid.GetAllItemIds("|"));
        }

        [Fact]
        public void G12_LaysOutColumns()
        {
            Load();
            grid.SetColWidth(0, 200);
            Assert.Equal(200, grid.GetColWidth(0));
            // Column 0 is moved to display position 2.
            grid.SetColumnOrder(0, 2);
            Assert.Equal(2, grid.GetColumnOrder(0));
            grid.SetColumnVisible(1, false, 0);
            Assert.False(grid.IsColumnVisible(1));
            // Shrinking the form makes the columns wider than the view, so the grid can scroll
            // sideways; AutoScrollPosition.X turns negative once it has scrolled right.
            form.ClientSize = new Size(300, 300);
            UI.Pump();
            grid.ScrollToColumn(5);
            Assert.True(((ScrollableControl)Inner).AutoScrollPosition.X < 0);
        }

        [Fact]
        public void G13_ChangesTheLook()
        {
            grid.BGColor = "#00ff00";
            // Without zebra rows the background colour shows between cells. The pixel 150 px right
            // of the row's start and 3 px down must be exactly pure green, so it must not fall on
            // text or a grid line.
            grid.InitXML(Table.Replace("zebra=\"true\"", ""));
            grid.NoHeader = true;
            UI.Pump();
            using (Bitmap b = Picture())
                Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), b.GetPixel(grid.GetCellX("r1", 0) + 150, grid.GetCellY("r1", 0) + 3).ToArgb());
            // With no header the first row starts at the top.
            Assert.Equal(0, grid.GetCellY("r1", 0));
        }

        [Fact]
        public void G14_ContextMenuReportsTheChoice()
        {
            Load();
            // A right press and release posted at r2, column 1; the menu shows only once Loop
            // dispatches them.
            PostClick(Inner, grid.GetCellX("r2", 1) + 5, grid.GetCellY("r2", 1) + 5, 0x204);
            ToolStripMenuItem item = grid.GetMenu().GetItemById("Delete");
            // Waits until the tool strip that owns the menu item is shown.
            Loop(() => item.Owner.Visible);
            Assert.Contains("menuinit r2 1", events);
            PostClick(item.Owner, item.Bounds.X + 5, item.Bounds.Y + 5);
            Loop(() => events.Contains("menuclick Delete r2 1"));
            Assert.Contains("menuclick Delete r2 1", events);
            grid.MenuAdd("Extra");
            Assert.Equal(4, grid.GetMenu().GetItemCount());
            Assert.NotNull(grid.GetMenu().GetItemById("Extra"));
        }

        [Fact]
        public void G15_DragsRows()
        {
            Load();
            int x = grid.GetCellX("r1", 0) + 5;
            Mouse("MouseDown", MouseButtons.Left, x, grid.GetCellY("r1", 0) + 5);
            // The first move of 3 px starts the drag on r1; the second moves over r3, and the
            // release drops there.
            Mouse("MouseMove", MouseButtons.Left, x + 3, grid.GetCellY("r1", 0) + 8);
            Mouse("MouseMove", MouseButtons.Left, x + 3, grid.GetCellY("r3", 0) + 5);
            Mouse("MouseUp", MouseButtons.Left, x + 3, grid.GetCellY("r3", 0) + 5);
            Assert.Contains("dragstart r1", events);
            // The drag types come as 0, 1 and 2 for start, over and drop, in the order the test
            // expects them.
            Assert.Contains("drag 0 r1", events);
            Assert.Contains("drag 1 r3", events);
            Assert.Contains("drag 2 r3", events);
        }

        [Fact]
        public void G16_CopiesSelectedRowsToTheClipboard()
        {
            Load();
            // The click is posted rather than called directly so the key that follows arrives
            // through the same message loop.
            PostClick(Inner, grid.GetCellX("r3", 0) + 5, grid.GetCellY("r3", 0) + 5);
            Loop(() => events.Contains("click r3 0"));
            // "^c" is Ctrl+C, and 67 is the key code of C.
            Type(Inner, "^c");
            Loop(() => events.Contains("key 67"));
            // r3's cells are copied tab-separated, starting with its first two values.
            Assert.StartsWith("Washer\tclosed\t", Clipboard.GetText());
        }

        [Fact]
        public void G17_ShowsDiffAgainstBaseline()
        {
            Load();
            grid.LoadBaselineXml(Table);
            grid.DeleteRow("r4");
            grid.SetCellValue("r1", 0, "Bolt M8");
            grid.AddRow("n1", "New$open$a$2026-01-01$1$red", "");
            grid.AddAllColumnsToDiffView();
            grid.EnableDiffMode = true;
            UI.Pump();
            // the old value struck through in red beside the new; the new row blue; the deleted row (r4) red below it
            int h = grid.GetCellHeight("n1", 0), y = grid.GetCellY("n1", 0);
            Func<Color, bool> red = c => c.R > 200 && c.G < 80 && c.B < 80, blue = c => c.B > 200 && c.R < 80 && c.G < 80;
            Assert.True(Painted(new Rectangle(60, grid.GetCellY("r1", 0), 90, h), red));
            Assert.True(Painted(new Rectangle(0, y, 150, h), blue));
            Assert.True(Painted(new Rectangle(0, y + h, 150, h), red));
            // Five rows were loaded, r4 deleted and n1 added, so there are still five; the deleted
            // row is painted below n1 and is not counted.
            Assert.Equal(5, grid.GetRowCount());
        }

        [Fact]
        public void G18_PrintsTheWholeGrid()
        {
            Load();
            for (int i = 0; i < 60; i++)
                grid.AddRow("x" + i, "row " + i + "$open$a$2026-01-01$1$red", "");
            // 520 px wide and 65 rows: one page across and two down on the paper less its 1-inch margins
            grid.SetColumnVisible(5, false, 0);
            // The preview controller collects pages without a printer, and the number of page
            // images is the page count.
            PrintDocument document = grid.GetPrintDocument(new Aras.Printing.PageSettings());
            PreviewPrintController preview = new PreviewPrintController();
            document.PrintController = preview;
            document.Print();
            // 5 loaded rows plus 60 added make 65, which need two pages down.
            Assert.Equal(2, preview.GetPreviewPageInfo().Length);
        }

        [Fact]
        public void G19_ScrollsAndReportsIt()
        {
            Load();
            for (int i = 0; i < 60; i++)
                grid.AddRow("x" + i, "row " + i + "$open$a$2026-01-01$1$red", "");
            // The offset is negative, like AutoScrollPosition.
            grid.VScrollTo(-200);
            Assert.True(((ScrollableControl)Inner).AutoScrollPosition.Y < 0);
            // A wheel delta of -120 is one notch towards the user, which scrolls down, so the
            // reported position must be negative.
            typeof(Control).GetMethod("OnMouseWheel", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Inner, new object[] { new MouseEventArgs(MouseButtons.None, 0, 5, 50, -120) });
            Assert.Contains(events, e => e.StartsWith("vscroll -"));
        }

        [Fact]
        public void G20_ReportsItemInfo()
        {
            Load();
            Assert.Equal(2, grid.GetRowIndex("r3"));
            Assert.Equal("r3", grid.GetRowId(2));
            Assert.True(grid.IsItemExists("r5"));
            Assert.Equal("r1,r2,r3,r4,r5", grid.GetVisibleItemIDs(","));
            Assert.Equal("TreeTable C# Component v.1.0", grid.GetUserControlInfo());
            grid.LoadSortIcons("", "");
            // Gives the icon loading time to finish before the image loader's cache is checked for
            // icons/up.gif.
            UI.Pump(200);
            Assert.NotNull(ImageLoaderBase.GetImage("icons/up.gif"));
        }
    }
}

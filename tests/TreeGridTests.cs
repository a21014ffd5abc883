/*
 * Tests the tree grid container on a sample tree loaded from hostdata/tree.xml, driving it through
 * its scripting methods, keys posted to its inner grid, and mouse and drag handlers invoked by
 * reflection. The constructor builds the tree, routes its open, close and click notifications into
 * the log as text lines, and loads the XML after rewriting the relative icon paths to absolute
 * ones. Posted keys take effect only when the message loop runs, so tests wait on the log length
 * with Until before asserting. Painting tests render the inner grid into a bitmap and poll until
 * the icons, which arrive from a background loader, appear. Dispose closes and disposes the form
 * after each test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Aras.Client.Controls;
using Xunit;

namespace Tests
{
    /// <summary>TreeGridContainer (008) on hostdata/tree.xml, the Host's tree, driven as the page drives it.</summary>
    public class TreeGridTests : IDisposable
    {
        /// <summary>
        /// Each line reads "open id", "close id" or "click id action pos", so tests can compare
        /// whole sequences. Script calls such as OpenItem also add lines, which is why TG3 expects
        /// four entries.
        /// </summary>
        readonly List<string> log = new List<string>();
        readonly TreeGridContainer tree = new TreeGridContainer();
        readonly Form form;

        /// <summary>
        /// The directory ends in "/" so that file names can be appended to it directly, both here
        /// and in the paths Xml substitutes.
        /// </summary>
        static readonly string hostdata = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "hostdata") + "/";

        /// <summary>The Host's tree, its icons named by full path (the test runner's base directory has no
        /// final slash, so relative ones would resolve beside it).</summary>
        static string Xml(string name)
        {
            // Every attribute value beginning with data/ is made absolute. For example,
            // "data/icons/item.gif" becomes hostdata + "icons/item.gif". TG6 depends on this
            // rewritten form when it swaps the icon3 path.
            return File.ReadAllText(hostdata + name).Replace("\"data/", "\"" + hostdata);
        }

        public TreeGridTests()
        {
            tree.TreeGridOpenNode += id => log.Add("open " + id);
            tree.TreeGridCloseNode += id => log.Add("close " + id);
            tree.TreeGridClick += (id, action, pos) => log.Add("click " + id + " " + action + " " + pos);
            // Returning true lets key presses reach the grid, so the posted expand and collapse
            // keys take effect.
            tree.GridKeyPress += e => true; // a page's handler lets the grid have its keys
            form = UI.Show(tree);
            tree.InitXML(Xml("tree.xml"));
            UI.Pump();
        }

        public void Dispose()
        {
            form.Close();
            form.Dispose();
        }

        /// <summary>
        /// The tests rely on the container's first child control being the Grid that receives keys,
        /// clicks and painting.
        /// </summary>
        Grid Grid { get { return (Grid)tree.Controls[0]; } }

        /// <summary>Posts a key press to the focused grid, through the application's message loop as the user's key comes.</summary>
        void Key(Keys key)
        {
            // Focus is set first so that the grid is the focused control when the posted key is
            // handled.
            Grid.Focus();
            UI.Post(Grid.Handle, 0x100, (int)key);
        }

        /// <summary>Lets the message loop run until the log holds n lines (or ten seconds passed).</summary>
        void Until(int n)
        {
            // The target count is absolute, so TG2 passes log.Count + 1. That value is read before
            // the posted key is handled, because posted keys wait for the loop to run.
            UI.PumpUntil(() => log.Count >= n);
        }

        void Click(string xy)
        {
            Point p = ToPoint(xy);
            // OnMouseDown is protected, so reflection calls it directly and synchronously, with no
            // message loop involved. The pump that follows lets any work queued by the click run.
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Grid,
                new object[] { new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0) });
            UI.Pump();
        }

        /// <summary>The grid as it paints itself.</summary>
        Bitmap Paint()
        {
            Bitmap bitmap = new Bitmap(Grid.ClientSize.Width, Grid.ClientSize.Height);
            using (Graphics g = Graphics.FromImage(bitmap))
                Grid.DoPaint(new PaintEventArgs(g, new Rectangle(Point.Empty, bitmap.Size)), Point.Empty, bitmap.Size);
            return bitmap;
        }

        [Fact]
        public void TG1_LoadsNestedRowsAndExportsThem()
        {
            Assert.Equal(2, tree.GetRootItemsCount());
            // At load only root and asm1 are open, and spares is a second root, so seven of the
            // eleven rows are visible.
            Assert.Equal("root,asm1,p1,p2,asm2,doc1,spares", tree.GetVisibleItemIDs(","));
            Assert.Equal("root,asm1,p1,p2,asm2,p3,p4,p5,doc1,spares,s1", tree.GetAllItemIds(","));
            string xml = tree.GetXml(true, true);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            Assert.Equal(11, doc.SelectNodes("//tr").Count);
            // The exported XML nests each row's tr inside its parent's. That gives p4 the path
            // root, asm2, p3, p4, and 11 rows in total.
            Assert.Equal("Bearing", doc.SelectSingleNode("/table/tr[@id='root']/tr[@id='asm2']/tr[@id='p3']/tr[@id='p4']/td").InnerText);

            // Loading the exported XML back yields the same ids and depths, with root at level 0
            // and p1 at level 2.
            tree.InitXML(xml);
            Assert.Equal("root,asm1,p1,p2,asm2,p3,p4,p5,doc1,spares,s1", tree.GetAllItemIds(","));
            Assert.Equal(2, tree.GetLevel("p1"));

            tree.InitXML(Xml("tree.xml").Replace("<table ", "<table expandall=\"true\" "));
            Assert.Equal("root,asm1,p1,p2,asm2,p3,p4,p5,doc1,spares,s1", tree.GetVisibleItemIDs(","));
        }

        [Fact]
        public void TG2_BuildsAndChangesTheTree()
        {
            tree.InsertRoot("r9", "Lab", "r9,open,1");
            tree.AddRow("r10", "Store", "r10,open,1");
            // New rows can be chained: c1 becomes r9's child, and c2 is inserted after c1 under
            // the same parent.
            tree.InsertNewChild("r9", "c1", "Scope", "c1,view,2");
            tree.InsertNewNext("c1", "c2", "Probe", "c2,view,2");
            Assert.Equal("r9,open,1", tree.GetAction("r9"));
            Assert.Equal("r10,open,1", tree.GetAction("r10"));
            Assert.Equal("c1,view,2", tree.GetAction("c1"));
            Assert.Equal("c2,view,2", tree.GetAction("c2"));
            Assert.Equal("c1,c2", tree.GetChildItemsId("r9", true, ","));
            Assert.Equal("r10", tree.GetNextId("r9"));

            tree.MoveRowUp("c2");
            Assert.Equal("c2,c1", tree.GetChildItemsId("r9", true, ","));
            tree.MoveRowDown("p1");
            Assert.Equal("p2,p1", tree.GetChildItemsId("asm1", true, ","));
            // c1 leaves r9 and is placed after p5 under asm2. It takes asm2's depth plus one,
            // which is level 2.
            tree.PasteRow("c1", "p5", true);
            Assert.Equal("asm2", tree.GetParentId("c1"));
            Assert.Equal("p3,p4,p5,c1", tree.GetChildItemsId("asm2", true, ","));
            Assert.Equal(2, tree.GetLevel("c1"));

            // Deleting a row removes its whole subtree, so p3, p4, p5 and the pasted c1 all go.
            tree.DeleteRow("asm2");
            Assert.False(tree.IsItemExists("p4"));
            Assert.Equal("asm1,doc1", tree.GetChildItemsId("root", false, ","));
            tree.DeleteRow("r10"); // another top-level row: the open root keeps its children shown
            Assert.Equal("root,asm1,p2,p1,doc1,spares,r9,c2", tree.GetVisibleItemIDs(","));

            // s1 is given an expander without any children, so opening it by key reports "open
            // s1", and the page can then fill it in.
            tree.SetRowHasChildren("s1");
            tree.OpenItem("spares");
            tree.SetSelectedRow("s1", false, true);
            Key(Keys.Add);
            Until(log.Count + 1);
            Assert.Contains("open s1", log); // the page may now load its children
        }

        [Fact]
        public void TG3_ExpandsAndCollapses()
        {
            tree.OpenItem("asm2");
            tree.CloseItem("asm1");
            // asm2 opens to show p3 and p5, while p4, p3's child, stays hidden. Closing asm1 hides
            // p1 and p2.
            Assert.Equal("root,asm1,asm2,p3,p5,doc1,spares", tree.GetVisibleItemIDs(","));
            Assert.True(tree.IsOpen("asm2"));

            tree.SetSelectedRow("asm2", false, true);
            Key(Keys.Right); // open already: stays open
            Key(Keys.Add);
            Key(Keys.Left);
            Key(Keys.Subtract); // closed already: stays closed
            Key(Keys.Right);
            // OpenItem and CloseItem above already logged two lines. Of the five keys, only Left
            // on an open asm2 and the final Right on a closed one add lines, which makes four.
            Until(4);
            Assert.Equal(new[] { "open asm2", "close asm1", "close asm2", "open asm2" }, log);
            log.Clear();

            tree.SetSelectedRow("p5", false, true);
            Key(Keys.Right); // a leaf: nothing to open
            Key(Keys.Add);
            // Up moves the selection from p5 to p3, the row above it, so the following Add opens
            // p3.
            Key(Keys.Up);
            Key(Keys.Add);
            Until(1);
            Assert.Equal(new[] { "open p3" }, log);
            Assert.Equal("root,asm2,p3", tree.GetOpenedItems(","));
            log.Clear();

            Click(tree.GetPlusMinusXY("spares"));
            Click(tree.GetLabelXY("p5"));
            // The click on spares' cross opens it. The click on p5's label reports its id, its
            // action and 3.
            Assert.Equal(new[] { "open spares", "click p5 view 3" }, log);

            tree.ExpandCategoryDelay = 10;
            // DragEventArgs carries screen coordinates, so the label point, which is in the tree's
            // coordinates, is converted before the call.
            Point over = tree.PointToScreen(ToPoint(tree.GetLabelXY("asm1")));
            typeof(Control).GetMethod("OnDragOver", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tree,
                new object[] { new DragEventArgs(null, 0, over.X, over.Y, DragDropEffects.Move, DragDropEffects.None) });
            // This waits at most 100 rounds of 20 ms for the expand delay to fire and open asm1.
            for (int i = 0; i < 100 && !tree.IsOpen("asm1"); i++)
                UI.Pump(20);
            Assert.Contains("open asm1", log);

            tree.ExpandAll();
            Assert.Equal("root,asm1,p1,p2,asm2,p3,p4,p5,doc1,spares,s1", tree.GetVisibleItemIDs(","));
            tree.CollapseAll();
            // CollapseAll closes every row, which leaves only the two roots visible and no open
            // items.
            Assert.Equal("root,spares", tree.GetVisibleItemIDs(","));
            Assert.Equal("", tree.GetOpenedItems(","));
        }

        static Point ToPoint(string xy)
        {
            string[] p = xy.Split(',');
            // Expects text "x,y", as returned by GetLabelXY and GetPlusMinusXY, and turns it into
            // a point.
            return new Point(int.Parse(p[0]), int.Parse(p[1]));
        }

        [Fact]
        public void TG4_NavigatesAndQueries()
        {
            Assert.Equal("p3", tree.GetParentId("p4"));
            Assert.Null(tree.GetParentId("root"));
            Assert.Equal("p3", tree.GetChildId("asm2"));
            Assert.Equal("p2", tree.GetNextId("p1"));
            Assert.Equal("asm2", tree.GetPrevId("doc1"));
            Assert.Equal(3, tree.GetLevel("p4"));
            Assert.Equal(-1, tree.GetLevel("nothing"));
            Assert.Equal(3, tree.GetChildItemsCount("root"));
            Assert.Equal("asm1,asm2,doc1", tree.GetChildItemsId("root", false, ","));
            Assert.Equal("p3,p4,p5", tree.GetChildItemsId("asm2", true, ","));
            Assert.Equal("p5", tree.FindRowByLabel("Gearbox"));
            Assert.Equal("Drawing set", tree.GetLabelById("doc1"));
            Assert.Equal("root,asm1", tree.GetOpenedItems(","));
            // The count is seven, the same as the number of rows visible at load.
            Assert.Equal(7, tree.GetAllExpandedItems().Count);

            // row 2 of the body: centre of the first column, and its cross one level in
            int h = tree.GetCellHeight("root", 0), y = tree.HeaderHeight + h + h / 2;
            Assert.Equal("110," + y, tree.GetLabelXY("asm1"));
            Assert.Equal("29," + y, tree.GetPlusMinusXY("asm1"));
            Assert.Equal("asm1", tree.GetRowAt(y));
            Assert.True(tree.IsVisible("asm1"));
            Assert.False(tree.IsVisible("p4"));
            tree.SetSelectedRow("p2", false, true);
            Assert.True(tree.IsSelected("p2"));
        }

        [Fact]
        public void TG5_ChecksNodes()
        {
            tree.SetChecked("asm2", true, 1);
            // SetChecked has no effect until IconCheckBox0 is set, so asm2 stays unchecked here.
            Assert.False(tree.IsChecked("asm2")); // no node checkboxes until the page gives their icons
            ((ITreeGridComIncoming)tree).IconCheckBox0 = "icons/item_chk0.gif";
            tree.SetChecked("asm2", true, 1);
            // Checking asm2 with mode 1 checks asm2 together with all its descendants.
            Assert.Equal("asm2,p3,p4,p5", tree.GetCheckedItemIds(","));
            tree.SetChecked("root", true, 2);
            tree.SetChecked("p3", false);
            Assert.True(tree.IsChecked("doc1"));
            Assert.False(tree.IsChecked("p3"));
            // With false, only root and its direct children are listed. With true from asm2, all
            // its descendants are listed, and p3, unchecked above, is left out.
            Assert.Equal("root,asm1,asm2,doc1", tree.GetCheckedItemIds(",", "root", false));
            Assert.Equal("asm2,p4,p5", tree.GetCheckedItemIds(",", "asm2", true));

            // a click on the box after p1's cross and icon flips it
            Click("85," + ToPoint(tree.GetPlusMinusXY("p1")).Y);
            Assert.True(tree.IsChecked("p1"));
        }

        [Fact]
        public void TG6_DrawsLinesIconsAndCrosses()
        {
            Bitmap folder = Icon("folder.gif"), open = Icon("folder_open.gif"), item = Icon("item.gif");
            int h = tree.GetCellHeight("root", 0);
            Point root = ToPoint(tree.GetPlusMinusXY("root")), p1 = ToPoint(tree.GetPlusMinusXY("p1"));
            // pixel x,y of the icon drawn after the cross at the given point
            Func<Point, int, int, Point> at = (cross, x, y) => new Point(cross.X + 11 + x, cross.Y - h / 2 + (h - 18) / 2 + y);
            // Painting is repeated until p1's item icon and root's folder icon have both loaded,
            // because an early paint can lack them.
            Bitmap b = PaintWhen(bitmap => bitmap.GetPixel(at(p1, 7, 5).X, at(p1, 7, 5).Y) == item.GetPixel(7, 5)
                && bitmap.GetPixel(at(root, 7, 8).X, at(root, 7, 8).Y) == folder.GetPixel(7, 8));
            Assert.Equal(folder.GetPixel(7, 8), b.GetPixel(at(root, 7, 8).X, at(root, 7, 8).Y));
            Assert.Equal(Color.FromArgb(-8355712), b.GetPixel(root.X - 4, root.Y)); // the cross's box
            // With treelines 1 the line is dotted, so roughly half of the h pixels below root's
            // cross carry the line colour.
            Assert.InRange(Line(b, root.X, p1.Y - h / 2, h), h / 2 - 1, h / 2 + 1); // dotted line down to the next root

            // a second table whose leaves take another icon
            tree.InitXML(Xml("tree.xml").Replace("treelines=\"1\"", "treelines=\"2\"").Replace("icon3=\"" + hostdata + "icons/item", "icon3=\"" + hostdata + "icons/folder"));
            tree.SetRowIcons("p1", hostdata + "icons/folder_open.gif", null);
            // This is the same icon pixel one row lower, on p2, a leaf that now takes the folder
            // icon through icon3.
            Point p2 = at(p1, 7, 5 + h);
            b = PaintWhen(bitmap => bitmap.GetPixel(at(p1, 9, 10).X, at(p1, 9, 10).Y) == open.GetPixel(9, 10) && bitmap.GetPixel(p2.X, p2.Y) == folder.GetPixel(7, 5));
            Assert.Equal(open.GetPixel(9, 10), b.GetPixel(at(p1, 9, 10).X, at(p1, 9, 10).Y));
            Assert.Equal(folder.GetPixel(7, 5), b.GetPixel(p2.X, p2.Y));
            // With treelines 2 all h pixels in the column carry the line colour, which makes the
            // line solid.
            Assert.Equal(h, Line(b, root.X, p1.Y - h / 2, h)); // solid

            tree.NoCrosses = true;
            b = Paint();
            Assert.NotEqual(Color.FromArgb(-8355712), b.GetPixel(root.X - 4, root.Y));
            // Without crosses the cross box is no longer drawn, and the icon moves 20 pixels to
            // the left.
            Assert.Equal(folder.GetPixel(7, 8), b.GetPixel(at(root, 7 - 20, 8).X, at(root, 7 - 20, 8).Y));
        }

        /// <summary>Paints until the icons have come in from the background loader (or five seconds passed).</summary>
        Bitmap PaintWhen(Func<Bitmap, bool> ready)
        {
            Bitmap b = Paint();
            // This polls at most 250 times, every 20 ms, which comes to about five seconds.
            for (int i = 0; i < 250 && !ready(b); i++)
            {
                UI.Pump(20);
                b = Paint();
            }
            return b;
        }

        static Bitmap Icon(string name)
        {
            return new Bitmap(hostdata + "icons/" + name);
        }

        /// <summary>Pixels of the tree line's colour in column x from y down.</summary>
        static int Line(Bitmap b, int x, int y, int height)
        {
            int n = 0;
            for (int i = 0; i < height; i++)
                if (b.GetPixel(x, y + i).ToArgb() == -8355712)
                    n++;
            return n;
        }
    }
}

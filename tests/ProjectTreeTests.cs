using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Aras.Client.Controls;
using Xunit;

namespace Tests
{
    /// <summary>ProjectTree (003) on hostdata/projecttree.xml, the Host's plan, driven as the page drives it.</summary>
    public class ProjectTreeTests : IDisposable
    {
        const string All = ",w1,1,2,3,w2,4,w3,5,6,";
        static readonly Color Progress = Color.FromArgb(0xff, 0x8c, 0); // the plan's progress colour, inside the bars
        readonly List<string> log = new List<string>();
        readonly ProjectTree tree = new ProjectTree();
        readonly Form form;

        public ProjectTreeTests()
        {
            tree.OnStart += delegate { log.Add("OnStart"); };
            tree.OnTaskChanged += delegate(Task t) { log.Add("OnTaskChanged " + t.GetId()); };
            tree.GridClick += delegate(string row, int col) { log.Add("GridClick " + row + " " + col); };
            tree.GridEditCell += delegate(int type, string row, int col) { log.Add("GridEditCell " + type + " " + row + " " + col); return true; };
            tree.GridMenuInit += delegate(string row, int col, IPointWrapperComIncoming p) { log.Add("GridMenuInit " + row + " " + col); return true; };
            tree.GridMenuClick += delegate(string item, string row, int col) { log.Add("GridMenuClick " + item + " " + row + " " + col); };
            // the page hands the plan as text (a path would resolve against the page's base URL)
            tree.XML = System.IO.File.ReadAllText(System.IO.Path.Combine(
                System.IO.Path.GetDirectoryName(new Uri(typeof(ProjectTreeTests).Assembly.CodeBase).LocalPath), "hostdata/projecttree.xml"));
            form = UI.Show(tree);
        }

        public void Dispose()
        {
            form.Close();
            form.Dispose();
        }

        // The layout ProjectTree builds: chart, splitter, then the tree's pane holding the TreeGridContainer.
        Control Chart { get { return tree.Controls[0]; } }
        Control Grid { get { return tree.Controls[2].Controls[0].Controls[0]; } }
        ScrollBar ChartScroll(int i) { return (ScrollBar)Chart.Controls[1].Controls[i]; } // 0 horizontal, 1 vertical

        static void Call(Control c, string method, object arg)
        {
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new[] { arg });
        }

        TreeGridContainer TreeGrid { get { return (TreeGridContainer)tree.Controls[2].Controls[0]; } }

        /// <summary>A left click as the user's arrives: posted through the application's message loop.</summary>
        static void Click(Control c, Point p)
        {
            foreach (int msg in new[] { 0x201, 0x202 }) // button down (wParam: left held), up
                UI.Post(c.Handle, msg, 0x202 - msg, p.Y << 16 | p.X);
        }

        /// <summary>The bounds of a bitmap's pixels in a colour, empty when there are none.</summary>
        static Rectangle Find(Bitmap b, Color c)
        {
            BitmapData data = b.LockBits(new Rectangle(Point.Empty, b.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            int[] p = new int[b.Width * b.Height];
            Marshal.Copy(data.Scan0, p, 0, p.Length);
            b.UnlockBits(data);
            Rectangle r = Rectangle.Empty;
            for (int i = 0; i < p.Length; i++)
                if (p[i] == c.ToArgb())
                    r = r.IsEmpty ? new Rectangle(i % b.Width, i / b.Width, 1, 1) : Rectangle.Union(r, new Rectangle(i % b.Width, i / b.Width, 1, 1));
            return r;
        }

        /// <summary>Whether the screen comes to show the bars' progress where `ok` wants it, in the chart's bar area (10 s at most).</summary>
        bool Shows(Func<Rectangle, bool> ok)
        {
            Control bars = Chart.Controls[1].Controls[2];
            return UI.PumpUntil(() =>
            {
                using (Bitmap shot = new Bitmap(bars.Width, bars.Height))
                {
                    using (Graphics g = Graphics.FromImage(shot))
                        g.CopyFromScreen(bars.PointToScreen(Point.Empty), Point.Empty, shot.Size);
                    return ok(Find(shot, Progress));
                }
            });
        }

        int RowsHeight()
        {
            int h = 0;
            foreach (Row r in TreeGrid.GetAllExpandedItems()) h += r.Height;
            return h;
        }

        Task TaskAt(int wbs, int i)
        {
            return (Task)((Wbs)tree.GetProject().GetAllWbs()[wbs]).GetTasks()[i];
        }

        [Fact]
        public void P1_LoadsThePlanAndShowsGridBesideChart()
        {
            Assert.Equal(new[] { "OnStart" }, log);
            Assert.Equal(All, tree.GetVisibleItemsIds());
            Assert.Equal(2, tree.GetProject().GetAllWbs().Count);
            Assert.True(Grid.Parent.Parent.Right <= Chart.Left);
            // the chart spans the plan with 2 days each side (01/03 to 01/18) at 20 px a day, and the grid's rows
            Assert.Equal(15 * 20, ChartScroll(0).Maximum);
            Assert.Equal(9, TreeGrid.GetAllExpandedItems().Count);
            Assert.Equal(RowsHeight(), ChartScroll(1).Maximum);

            // The page loads a plan with a task directly under the project, in no WBS: it is left out, the rest shows.
            tree.Load(tree.XML.Replace("<wbs id=\"w1\">",
                "<task id=\"0\"><label>Kickoff</label><start-date>01/05/26</start-date><end-date>01/05/26</end-date></task><wbs id=\"w1\">"));
            Assert.Equal(All, tree.GetVisibleItemsIds());
            Assert.Equal(2, tree.GetProject().GetAllWbs().Count);
            Assert.True(Shows(r => r.Right > 150)); // task 5's progress, 11 days in
        }

        [Fact]
        public void P2_SetDeltaChangesTheScale()
        {
            Assert.True(Shows(r => r.Right > 150)); // by day, task 5 is 11 days in
            tree.SetDelta("week");
            Assert.Equal(Times_Fields.WEEK, TaskAt(0, 0).GetDelta());
            Assert.Equal((int)((11 + 2 * 14) * 40f / 14), ChartScroll(0).Maximum); // 2 weeks in 40 px, 14 days padding each side
            Assert.True(Shows(r => !r.IsEmpty && r.Right <= ChartScroll(0).Maximum)); // the bars on the header's scale
            tree.SetDelta("year");
            Assert.Equal(Times_Fields.YEAR, TaskAt(0, 0).GetDelta());
            tree.SetDelta("fortnight"); // unknown: day
            Assert.Equal(15 * 20, ChartScroll(0).Maximum);
        }

        [Fact]
        public void P3_CollapseAndExpandAllTheChartFollows()
        {
            int all = ChartScroll(1).Maximum;
            Assert.True(Shows(r => r.Bottom > all / 2)); // task 5's row
            tree.CollapseAll();
            UI.Pump();
            Assert.Equal(",w1,w2,", tree.GetVisibleItemsIds());
            Assert.Equal(RowsHeight(), ChartScroll(1).Maximum);
            Assert.True(ChartScroll(1).Maximum < all);
            Assert.True(Shows(r => r.IsEmpty)); // beside the two WBS rows, no task's bar
            tree.ExpandAll();
            UI.Pump();
            Assert.Equal(All, tree.GetVisibleItemsIds());
            Assert.Equal(all, ChartScroll(1).Maximum);
            Assert.True(Shows(r => r.Bottom > all / 2));
        }

        [Fact]
        public void P4_ChartAndGridScrollTogether()
        {
            int h = TreeGrid.GetAllExpandedItems()[0].Height;
            Assert.True(Shows(r => r.Top < 2 * h)); // task 1, second row
            string[] xy = TreeGrid.GetPlusMinusXY("w1").Split(',');
            Point cross = new Point(int.Parse(xy[0]), int.Parse(xy[1]));
            Click(Grid, cross); // the user closes Design: its tasks' bars go with their rows
            Assert.True(Shows(r => r.Top >= 2 * h));
            Click(Grid, cross); // and opens it again
            Assert.True(Shows(r => r.Top < 2 * h));
            form.ClientSize = new Size(800, 150);
            UI.Pump();
            Assert.True(ChartScroll(1).Visible);
            ChartScroll(1).Value = 50;
            UI.Pump();
            Assert.Equal(-50, ((ScrollableControl)Grid).AutoScrollPosition.Y);
            ChartScroll(1).Value = 0;
            Call(Grid, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 100, 100, -120));
            UI.Pump();
            Assert.NotEqual(0, ((ScrollableControl)Grid).AutoScrollPosition.Y);
            Assert.Equal(-((ScrollableControl)Grid).AutoScrollPosition.Y, ChartScroll(1).Value);
            ChartScroll(1).Value = 0;
            UI.Pump();
            ScrollBar bar = (ScrollBar)typeof(ScrollableControl).GetField("vscrollbar", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Grid);
            Click(bar, new Point(bar.Width / 2, bar.Height - bar.Width - 2)); // the grid's own track, below its thumb: a page down
            UI.Pump();
            Assert.NotEqual(0, ((ScrollableControl)Grid).AutoScrollPosition.Y);
            Assert.Equal(-((ScrollableControl)Grid).AutoScrollPosition.Y, ChartScroll(1).Value);
            // The chart's own track to the end, with its horizontal bar shown: the grid, widened to show none, stops short,
            // and task 4's bar (the only progress in view) stays beside its row, the sixth.
            tree.Controls[2].Width = 430;
            form.ClientSize = new Size(670, 150);
            ChartScroll(1).Value = 0;
            UI.Pump();
            Assert.True(ChartScroll(0).Visible);
            for (int i = 0; i < 5; i++)
                Click(ChartScroll(1), new Point(ChartScroll(1).Width / 2, ChartScroll(1).Height - ChartScroll(1).Width - 2));
            UI.Pump();
            int row = TreeGrid.HeaderHeight + 5 * h + ((ScrollableControl)Grid).AutoScrollPosition.Y + Grid.PointToScreen(Point.Empty).Y - Chart.Controls[1].Controls[2].PointToScreen(Point.Empty).Y;
            Assert.True(Shows(r => r.Top > row && r.Bottom < row + h));
        }

        [Fact]
        public void P5_GridEventsReachTheHost()
        {
            int y = TreeGrid.HeaderHeight + TreeGrid.GetAllExpandedItems()[0].Height * 3 / 2; // row "1"
            for (int i = 0; i < 2; i++) // the first click selects, the second edits
            {
                Call(Grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 100, y, 0));
                Call(Grid, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 100, y, 0));
                UI.Pump(600);
            }
            Call(Grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 100, y, 0));
            UI.Pump();
            ContextMenuStrip menu = (ContextMenuStrip)Grid.GetType().GetField("contextMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Grid);
            Assert.True(menu.Visible);
            menu.Items["Open"].PerformClick();
            menu.Close();
            UI.Pump();
            Assert.Contains("GridClick 1 0", log);
            Assert.Contains("GridEditCell 0 1 0", log); // the second click starts the editor, allowed by the host
            Assert.Equal(new[] { "GridMenuInit 1 0", "GridMenuClick Open 1 0" }, log.GetRange(log.Count - 2, 2));
        }

        [Fact]
        public void P6_PrintsGridAndChartOverPages()
        {
            form.ClientSize = new Size(500, 150);
            UI.Pump();
            bool grid, arrow;
            string bars = Print(out grid, out arrow);
            Assert.True(grid && bars != "" && arrow);
            ChartScroll(0).Value = 40; // the user scrolls the chart: the printout stays
            ChartScroll(1).Value = 85;
            UI.Pump();
            Assert.Equal(bars, Print(out grid, out arrow));
        }

        /// <summary>Prints through a preview: the bounds of the bars' progress on each page, whether the grid's text (black left
        /// of the splitter's dark line) and the arrows (dependency colour) are printed.</summary>
        string Print(out bool grid, out bool arrow)
        {
            Aras.Printing.PageSettings settings = new Aras.Printing.PageSettings();
            settings.PaperSize = new PaperSize("A4", 827, 1169); // whatever the print queue's default (Mono needs a CUPS queue even to preview)
            PrintDocument doc = tree.GetPrintDocument(settings);
            PreviewPrintController preview = new PreviewPrintController();
            doc.PrintController = preview;
            doc.Print();
            string bars = "";
            grid = arrow = false;
            foreach (PreviewPageInfo info in preview.GetPreviewPageInfo())
                using (Bitmap page = new Bitmap(info.Image))
                {
                    Rectangle text = Find(page, Color.Black), bar = Find(page, Progress);
                    grid |= !text.IsEmpty && text.Left < Find(page, Color.FromArgb(0x62, 0x7f, 0x8f)).Left;
                    arrow |= !Find(page, Color.Red).IsEmpty;
                    bars += bar.IsEmpty ? "" : bar + " ";
                }
            return bars;
        }

        [Fact]
        public void P7_PlanModel()
        {
            Project project = tree.GetProject();
            Task t1 = TaskAt(0, 0), t2 = TaskAt(0, 1), t4 = TaskAt(1, 0);
            Wbs w3 = (Wbs)((Wbs)project.GetAllWbs()[1]).GetSubWbs()[0];
            Assert.Equal(new DateTime(2026, 1, 5), project.GetMinDate());
            Assert.Equal(new DateTime(2026, 1, 16), project.GetMaxDate());
            Assert.Equal("Requirements", t1.GetName());
            Assert.Equal(new DateTime(2026, 1, 7), t1.GetEndDate());
            Assert.Equal(2, t1.GetDuration());
            Assert.Equal(100, t1.GetPercent());
            Assert.Equal("1", t2.GetPredecessor());
            Assert.Equal("Specification [01/08/26 - 01/09/26]", t2.GetDisplayName());
            Assert.True(tree.IsWbsVisible(tree.GetVisibleItemsIds(), w3));
            Assert.True(tree.IsTaskVisible(tree.GetVisibleItemsIds(), t4));

            ITaskComIncoming com = t2;
            IDependencyComIncoming dep = com.AddDependency(t1);
            dep.SetThickness(2);
            Assert.Equal(2, com.GetDependency(0).GetThickness());
            Assert.Same(t2, ((ITaskComIncoming)t1).GetTask(2));
            Assert.Same(t1, ((ITaskComIncoming)t1).GetTask(1));
            Assert.Null(((ITaskComIncoming)t1).GetTask(4));

            t4.SetStartDate(new DateTime(2026, 1, 14));
            Assert.Equal(1, t4.GetDuration());
            Assert.Equal("OnTaskChanged 4", log[log.Count - 1]);

            // At month scale, a start past the end moves the end (an end before the start, the start) by the duration in days.
            tree.Load(tree.XML.Replace("<delta>day</delta>", "<delta>month</delta>"));
            t1 = TaskAt(0, 0);
            t2 = TaskAt(0, 1);
            t1.SetStartDate(new DateTime(2026, 1, 10));
            Assert.Equal(new DateTime(2026, 1, 12), t1.GetEndDate());
            t2.SetEndDate(new DateTime(2026, 1, 6));
            Assert.Equal(new DateTime(2026, 1, 5), t2.GetStartDate());
        }
    }
}

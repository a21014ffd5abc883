/*
 * Tests a tab bar control by driving it the way a hosting page would, through its scripting
 * methods and through mouse clicks posted as window messages. Each test builds a fresh bar holding
 * tabs a to d with the Tabbar helper. The bar's start and click notifications go into the shared
 * events list, which tests clear and then compare against the exact sequence of reports they
 * expect. Painting is checked by rendering the control into a bitmap and counting exact colour
 * matches inside one tab's rectangle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Aras.Client.Controls;
using Xunit;

namespace Tests
{
    public class TabbarTests
    {
        /// <summary>
        /// xUnit constructs a new TabbarTests for every test, so each test starts with an empty
        /// list and sees only the events raised by its own bar.
        /// </summary>
        readonly List<string> events = new List<string>();

        /// <summary>A shown tab bar as the page makes it: events joined, then tabs a..d added.</summary>
        SimpleTabbar Tabbar(out Form form)
        {
            // Both handlers are attached before the bar is shown and given tabs, so any start
            // notification raised during that setup lands first in events, which T2 relies on.
            SimpleTabbar tabbar = new SimpleTabbar();
            tabbar.OnStart += delegate { events.Add("start"); };
            tabbar.OnClick += delegate(string tabId) { events.Add(tabId); };
            form = UI.Show(tabbar);
            tabbar.AddTab("a", "Alpha");
            tabbar.AddTab("b", "Beta");
            tabbar.AddTab("c", "Gamma");
            tabbar.AddTab("d", "Delta");
            UI.Pump();
            return tabbar;
        }

        /// <summary>Counts the pixels of a colour inside a tab's rectangle as painted.</summary>
        static int Pixels(SimpleTabbar tabbar, int index, Color color)
        {
            int count = 0;
            // The bitmap is the size of the whole control, and GetTabRect's coordinates are used
            // directly as bitmap coordinates.
            using (Bitmap bitmap = new Bitmap(tabbar.Width, tabbar.Height))
            {
                tabbar.DrawToBitmap(bitmap, new Rectangle(Point.Empty, tabbar.Size));
                Rectangle rect = tabbar.GetTabRect(index);
                // Only exact ARGB matches are counted, so any blended edge pixel of a caption does
                // not count toward the result.
                for (int x = rect.Left; x < rect.Right; x++)
                    for (int y = rect.Top; y < rect.Bottom; y++)
                        if (bitmap.GetPixel(x, y).ToArgb() == color.ToArgb())
                            count++;
            }
            return count;
        }

        /// <summary>A user's click on a tab, posted to the message loop as a real click comes.</summary>
        static void Click(SimpleTabbar tabbar, int index)
        {
            Rectangle rect = tabbar.GetTabRect(index);
            // Both halves of the click are posted before pumping, so the bar handles them in
            // order, the way a real click arrives.
            foreach (int message in new[] { 0x201, 0x202 }) // WM_LBUTTONDOWN, WM_LBUTTONUP
                UI.Post(tabbar.Handle, message, 1, (rect.Y + rect.Height / 2) << 16 | (rect.X + rect.Width / 2));
            UI.Pump();
        }

        [Fact]
        public void T1_AddRemoveAndClear()
        {
            Form form;
            SimpleTabbar tabbar = Tabbar(out form);
            using (form)
            {
                Assert.Equal("a,b,c,d", tabbar.GetTabOrder(null));
                tabbar.SetTabVisible("c", false);
                tabbar.SetTabVisible("d", false);
                // Beta and Delta are removed by their labels and c by its id, and all three are
                // hidden at the time.
                tabbar.RemoveTabByLabel("Beta");
                tabbar.RemoveTab("c");
                tabbar.RemoveTabByLabel("Delta");
                tabbar.SetTabVisible("c", true);
                tabbar.SetTabVisible("d", true);
                Assert.Equal("a", tabbar.GetTabOrder(null)); // removed while hidden, they stay gone
                tabbar.SetTabVisible("a", false);
                // Clear runs while a is hidden. The re-added a then appears only once, so the
                // hidden a did not come back alongside it.
                tabbar.Clear();
                Assert.Equal("", tabbar.GetTabOrder(null));
                tabbar.AddTab("a", "Alpha");
                tabbar.SetTabVisible("a", true);
                Assert.Equal("a", tabbar.GetTabOrder(null));
            }
        }

        [Fact]
        public void T2_SelectAndReport()
        {
            Form form;
            SimpleTabbar tabbar = Tabbar(out form);
            using (form)
            {
                // The start event is raised while the bar is being set up and before any
                // selection, so it is cleared away before the click reports are counted.
                Assert.Equal("start", events[0]);
                events.Clear();
                tabbar.SelectTab("c");
                Assert.Equal("c", tabbar.GetSelectedTab());
                // Selecting the tab that is already selected still reports it, which gives the two
                // "c" entries.
                tabbar.SelectTab("c");
                Assert.Equal(new[] { "c", "c" }, events);

                Click(tabbar, 3);
                Assert.Equal("d", tabbar.GetSelectedTab());
                Assert.Equal(new[] { "c", "c", "d" }, events);

                // A disabled tab refuses selection from script and from the mouse, and nothing is reported.
                tabbar.SetTabEnabled("b", false);
                tabbar.SelectTab("b");
                // Index 1 is b, so this posted click lands on the disabled tab.
                Click(tabbar, 1);
                Assert.Equal("d", tabbar.GetSelectedTab());
                Assert.Equal(new[] { "c", "c", "d" }, events);
            }
        }

        [Fact]
        public void T3_DisabledCaptionIsGrey()
        {
            Form form;
            SimpleTabbar tabbar = Tabbar(out form);
            using (form)
            {
                // ControlDark appears only once the caption is disabled, and ControlText appears
                // only while it is enabled, so each state is checked both ways.
                Assert.Equal(0, Pixels(tabbar, 1, SystemColors.ControlDark));
                Assert.NotEqual(0, Pixels(tabbar, 1, SystemColors.ControlText));
                tabbar.SetTabEnabled("b", false);
                Assert.NotEqual(0, Pixels(tabbar, 1, SystemColors.ControlDark));
                Assert.Equal(0, Pixels(tabbar, 1, SystemColors.ControlText));
                tabbar.SetTabEnabled("b", true);
                Assert.NotEqual(0, Pixels(tabbar, 1, SystemColors.ControlText));
            }
        }

        [Fact]
        public void T4_HideAndShow()
        {
            Form form;
            SimpleTabbar tabbar = Tabbar(out form);
            using (form)
            {
                tabbar.SetTabVisible("b", false);
                Assert.Equal("a,c,d", tabbar.GetTabOrder(null));
                // A hidden tab's label is not returned, so the lookup gives null.
                Assert.Null(tabbar.GetTabLabel("b"));
                tabbar.SetTabVisible("b", true);
                Assert.Equal("a,b,c,d", tabbar.GetTabOrder(null));
                // Two hidden tabs come back where they stood, whichever was hidden first.
                tabbar.SetTabVisible("b", false);
                tabbar.SetTabVisible("c", false);
                tabbar.SetTabVisible("b", true);
                tabbar.SetTabVisible("c", true);
                Assert.Equal("a,b,c,d", tabbar.GetTabOrder(null));
                tabbar.SetTabVisible("c", false);
                tabbar.SetTabVisible("b", false);
                tabbar.SetTabVisible("c", true);
                tabbar.SetTabVisible("b", true);
                Assert.Equal("a,b,c,d", tabbar.GetTabOrder(null));
                // Hiding and showing a tab before the selected one keeps the selection, and reports none.
                tabbar.SelectTab("c");
                events.Clear();
                tabbar.SetTabVisible("a", false);
                Assert.Equal("c", tabbar.GetSelectedTab());
                tabbar.SetTabVisible("a", true);
                Assert.Equal("c", tabbar.GetSelectedTab());
                Assert.Empty(events);
            }
        }

        [Fact]
        public void T5_Query()
        {
            Form form;
            SimpleTabbar tabbar = Tabbar(out form);
            using (form)
            {
                Assert.Equal("c", tabbar.GetTabId("Gamma"));
                Assert.Equal("Gamma", tabbar.GetTabLabel("c"));
                Assert.Null(tabbar.GetTabId("Nothing"));
                // The separator is used as given, spaces included, while a null separator gives
                // plain commas.
                Assert.Equal("a | b | c | d", tabbar.GetTabOrder(" | "));
            }
        }

        [Fact]
        public void T6_Reorder()
        {
            Form form;
            SimpleTabbar tabbar = Tabbar(out form);
            using (form)
            {
                tabbar.SelectTab("c");
                events.Clear();
                // a is taken out, leaving b,c,d, and then inserted at index 2, which gives
                // b,c,a,d.
                tabbar.MoveTab("a", 2);
                Assert.Equal("b,c,a,d", tabbar.GetTabOrder(null));
                tabbar.MoveTab("d", 0);
                Assert.Equal("d,b,c,a", tabbar.GetTabOrder(null));
                // An index of −1 sends d to the end: d,b,c,a becomes b,c,a,d.
                tabbar.MoveTab("d", -1);
                Assert.Equal("b,c,a,d", tabbar.GetTabOrder(null));
                tabbar.SetTabOrder("d;c;b;a", ";");
                Assert.Equal("d,c,b,a", tabbar.GetTabOrder(null));
                // Starting from d,c,b,a, the labelled tabs a and c come first in the order given,
                // and the remaining d and b keep their relative order, which gives a,c,d,b.
                tabbar.SetTabOrderByLabel("Alpha,Gamma");
                Assert.Equal("a,c,d,b", tabbar.GetTabOrder(null));
                Assert.Equal("c", tabbar.GetSelectedTab());
                Assert.Empty(events); // reordering is no selection
            }
        }
    }
}

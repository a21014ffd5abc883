/*
 * Tests MainMenu loaded from hostdata/menu.xml on a shown form, with every menu event recorded in
 * log as "Event id". Each test checks one area: which bar is shown, lookup and reading through the
 * container interfaces, adding and deleting items, changing labels, visibility, enabled and check
 * state, event order for clicks and ClickAtPath, and the coordinates GetButtonXY reports. Dispose
 * hides open drop-downs before closing the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Aras.Client.Controls;
using Xunit;

namespace Tests
{
    /// <summary>MainMenu (005) on hostdata/menu.xml, the Host's menu file, driven as the page drives it.</summary>
    public class MenuTests : IDisposable
    {
        readonly List<string> log = new List<string>();
        readonly Aras.Client.Controls.MainMenu menu = new Aras.Client.Controls.MainMenu();
        readonly Form form;

        public MenuTests()
        {
            menu.Onload += delegate { log.Add("Onload"); };
            menu.OnShow += delegate { log.Add("OnShow"); };
            menu.OnSelect += delegate(IMenuElementBaseComIncoming me) { log.Add("OnSelect " + me.GetId()); };
            menu.OnCheck += delegate(IMenuElementBaseComIncoming me) { log.Add("OnCheck " + me.GetId()); };
            // Set after the handlers are attached so the Onload raised by loading is logged; M1
            // expects it to be the only entry.
            menu.XML = "hostdata/menu.xml";
            form = UI.Show(menu);
        }

        public void Dispose()
        {
            // Each item of the main bar is cast to ToolStripDropDownItem by the foreach.
            foreach (ToolStripDropDownItem item in ((ToolStrip)menu.findObject("main")).Items)
                item.HideDropDown(); // Mono leaves them open past the form's end
            form.Close();
            form.Dispose();
        }

        /// <summary>
        /// findObject returns object, so callers get the container interface here.
        /// </summary>
        IMenuContainerComIncoming Container(string id)
        {
            return (IMenuContainerComIncoming)menu.findObject(id);
        }

        [Fact]
        public void M1_LoadsBarsAndShowsTheDefault()
        {
            Assert.Equal(new[] { "Onload" }, log);
            Control main = (Control)menu.findObject("main"), alt = (Control)menu.findObject("alt");
            Assert.True(main.Visible);
            // Only the shown bar is parented; the other is kept out of the control tree.
            Assert.Null(alt.Parent);
            Assert.Equal(Color.FromArgb(0xe8, 0xee, 0xf8), menu.BackColor);
            Assert.Equal(3, menu.Controls.Count); // top and bottom border around the bar's panel
            Assert.False(((ToolStripItem)menu.FindItem("hidden")).Available);
            Assert.True(((IMenuCheckedElementComIncoming)menu.FindItem("autosave")).GetCheck());
            Assert.False(((ToolStripItem)menu.FindItem("undo")).Enabled);
            Assert.IsType<MenuSeparator>(Container("file").GetItemAt(2));
        }

        [Fact]
        public void M2_ShowMenuBar()
        {
            menu.ShowMenuBar("alt");
            UI.Pump();
            Assert.True(((Control)menu.findObject("alt")).Visible);
            Assert.Null(((Control)menu.findObject("main")).Parent);
        }

        [Fact]
        public void M3_FindAndRead()
        {
            IMenuContainerComIncoming bar = Container("main"), file = Container("file");
            Assert.Equal(4, bar.GetItemsCount());
            Assert.Same(menu.FindMenu("edit"), bar.GetItemAt(1));
            Assert.Same(menu.FindItem("help"), bar.FindItem("help"));
            Assert.Same(menu.FindMenu("edit"), bar.FindItemName("Edit"));
            Assert.True(bar.IsMenubar());
            Assert.Same(bar, file.GetParentItem());
            Assert.True(file.IsMenu());
            Assert.False(((IMenuElement)menu.FindItem("help")).IsMenu());
            Assert.True(((IMenuElement)menu.FindItem("help")).IsItem());
            // File holds five entries: a separator at index 2 and autosave at 3.
            Assert.Equal(5, file.GetItemsCount());
            Assert.Equal("autosave", file.GetItemAt(3).GetId());
            Assert.Same(menu.FindMenu("recent"), file.FindItem("recent"));
            Assert.Same(menu.FindMenu("recent"), file.FindItemName("Recent"));
            Assert.Same(menu.FindItem("recent1"), Container("recent").FindItemName("plan.xml"));
            Assert.Same(menu.FindMenu("recent"), menu.FindItem("recent1").GetParentItem());
            Assert.True(((IMenuContainerComIncoming)menu.FindMenu("recent")).IsMenu());
        }

        [Fact]
        public void M4_ChangeStructure()
        {
            IMenuContainerComIncoming bar = Container("main"), file = Container("file"), recent = Container("recent");
            bar.AddItem("New", "new", true);
            bar.AddSubmenu("View", "view", true);
            // Four items plus New and View.
            Assert.Equal(6, bar.GetItemsCount());
            bar.DeleteItem("new");
            // The last index removes View, leaving the original four.
            bar.DeleteItemAt(bar.GetItemsCount() - 1);
            Assert.Equal(4, bar.GetItemsCount());
            Assert.Null(bar.FindItem("new"));
            // A deleted id answers like an unknown one, with an empty string.
            Assert.Equal("", menu.GetButtonXY("new")); // deleted, as an unknown id
            Assert.Equal("", menu.GetButtonXY("view"));
            // A separator on the bar itself is refused with MenuException.
            Assert.Throws<MenuException>(() => bar.AddSeparatorItem());

            file.AddSeparatorItem(0);
            file.AddCheckItem("Wrap", "wrap", true, true, 1);
            file.AddSubmenu("More", "more", true);
            Assert.Equal("wrap", file.GetItemAt(1).GetId());
            Assert.Same(menu.FindMenu("more"), file.FindItem("more"));
            file.DeleteItem("-");
            file.DeleteItem("wrap");
            file.DeleteItemAt(0);
            // 5 entries, plus a separator, Wrap and More, makes 8; removing one separator, Wrap
            // and the first entry gives 5 with More last.
            Assert.Equal(5, file.GetItemsCount());
            Assert.Equal("more", file.GetItemAt(4).GetId());

            recent.AddItem("First", "first", true, 0);
            recent.AddSeparatorItem();
            Assert.Equal("first", recent.GetItemAt(0).GetId());
            // Recent held two items; First and a separator make four.
            Assert.Equal(4, recent.GetItemsCount());
            recent.DeleteItem("first");
            Assert.Equal("recent1", recent.GetItemAt(0).GetId());
        }

        [Fact]
        public void M5_ChangeState()
        {
            IMenuContainerComIncoming help = (IMenuContainerComIncoming)menu.FindItem("help");
            help.SetLabel("Hilfe");
            help.SetVisible(false);
            Assert.Equal("Hilfe", help.GetItemName());
            Assert.False(help.IsVisible());
            ((IMenuElement)menu.FindItem("copy")).SetEnabled(false);
            Assert.False(((ToolStripItem)menu.FindItem("copy")).Enabled);
            IMenuCheckedElementComIncoming grid = (IMenuCheckedElementComIncoming)menu.FindItem("grid");
            grid.SetState(true);
            Assert.True(grid.GetCheck());
            menu.ClickAtPath("edit->copy");
            // Copy was disabled above, so clicking it through the path raises no OnSelect.
            Assert.DoesNotContain("OnSelect copy", log);
        }

        [Fact]
        public void M6_ReportsChoices()
        {
            ((ToolStripMenuItem)menu.FindMenu("file")).ShowDropDown();
            ((ToolStripItem)menu.FindItem("autosave")).PerformClick();
            ((ToolStripItem)menu.FindItem("help")).PerformClick();
            UI.Pump();
            // Opening File raises OnShow; clicking a check item raises OnSelect before OnCheck and
            // turns autosave from checked to unchecked.
            Assert.Equal(new[] { "Onload", "OnShow", "OnSelect autosave", "OnCheck autosave", "OnSelect help" }, log);
            Assert.False(((IMenuCheckedElementComIncoming)menu.FindItem("autosave")).GetCheck());
        }

        [Fact]
        public void M7_ClickAtPath()
        {
            menu.ClickAtPath("file->recent->recent1");
            menu.ClickAtPath("edit->undo");
            UI.Pump();
            // Each opened submenu logs OnShow (file, recent, then edit); undo is disabled, so only
            // recent1 is selected.
            Assert.Equal(new[] { "Onload", "OnShow", "OnShow", "OnSelect recent1", "OnShow" }, log);
        }

        [Fact]
        public void M8_GetButtonXY()
        {
            // Opens File so that "save", inside its drop-down, has bounds on screen.
            menu.ClickAtPath("file");
            UI.Pump();
            foreach (string id in new[] { "main", "help", "file", "save" })
            {
                // GetButtonXY answers "x,y" in the menu's client coordinates; mapped through the
                // screen into the owner's client coordinates, it must hit the element's centre.
                string[] xy = menu.GetButtonXY(id).Split(',');
                Point screen = menu.PointToScreen(new Point(int.Parse(xy[0]), int.Parse(xy[1])));
                object element = menu.findObject(id);
                // A control's own client rectangle, or for a ToolStripItem its bounds within the
                // owning strip.
                Rectangle bounds = element is Control ? ((Control)element).ClientRectangle : ((ToolStripItem)element).Bounds;
                Control owner = element is Control ? (Control)element : ((ToolStripItem)element).Owner;
                Point centre = new Point((bounds.Left + bounds.Right) / 2, (bounds.Top + bounds.Bottom) / 2);
                Assert.Equal(centre, owner.PointToClient(screen));
            }
        }
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Security.Permissions;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Runtime.InteropServices;

namespace Aras.Client.Controls
{
	/// <summary>
    /// Implments simple tabbar control. Appearance is based on VS2005 styling.
    /// Tabs are derived from System.WinForms.Control, so almost all control
    /// properties apply to tabs.
	/// </summary>
    [ComVisible(true), Guid("53A1C69B-D424-461a-AC81-3A294B3EEE7A")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(ISimpleTabbarComEvents))]
    public class SimpleTabbar : TabControl, ISimpleTabbarComIncoming
    {
        public SimpleTabbar()
        {
            Application.EnableVisualStyles();
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            
            hiddenTabs = new Hashtable();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Set here rather than in the constructor, so the menu font is applied each time the
            // handle is created.
            Font = SystemFonts.MenuFont;
            // Raised on handle creation, so a recreated handle raises it again.
            if (OnStart != null)
                OnStart();
        }

        /// <summary>
        /// Page Cancelling event handler. Disables selection of disabled pages.
        /// </summary>
        protected override void OnSelecting(TabControlCancelEventArgs e)
        {
            if (e.TabPage != null)
                if (e.TabPage.Enabled == false)
                    e.Cancel = true;
            // After Cancel is set: Mono's OnSelecting raises Selected unless the event is cancelled.
            base.OnSelecting(e);
        }


        /// <summary>
        /// OnSelected event handler. Auto-selects first available page if current page is disabled.
        /// Fires Click event.
        /// </summary>
        protected override void OnSelected(TabControlEventArgs e)
        {
            base.OnSelected(e);
            if (e.TabPage != null)
                if (e.TabPage.Enabled == false)
                {
                    // A disabled page that still ends up selected hands selection to its right
                    // neighbour. Failing that, it goes to the left one. With a single disabled
                    // tab, it stays selected.
                    if (TabPages.Count > e.TabPageIndex + 1)
                        SelectedIndex = e.TabPageIndex + 1;
                    else
                        if (e.TabPageIndex > 0)
                            SelectedIndex = e.TabPageIndex - 1;
                }

            // Every selection, including one redirected above, is reported to COM clients by tab
            // id.
            if (e.TabPage != null)
                FireTabSelected(e.TabPage.Name);
        }

        /// <summary>
        /// Takes care of focusing tab control.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (MouseButtons.Left == e.Button)
                if (!Focused) Focus();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            Invalidate();
        }


        /// <summary>
        /// Converts raw click event into Tab Selected event.
        /// </summary>
        private void FireTabSelected(string tabId)
        {
            // The event stays null when no COM client has connected, so nothing is raised.
            if (OnClick != null)
            {
                // The assert allows the COM event sink, which is unmanaged code, to be called
                // under partial trust.
                SecurityPermission sp = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
                sp.Assert();
                OnClick(tabId);
            }
        }

        void PaintTransparentBackground(Graphics g, Rectangle clipRect)
        {
            if (Parent != null)
            {
                // The parent is painted shifted by this control's location, so its pixels line up
                // behind this control. The Graphics state and the rectangle are restored in
                // finally even if the parent's paint throws.
                clipRect.Offset(Location);
                PaintEventArgs pe = new PaintEventArgs(g, clipRect);
                GraphicsState state = g.Save();
                g.SmoothingMode = SmoothingMode.HighSpeed;
                try
                {
                    g.TranslateTransform(-Location.X, -Location.Y);
                    InvokePaintBackground(Parent, pe);
                    InvokePaint(Parent, pe);
                }
                finally
                {
                    g.Restore(state);
                    clipRect.Offset(-Location.X, -Location.Y);
                }
            }
            else
            {
                // With no parent there is nothing to show through, so a plain vertical gradient
                // stands in for the background.
                LinearGradientBrush backBrush = new LinearGradientBrush(Bounds,
                     SystemColors.ControlLightLight, SystemColors.ControlLight,
                     LinearGradientMode.Vertical);
                g.FillRectangle(backBrush, Bounds);
                backBrush.Dispose();
            }
        }

        /* Override inherited OnPaint() method since we aren't doing normal painting. */
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            PaintTransparentBackground(e.Graphics, ClientRectangle);

            if (TabCount > 0)
            {
                for (int i = 0; i < TabCount; ++i)
                {
                    PaintTab(e, i);
                }
            }

            /* For tab area border use TabPages' Bounds, not TabControl */
            if (TabCount > 0)
            {
                // The border uses the selected page's bounds when one exists, or else the first
                // page's. It is grown by 1 pixel so it sits outside the page content.
                Rectangle TabPagesArea = TabPages[0].Bounds;
                if (SelectedTab != null)
                    TabPagesArea = SelectedTab.Bounds;

                TabPagesArea.Inflate(1, 1);
                ControlPaint.DrawBorder(e.Graphics, TabPagesArea,
                    ProfessionalColors.ToolStripBorder,
                    ButtonBorderStyle.Solid);
            }

            /*Make tabs look connected to the tab area. */
            if (SelectedIndex != -1 && TabPages.Count > SelectedIndex)
            {
                Rectangle tabRect = GetTabRect(SelectedIndex);
                // A line drawn in the page background colour just under the selected tab hides the
                // border there, so the tab looks joined to the page.
                e.Graphics.DrawLine(SystemPens.ControlLightLight,
                  tabRect.Left, tabRect.Bottom + 1, tabRect.Right, tabRect.Bottom + 1);
            }
        }

        public void SelectTab(string tabId)
        {
            TabPage tabPage = GetTab(tabId);
            if (tabPage != null)
            {
                // The base SelectTab raises the Selected event, and OnSelected reports that. A tab
                // already selected raises no Selected event, so it is reported here. An unknown id is
                // ignored.
                if (tabPage == SelectedTab)
                    FireTabSelected(tabId);
                else
                    base.SelectTab(tabPage);
            }
        }

        /// <summary>
        /// Does all drawing needed for a tab.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="index"></param>
        private void PaintTab(PaintEventArgs e, int index)
        {
            GraphicsPath path = GetPath(index);

            PaintTabBackground(e.Graphics, index, path);
            PaintTabBorder(e.Graphics, path);
            PaintTabTopBorder(e.Graphics, index, path);

            if (index == SelectedIndex && this.Focused)
            {
                // Draw dotted line around the tab
                Rectangle selectedNameRect = GetTabRect(index);
                // Half the padding, rounded up. Example: Padding.X = 6 gives padX = 3.
                int padX = (Padding.X + 1) / 2;
                int padY = (Padding.Y + 1) / 2;
                selectedNameRect.Offset(padX + 1, padY);
                selectedNameRect.Width -= 2 * padX + 1;
                // The height is reduced by padX, not padY, so it depends on horizontal padding.
                selectedNameRect.Height -= 2 * padX;

                ControlPaint.DrawFocusRectangle (e.Graphics, selectedNameRect);
            }

            /* After painting background and border paint a caption */
            PaintTabText(e.Graphics, index);
        }

        /// <summary>
        /// Returns graphics path used for drawing a tab.
        /// </summary>
        private GraphicsPath GetPath(int index)
        {
            GraphicsPath path = new GraphicsPath();

            Rectangle tabRect = GetTabRect(index);
            // The selected tab's outline reaches 2 pixels higher and 1 wider on each side, so it
            // stands out from its neighbours.
            if (index == SelectedIndex)
            {
                path.AddLine(tabRect.Left - 1, tabRect.Top, 
                             tabRect.Left + 1, tabRect.Top - 2);
                path.AddLine(tabRect.Right - 1, tabRect.Top - 2, 
                             tabRect.Right + 1, tabRect.Top);
                path.AddLine(tabRect.Right + 1, tabRect.Bottom + 1, 
                             tabRect.Left - 1, tabRect.Bottom + 1);
                path.AddLine(tabRect.Left - 1, tabRect.Bottom + 1, 
                             tabRect.Left - 1, tabRect.Top);
            }
            else
            {
                // The tab just left of the selected one has its upper-right corner left square,
                // where the selected tab overlaps it. The tab to the right has its upper-left
                // corner left square.
                if ((SelectedIndex - index) == 1)
                {
                    path.AddLine(tabRect.Left + 1, tabRect.Top + 2, 
                                 tabRect.Left + 3, tabRect.Top);
                    path.AddLine(tabRect.Right - 1, tabRect.Top, 
                                 tabRect.Right - 1, tabRect.Bottom + 1);
                    path.AddLine(tabRect.Left + 1, tabRect.Bottom + 1, 
                                 tabRect.Left + 1, tabRect.Top + 2);
                }
                else if ((SelectedIndex - index) == -1)
                {
                    path.AddLine(tabRect.Left + 1, tabRect.Top, 
                                 tabRect.Right - 3, tabRect.Top);
                    path.AddLine(tabRect.Right - 1, tabRect.Top + 2, 
                                 tabRect.Right - 1, tabRect.Bottom + 1);
                    path.AddLine(tabRect.Left + 1, tabRect.Bottom + 1, 
                                 tabRect.Left + 1, tabRect.Top);
                }
                else
                {
                    path.AddLine(tabRect.Left + 1, tabRect.Top + 2, 
                                 tabRect.Left + 3, tabRect.Top);
                    path.AddLine(tabRect.Right - 3, tabRect.Top, 
                                 tabRect.Right - 1, tabRect.Top + 2);
                    path.AddLine(tabRect.Right - 1, tabRect.Bottom + 1, 
                                 tabRect.Left + 1, tabRect.Bottom + 1);
                    path.AddLine(tabRect.Left + 1, tabRect.Bottom + 1, 
                                 tabRect.Left + 1, tabRect.Top + 2);
                }
            }

            return path;
        }

        /* Fill tab with grafient */
        private void PaintTabBackground(Graphics graph, int index, 
                                        GraphicsPath path)
        {
            Rectangle tabRect = GetTabRect(index);

            // LinearGradientBrush throws for a zero-size rectangle, so empty tab rectangles are
            // skipped.
            if (tabRect.Height > 1 && tabRect.Width > 1)
            {
                LinearGradientBrush br =
                    new LinearGradientBrush(tabRect,
                                            ProfessionalColors.ToolStripGradientBegin,
                                            ProfessionalColors.ToolStripGradientEnd,
                                            LinearGradientMode.Vertical);
                br.LinearColors = new Color[] { ProfessionalColors.ToolStripGradientBegin,
                    ProfessionalColors.ToolStripGradientEnd };

                //Draw hover
                if ((tabRect.Contains(this.PointToClient(Control.MousePosition))) &&
                    (index != SelectedIndex) && 
                    (TabPages[index].Enabled == true))
                {
                    br.LinearColors = new Color[] { ProfessionalColors.SeparatorLight,
                    ProfessionalColors.ToolStripGradientMiddle };
                }

                //Draw pressed
                if (index == SelectedIndex)
                {
                    // The pressed colours are set last, so the selected tab never shows hover
                    // colours.
                    br.LinearColors = new Color[] { ProfessionalColors.GripLight, 
                        ProfessionalColors.GripLight };
                }

                //Draw back
                graph.FillPath (br, path);
                br.Dispose();
            }
        }

        /* Draw tab's border */
        private void PaintTabBorder(Graphics graph, GraphicsPath path)
        {
            Pen borderPen =
                new Pen(ProfessionalColors.ToolStripBorder);
            graph.DrawPath(borderPen, path);
            borderPen.Dispose();
        }

        private void PaintTabTopBorder(Graphics graph, int index, GraphicsPath path)
        {
            /* Draw top part of the border, overwriting solid top border above tabs. */

            Rectangle tabRect = GetTabRect(index);

            /* Top is lighter color, so we use it as diffault, but
             * if other color is found, we switch to soild light color. */
            Pen borderPen =
                new Pen(ProfessionalColors.ButtonPressedGradientBegin);

            //Highlight selected tab
            if (index == SelectedIndex)
            {
                // Relies on point indexes from GetPath's selected-tab outline. Changing the order
                // or number of lines in GetPath shifts these indexes.
                graph.DrawLine(borderPen, path.PathPoints[1], path.PathPoints[2]);
                //Draw "polygon fill"
                PointF start = new PointF(path.PathPoints[0].X + 2, path.PathPoints[0].Y - 1);
                PointF end = new PointF(path.PathPoints[3].X - 2, path.PathPoints[3].Y - 1);

                // The first pen is reassigned without being disposed. Only the last pen is
                // disposed at the end.
                borderPen = new Pen(ProfessionalColors.ButtonCheckedGradientMiddle);
                graph.DrawLine(borderPen, start, end);
                start.X = path.PathPoints[0].X + 1;
                start.Y = path.PathPoints[0].Y;
                end.X = path.PathPoints[3].X - 1;
                end.Y = path.PathPoints[3].Y;
                graph.DrawLine(borderPen, start, end);
            }

            //Highlight hovered tab
            else if (tabRect.Contains(this.PointToClient(Control.MousePosition)))
            {
                // Hover right side
                if ((SelectedIndex - index) == 1)
                {
                    graph.DrawLine(borderPen, path.PathPoints[1], path.PathPoints[2]);
                    //Draw "polygon fill"
                    PointF start = new PointF(path.PathPoints[1].X,
                                              path.PathPoints[1].Y + 1);
                    PointF end = new PointF(path.PathPoints[2].X - 1,
                                            path.PathPoints[2].Y + 1);
                    borderPen = new Pen(ProfessionalColors.ButtonCheckedGradientMiddle);
                    graph.DrawLine(borderPen, start, end);
                    start.X = path.PathPoints[1].X - 1;
                    start.Y = path.PathPoints[1].Y + 2;
                    end.X = path.PathPoints[2].X;
                    end.Y = path.PathPoints[2].Y + 2;
                    graph.DrawLine(borderPen, start, end);
                }

                //Hover left side
                else if ((index - SelectedIndex) == 1)
                {
                    PointF start = new PointF(path.PathPoints[0].X + 1,
                                              path.PathPoints[0].Y);
                    graph.DrawLine(borderPen, start, path.PathPoints[1]);

                    //Draw "polygon fill"
                    start.X = path.PathPoints[0].X + 1;
                    start.Y = path.PathPoints[0].Y + 1;
                    PointF end = new PointF(path.PathPoints[1].X,
                                            path.PathPoints[1].Y + 1);
                    borderPen = new Pen(ProfessionalColors.ButtonCheckedGradientMiddle);
                    graph.DrawLine(borderPen, start, end);
                    start.X = path.PathPoints[0].X + 1;
                    start.Y = path.PathPoints[0].Y + 2;
                    end.X = path.PathPoints[1].X + 1;
                    end.Y = path.PathPoints[1].Y + 2;
                    graph.DrawLine(borderPen, start, end);
                }
                else
                {
                    graph.DrawLine(borderPen, path.PathPoints[1], path.PathPoints[2]);

                    borderPen = new Pen(ProfessionalColors.ButtonCheckedGradientMiddle);
                    PointF start = new PointF(path.PathPoints[0].X + 2,
                                              path.PathPoints[0].Y - 1);
                    PointF end = new PointF(path.PathPoints[3].X - 2,
                                            path.PathPoints[3].Y - 1);
                    graph.DrawLine(borderPen, start, end);
                    start.X = path.PathPoints[0].X + 1;
                    start.Y = path.PathPoints[0].Y;
                    end.X = path.PathPoints[3].X - 1;
                    end.Y = path.PathPoints[3].Y;
                    graph.DrawLine(borderPen, start, end);
                }
            }
            borderPen.Dispose();
        }

        /// <summary>
        /// Paints a caption of the tab.
        /// </summary>
        private void PaintTabText(Graphics graph, int index)
        {
            Rectangle tabRect = GetTabRect(index);

            //Depending on selected state, adjust formatting
            Rectangle textRect = new Rectangle(tabRect.Left, tabRect.Top + 2, 
                                               tabRect.Width, tabRect.Height);
            if (index == SelectedIndex)
            {
                // The selected tab's caption moves up 3 pixels, matching its raised outline.
                textRect.Y -= 3;
            }
            string tagText = TabPages[index].Text;
            StringFormat f = new StringFormat();
            f.Alignment = StringAlignment.Center;
            f.LineAlignment = StringAlignment.Center;
            f.Trimming = StringTrimming.EllipsisCharacter;

            Brush textBrush = null;

            /* Disabled tabs are grey-colored */
            if (TabPages[index].Enabled == false)
                textBrush = SystemBrushes.ControlDark;
            else
                textBrush = SystemBrushes.ControlText;

            // Captions always use regular style, whatever the control's font style.
            using (Font f1 = new Font(this.Font, FontStyle.Regular))
                graph.DrawString(tagText, f1, textBrush, textRect, f);

        }

        /// <summary>
        /// Returns external name of currently selected tab.
        /// Because default control properties may work wrongly with our
        /// undelying tabbar implementation, it is easier to implement
        /// several supporting functions here, instead of actually using
        /// default control properties.
        /// </summary>
        /// <returns></returns>
        public string GetSelectedTab()
        {
            TabPage sTab = SelectedTab;
            if (sTab != null)
                return sTab.Name;
            else
                return null;
        }

        /// <summary>
        /// Sets order of tab in correspondance to order provided in comma-delimited
        /// string.
        /// </summary>
        /// <param name="tabOrder">String, containing labels of tabs in
        /// desired order; labels are separated by commas.</param>
        
        public void SetTabOrderByLabel(string tabOrder)
        {
            string separator = ",";

            if (string.IsNullOrEmpty(tabOrder))
            {
                // A null or empty order string removes every tab rather than leaving the order
                // unchanged.
                Clear();
                return;
            }

            // The pages are collected in the given order, and then moved to those places in TabPages.
            ArrayList rearangedOrder =
            ArrayList.Synchronized(new ArrayList(10));

            // A separator is appended so the last label also ends in one. The loop then handles
            // every item the same way. Example: "A,B" becomes "A,B," and yields "A" and "B".
            tabOrder = tabOrder + separator;

            int index = 0;
            int newIndex = tabOrder.IndexOf(separator);
            while (newIndex > -1)
            {
                string tabName = tabOrder.Substring(0, newIndex);
                tabOrder = tabOrder.Substring(newIndex + 1);

                TabPage curPage = GetTabByLabel(tabName);

                if (curPage != null)
                {
                    rearangedOrder.Add(curPage);
                    if (curPage.Visible == true)
                    {
                        // Visible pages are laid out left to right by accumulated width. Example:
                        // widths 40 and 60 give x = 0 and x = 40. Labels that match no tab are
                        // skipped.
                        curPage.Location = new Point(index, 0);
                        index = index + curPage.Size.Width;
                    }
                }

                newIndex = tabOrder.IndexOf(separator);
            }
            for (int i = 0; i < rearangedOrder.Count; i++)
                MoveTab(((TabPage)rearangedOrder[i]).Name, i);
            Invalidate();
        }

        /// <summary>
        /// Adds new tab to tab strip.
        /// </summary>
        /// <param name="id">External name of the tabs (used by application).</param>
        /// <param name="label">Label of the tab visible to user.</param>
        public void AddTab(string id, string label)
        {
            // The id becomes Name, which every id lookup, RemoveByKey and the events use.
            // Duplicate ids are not checked, and lookups find the first match.
            TabPage newPage = new TabPage(label);
            newPage.Name = id;
            newPage.Dock = System.Windows.Forms.DockStyle.Left;
            Controls.Add(newPage);
        }

        /// <summary>
        /// Removes tab from tab strip.
        /// </summary>
        /// <param name="id">External name of the tabs (id).</param>
        public virtual void RemoveTab(string id)
        {
            // Unknown ids are ignored. A hidden tab, kept outside TabPages, is dropped from
            // hiddenTabs so it cannot be shown again.
            TabPages.RemoveByKey(id);
            foreach (TabPage hidePage in hiddenTabs.Keys)
                if (hidePage.Name == id)
                {
                    hiddenTabs.Remove(hidePage);
                    break;
                }
        }

        /// <summary>
        /// Removes tab by label.
        /// </summary>
        public void RemoveTabByLabel(string label)
        {
            TabPage tabPage = GetTabByLabel(label);
            foreach (TabPage hidePage in hiddenTabs.Keys)
                if (tabPage == null && hidePage.Text == label)
                    tabPage = hidePage;
            if (tabPage != null)
                RemoveTab(tabPage.Name);
        }

        /// <summary>
        /// Enables or disables a tab.
        /// </summary>
        /// <param name="id">External name of the tabs (id).</param>
        /// <param name="enabled">Enable or disable tab.</param>
        public void SetTabEnabled(string id, bool enabled)
        {
            // Indexing by key returns null for an unknown id. Hidden tabs are not found and cannot
            // be enabled or disabled.
            TabPage tabPage = TabPages[id];
            if (tabPage != null)
                tabPage.Enabled = enabled;
            Invalidate();
        }

        /// <summary>
        /// Shows or hides tab.
        /// </summary>
        public void SetTabVisible(string id, bool visible)
        {
            /* 
             * Assert: Because base.TabPages removes hidden tabs from in
             * order to HIDE them. Thus we should keep hidden tabs separately
             * in order to fool base.TabPages.
             */
            // As in MoveTab, the selected tab is put back, with OnClick held back, unless it is
            // the one hidden: Mono's Remove and Insert keep the selected index, not the tab.
            TabPage selected = SelectedTab;
            OnClickHandler onClick = OnClick;
            if (GetTab(id) != selected)
                OnClick = null;
            if (visible == true)
            {
                // Restores the tab where it stood among all tabs: its stored index less the hidden
                // tabs before it, kept within TabPages in case tabs were removed since.
                // Hidden tabs never appear in GetTabOrder, GetTabId or GetTabLabel until shown
                // again.
                foreach (DictionaryEntry de in hiddenTabs)
                {
                    TabPage tabKey = (TabPage)de.Key;
                    if (tabKey.Name == id)
                    {
                        // Insert comes before Remove, and the loop breaks at once. Changing the
                        // table while enumerating it makes the next MoveNext throw.
                        int index = (int)de.Value;
                        foreach (int hiddenIndex in hiddenTabs.Values)
                            if (hiddenIndex < (int)de.Value)
                                index--;
                        TabPages.Insert(Math.Min(index, TabPages.Count), tabKey);
                        hiddenTabs.Remove(tabKey);
                        break;
                    }
                }
            }
            else
            {
                TabPage hidePage = GetTab(id);
                if (hidePage != null)
                {
                    // Hashtable.Add throws on a duplicate key, so hiding a tab that is already
                    // hidden would fail here. That cannot happen because GetTab only finds tabs
                    // still in TabPages. The stored value is the tab's index among all tabs, hidden
                    // ones included: each hidden tab at or before it moves it one place on.
                    int index = TabPages.IndexOf(hidePage);
                    ArrayList hiddenIndexes = new ArrayList(hiddenTabs.Values);
                    hiddenIndexes.Sort();
                    foreach (int hiddenIndex in hiddenIndexes)
                        if (hiddenIndex <= index)
                            index++;
                    hiddenTabs.Add(hidePage, index);
                    TabPages.Remove(hidePage);
                }
            }
            if (selected != null && TabPages.Contains(selected))
                SelectedTab = selected;
            OnClick = onClick;
            Invalidate();
        }

        /// <summary>
        /// Returns comma-delimited list of tabs. Note that list represents the
        /// actual lowlevel order of TabPages, not layout order!
        /// </summary>
        /// <returns></returns>
        public string GetTabOrder(string separator)
        {
            if (separator == null) separator = ",";

            string res = "";

            // Only tabs currently in TabPages are listed, so hidden tabs are left out.
            for (int i = 0; i < TabPages.Count; i++)
                res = res + ((i > 0) ? separator : "") + TabPages[i].Name;
    
            return res;
        }

        /// <summary>
        /// Sets order of tab in correspondance to order provided in comma-delimited
        /// string.
        /// </summary>
        /// <param name="tabOrder">String, containing id (not labels!) of tabs in
        /// desired order; order are separated by commas.</param>
        public virtual void SetTabOrder(string tabOrder, string separator)
        {
            if (separator == null) separator = ",";

            if (tabOrder == null || tabOrder.Length == 0)
            {
                // As in SetTabOrderByLabel, a null or empty order clears all tabs.
                Clear();
                return;
            }

            ArrayList rearangedOrder =
            ArrayList.Synchronized(new ArrayList(10));

            tabOrder = tabOrder + separator;

            int index = 0;
            int newIndex = tabOrder.IndexOf(separator);
            while (newIndex > -1)
            {
                string tabName = tabOrder.Substring(0, newIndex);
                // Skips past the whole separator, so multi-character separators work. An empty
                // separator would make IndexOf return 0 every time. Math.Max still advances one
                // character per pass, so the loop ends.
                tabOrder = tabOrder.Substring(newIndex + Math.Max(separator.Length, 1));
                TabPage curPage = GetTab(tabName);
                if (curPage != null)
                {
                    rearangedOrder.Add(curPage);
                    if (curPage.Visible == true)
                    {
                        curPage.Location = new Point(index, 0);
                        index = index + curPage.Size.Width;
                    }
                }
                newIndex = tabOrder.IndexOf(separator);
            }
            for (int i = 0; i < rearangedOrder.Count; i++)
                MoveTab(((TabPage)rearangedOrder[i]).Name, i);

            Invalidate();
        }

        /// <summary>
        /// Moves tab to new zero-indexed position.
        /// </summary>
        /// <param name="TabId">Tab to move.</param>
        /// <param name="new_index">Zero-indexed position to place tab.</param>
        public void MoveTab(string TabId, int new_index)
        {
            /* May be -1 or large enough number */
            if (new_index < 0 || new_index >= TabPages.Count)
                new_index = TabPages.Count - 1;

            // Only reached with no tabs, where Count - 1 is -1. The loop below then does not run.
            if (new_index == -1)
                new_index = 0;

            for (int i = 0; i < TabPages.Count; i++)
            {
                TabPage tabPage = TabPages[i];
                if (tabPage.Name.Equals(TabId))
                {
                    /* Do nothing if needed tab is already at position */
                    if (new_index == i)
                        return;

                    // Remove, then Insert: inserting a page already in the collection adds a second
                    // entry on .NET but moves it under Mono, where the Controls order is also the tab
                    // order. Both may leave another tab selected, so the selection is put back, with
                    // OnClick held back: a reorder is not a selection.
                    TabPage selected = SelectedTab;
                    OnClickHandler onClick = OnClick;
                    OnClick = null;
                    TabPages.Remove(tabPage);
                    TabPages.Insert(new_index, tabPage);
                    SelectedTab = selected;
                    OnClick = onClick;
                    break;
                }
            }
        }

        public string GetTabId(string label)
        {
            TabPage tabPage = GetTabByLabel(label);
            if (tabPage != null)
                return tabPage.Name;
            else
                return null;
        }

        public virtual string GetTabLabel(string id)
        {
            TabPage tabPage = GetTab(id);
            if (tabPage != null)
                return tabPage.Text;
            else
                return null;
        }


        /// <summary>
        /// Removes all tabs from tab strip.
        /// </summary> 
        public void Clear()
        {
            TabPages.Clear();
            hiddenTabs.Clear();
        }

        public delegate void OnStartHandler();
        public delegate void OnClickHandler(string TabId);

        /// <summary>
        /// Names match ISimpleTabbarComEvents members, which COM uses to bind connection-point
        /// events.
        /// </summary>
        public event OnStartHandler OnStart;
        public event OnClickHandler OnClick;

        /* 
         * Assert: Because base.TabPages removes hidden tabs from in
         * order to HIDE them. Thus we should keep hidden tabs separately
         * in order to fool base.TabPages.
         */
        private Hashtable hiddenTabs;

        private TabPage GetTab(string id)
        {
            return TabPages[id];
        }

        private TabPage GetTabByLabel(string label)
        {
            foreach (TabPage page in TabPages)
            {
                // Exact, case-sensitive match. The first tab with that label wins.
                if (page.Text == label)
                {
                    return page;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// COM interface for Tabbar control.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true),
    Guid("8847F39F-D4C2-40f8-B723-4A8239CE2F93")]
    public interface ISimpleTabbarComEvents
    {
        /// <summary>
        /// These DispIds are part of the contract COM clients bind to. Changing them breaks
        /// existing event sinks.
        /// </summary>
        [DispId(1610743808)]
        void OnStart();

        [DispId(1610743809)]
        void OnClick(string TabId);
    }

    /// <summary>
    /// Incoming interface implemented by Tabbar control.
    /// </summary>
    [ComVisible(true),
    Guid("12F0EDC8-6FDF-4430-9834-1B4002410008")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISimpleTabbarComIncoming
    {
        /// <summary>
        /// Used to add new tab after tabs have been initialized.
        /// </summary>
        void AddTab(string id, string label);

        /// <summary>
        /// Removes all tabs from tab control.
        /// </summary> 
        void Clear();

        /// <summary>
        /// Returns id based on label.
        /// </summary>
        string GetTabId(string label);

        /// <summary>
        /// Returns label based on id.
        /// </summary>
        string GetTabLabel(string id);

        /// <summary>
        /// Returns current order of tabs represented as a
        /// separated string.
        /// </summary>
        string GetTabOrder(string separator);

        /// <summary>
        /// Returns external name of currently selected tab.
        /// </summary>
        string GetSelectedTab();

        /// <summary>
        /// Moves tab to new zero-indexed position.
        /// </summary>
        /// <param name="TabId">Tab to move.</param>
        /// <param name="new_index">Zero-indexed position to place tab.</param>
        void MoveTab(string TabId, int new_index);

        /// <summary>
        /// Removes tab from tab control.
        /// </summary>
        /// <param name="id">External name of the tab.</param>
        void RemoveTab(string id);

        /// <summary>
        /// Removes tab by label.
        /// </summary>
        void RemoveTabByLabel(string label);

        /// <summary>
        /// Activate tab.
        /// </summary>
        void SelectTab(string id);

        /// <summary>
        /// Enables or disables a tab.
        /// </summary>
        /// <param name="id">External name of the tab.</param>
        /// <param name="enabled">Enable or disable tab.</param>
        void SetTabEnabled(string id, bool enabled);

        /// <summary>
        /// Sets order of tab in correspondance to order provided in.
        /// </summary>
        /// <param name="tabOrder">String, containing id (not labels!) of tabs in
        /// desired order; order are separated by commas.</param>
        void SetTabOrder(string tabOrder, string separator);

        /// <summary>
        /// Sets tab order based on order of tab labels. 
        /// </summary>
        void SetTabOrderByLabel(string tabOrder);

        /// <summary>
        /// Shows or hides tab.
        /// </summary>
        void SetTabVisible(string id, bool visible);
    }
}

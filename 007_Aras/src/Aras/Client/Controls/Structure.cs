/*
 * A scrollable WinForms control that draws a tree of StructureItem nodes in one of twelve layouts
 * and lets the user move through it with the keyboard, click it, open a context menu on it and
 * rename labels in place, reporting each of these to a StructureContainer. Load clears the control
 * and hands either inline XML text or a location to XMLLoader. The loader builds the tree through
 * SetRootItem, AddChildItem and AddNextItem, and OnLoad then notifies the container and shows the
 * control. Each paint takes the last entry of prunes, or root when prunes is empty, sizes the
 * scroll area from it, places it and paints it. Label editing shares one hidden TextBox and
 * edited_item: BeginEdit, SubmitEdit and UndoEdit ask the container through StructureNameEdit with
 * a leading code of 0 or 2.
 */
namespace Aras.Client.Controls
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Windows.Forms;

	[Serializable]
	public class Structure : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Twelve layout codes, 0 to 11. GetRootLocation handles them in pairs: codes 0 to 5 shift
		/// the root along x and codes 6 to 11 shift it along y.
		/// </summary>
		internal const int LAYOUT_HLEFT = 0;
		internal const int LAYOUT_HCENTER = 1;
		internal const int LAYOUT_HRIGHT = 2;
		internal const int LAYOUT_HALEFT = 3;
		internal const int LAYOUT_HACENTER = 4;
		internal const int LAYOUT_HARIGHT = 5;
		internal const int LAYOUT_VTOP = 6;
		internal const int LAYOUT_VCENTER = 7;
		internal const int LAYOUT_VBOTTOM = 8;
		internal const int LAYOUT_VATOP = 9;
		internal const int LAYOUT_VACENTER = 10;
		internal const int LAYOUT_VABOTTOM = 11;
		// The same twelve layouts under the names StructureItem draws them by: the six that grow
		// down come first, so every horizontal one is at or above RIGHT_HORIZONTAL.
		internal const int RIGHT_DOWN = LAYOUT_HLEFT;
		internal const int RIGHT_CENTER = LAYOUT_HCENTER;
		internal const int RIGHT_UP = LAYOUT_HRIGHT;
		internal const int CENTER_DOWN = LAYOUT_HALEFT;
		internal const int CENTER_CENTER = LAYOUT_HACENTER;
		internal const int CENTER_UP = LAYOUT_HARIGHT;
		internal const int RIGHT_HORIZONTAL = LAYOUT_VTOP;
		internal const int LEFT_HORIZONTAL = LAYOUT_VCENTER;
		internal const int TOP_RIGHT_HORIZONTAL = LAYOUT_VBOTTOM;
		internal const int RIGHT_HORIZONTAL_BOTTOM_LINES = LAYOUT_VATOP;
		internal const int LEFT_HORIZONTAL_BOTTOM_LINES = LAYOUT_VACENTER;
		internal const int TOP_RIGHT_HORIZONTAL_BOTTOM_LINES = LAYOUT_VABOTTOM;

		/// <summary>
		/// Read by GetRootLocation; an unknown value places the root at the top-left margin.
		/// </summary>
		internal int layout = LAYOUT_HCENTER;
		internal Link def_link = new Link();
		internal StructureProperties properties = new StructureProperties();

		internal ItemProperties def_itemproperties;
		internal StructureItem root = null;
		/// <summary>
		/// The item that keyboard navigation starts from and that the context menu can target.
		/// </summary>
		internal StructureItem selected_item = null;
		/// <summary>
		/// The item whose label is currently in tf, or null when no edit is open.
		/// </summary>
		internal StructureItem edited_item = null;

		/// <summary>
		/// When non-empty, its last entry is drawn and clicked instead of root.
		/// </summary>
		internal List<StructureItem> prunes = new List<StructureItem>();
		/// <summary>
		/// Image cache keyed by name or id; a null result from the container is cached as well.
		/// </summary>
		private Dictionary<string, Image> images = new Dictionary<string, Image>();
		
		internal ContextMenuStrip popupMenu;
		internal StructureContainer container;
		/// <summary>
		/// When set, OnLoad loads this text after notifying the container, and Clear keeps prunes
		/// and images.
		/// </summary>
		internal string XMLdoc = null;

		/// <summary>
		/// The one text box used for every label edit; it stays hidden while no edit is open.
		/// </summary>
		internal TextBox tf;

		/// <summary>
		/// The size last written to AutoScrollMinSize by SetPreferredSize.
		/// </summary>
		Size fullSize = new Size(100, 100);

		/// <summary>
		/// DrawStructure clears this once a paint has finished.
		/// </summary>
		internal bool recalculateSize = true;

		public Structure(StructureContainer container)
		{
			Application.EnableVisualStyles();
			this.container = container;

			this.Dock = DockStyle.Fill;
			this.BackColor = Color.White;

			tf = new TextBox();
			tf.Visible = false;

			// The listener turns Enter, Esc and focus loss in the box into SubmitEdit or UndoEdit.
			editListener e = new editListener(this);
			tf.KeyDown += new KeyEventHandler(e.keyPressed);
			tf.Leave +=  new EventHandler(e.focusLost);
			Controls.Add(tf);

			popupMenu = new ContextMenuStrip();
		}
		
		/// <summary>
		/// Parent must already be set, because SetPreferredSize reads Parent.Size; the control
		/// stays hidden until OnLoad.
		/// </summary>
		internal void Init()
		{
			SetStyle(ControlStyles.UserPaint|
				ControlStyles.ResizeRedraw|
				ControlStyles.AllPaintingInWmPaint|
				ControlStyles.DoubleBuffer, true);
			Visible = false;
			SetPreferredSize(ref fullSize);
		}

		/// <summary>
		/// An open edit is closed before the fields are reset, so the item's edit state is switched
		/// off. With XMLdoc set, prunes and images survive.
		/// </summary>
		internal void Clear()
		{
			root = null;
			if (edited_item != null)
			{
				TurnEditOff();
			}
			selected_item = null;
			edited_item = null;
			if (XMLdoc == null)
			{
				prunes = new List<StructureItem>();
				images = new Dictionary<string, Image>();
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Clear runs after the base dispose, so an open edit is still turned off.
			base.Dispose(disposing);
			Clear();
		}

		/// <summary>
		/// A location starting with "javascript:", in any letter case, has that prefix and the
		/// surrounding spaces removed, and the rest is parsed as XML text. Any other value is
		/// passed to the loader as a location. Null or blank input leaves the control cleared.
		/// </summary>
		internal void Load(string url)
		{
			string js = "javascript:";
			
			Clear();
			if (url == null || url.Trim().Length == 0)
			{
				return;
			}

			if (url.ToLower(CultureInfo.InvariantCulture).StartsWith(js))
			{
				url = url.Substring(js.Length).Trim();
				new XMLLoader(this).Load(new StringReader(url));
			}
			else
			{
				new XMLLoader(this).Load(url);
			}
		}

		internal string GetStructure()
		{
			// With no root the result is "<structure>\n</structure>".
			string rootXml = (root == null) ? "" : root.GetXML();
			return "<structure>" + rootXml + "\n</structure>";
		}

		/// <summary>
		/// Called after file with structure was loaded
		/// </summary>
		internal void OnLoad()
		{
			// The order here is the container notification, then the XMLdoc load, then showing the
			// control.
			if (container != null)
			{
				container.StructureLoad();
			}

			if (XMLdoc != null)
			{
				new XMLLoader(this).Load(XMLdoc);
			}

			Visible = true;
		}
		
		protected override void OnPaint(PaintEventArgs g_EventArg)
		{
			base.OnPaint(g_EventArg);

			if (g_EventArg != null)
			{
				Graphics gr = g_EventArg.Graphics;
				DrawStructure(gr);
			}
		}
		
		/// <summary>
		/// Overridden method from base Control class
		/// </summary>
		/// <param name="keyData"></param>
		/// <returns></returns>
		protected override bool IsInputKey(Keys keyData) 
		{
			if (selected_item != null && (keyData & Keys.Alt) == 0)
			{				
				switch (keyData & Keys.KeyCode)
				{
					case Keys.Prior:
					case Keys.Next:
					case Keys.End:
					case Keys.Home:
					case Keys.Left:
					case Keys.Up:
					case Keys.Right:
					case Keys.Down:
						return true;
				}
			}
			return base.IsInputKey(keyData);
		}
		
		/// <summary>
		/// Overridden method from base Control class
		/// </summary>
		/// <param name="e"></param>
		protected override void OnKeyDown(KeyEventArgs e) 
		{
			base.OnKeyDown(e);
			// PageDown passes true and PageUp false; paging works even with nothing selected.
			if (e.KeyCode == Keys.Next || e.KeyCode == Keys.Prior)
			{
				ScrollStructure(e.KeyCode == Keys.Next);
			}
			else
			{
				StructureItem cur_item = selected_item;
				if (cur_item == null) return;
            
				if (e.KeyCode == Keys.Home)
				{
					root.SetSelected(true);
				}
				else if (e.KeyCode == Keys.End)
				{
					// End descends through the last child of each opened item, which reaches the
					// lowest visible node.
					StructureItem item = root;
					while (item.IsOpened() && item.i_last_child != null)
					{
						item = item.i_last_child;
					}
					item.SetSelected(true);
				}
				else if (e.KeyCode == Keys.Left)
				{
					// Left collapses an opened item, otherwise it moves to the parent.
					if (cur_item.IsOpened()) 
					{
						cur_item.Collapse(false);
					}
					else if (cur_item.i_parent != null) 
					{
						cur_item.i_parent.SetSelected(true);
					}
				}
				else if (e.KeyCode == Keys.Right)
				{
					// Right works only on items with children: it expands a closed item, or moves
					// to the first child of an open one.
					if (cur_item.i_child != null)
						if (!cur_item.IsOpened()) 
						{
							cur_item.Expand(false);
						}
						else 
						{
							cur_item.i_child.SetSelected(true);
						}
				}
				else if (e.KeyCode == Keys.Up)
				{
					// Up goes to the previous sibling's deepest visible last descendant, or to the
					// parent when there is no previous sibling.
					StructureItem item = cur_item;
					if (item.i_prev != null)
					{
						item = item.i_prev;
						while (item.IsOpened() && item.i_last_child != null) 
						{
							item = item.i_last_child;
						}
					}
					else if (item.i_parent != null)
					{
						item = item.i_parent;
					}
					item.SetSelected(true);
				}
				else if (e.KeyCode == Keys.Down)
				{
					// Down tries the first child of an open item, then the next sibling, then the
					// next sibling of the nearest ancestor. For example, if C is the last child of
					// B, B is the last child of A, and A has a next sibling D, Down from C selects
					// D. Without any such sibling the selection stays put.
					StructureItem item = cur_item;
					if (cur_item.IsOpened() && cur_item.i_child != null)
					{
						item = cur_item.i_child;
					}
					else if (cur_item.i_next != null)
					{
						item = cur_item.i_next;
					}
					else
					{
						bool found = false;
						while (item.i_parent != null)
						{
							item = item.i_parent;
							if (item.i_next != null)
							{
								item = item.i_next;
								found = true;
								break;
							}
						}
						if (!found)
						{
							item = cur_item;
						}
					}
					item.SetSelected(true);
				}
				else if (container.editable && e.KeyCode == Keys.F2)
				{
					cur_item.EditLabel();
				}
			}
		}
		
		/// <summary>
		/// Overridden method from base Control class
		/// </summary>
		/// <param name="e"></param>
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			if (((ScrollableControl)Parent).Focused)
			{
				((ScrollableControl)Parent).Focus();
			}
		}

		/// <summary>
		/// Overridden method from base Control class
		/// </summary>
		/// <param name="e"></param>
		protected override void OnDoubleClick(EventArgs e)
		{
			base.OnDoubleClick(e);
			MouseEventArgs me = GetMouseEventArgs(e);
			if (container != null && me.Button != MouseButtons.Right)
			{
				if (!((ScrollableControl)Parent).Focused)
				{
					((ScrollableControl)Parent).Focus();
				}
				// Client coordinates are turned into tree coordinates. AutoScrollPosition is zero
				// or negative, so after scrolling 50 down a click at y=10 gives y=60.
				Point vp = new Point(me.X - AutoScrollPosition.X, me.Y - AutoScrollPosition.Y);
				if (selected_item != null && Check1(selected_item, vp))
				{
					// A double click on the open/close point is not reported as an item double
					// click.
					if (!selected_item.IsOpenPoint(ref vp))
					{
						container.StructureDoubleClick(selected_item);
					}
				}
			}
		}

		/// <summary>
		/// Overridden method from base Control class
		/// </summary>
		/// <param name="e"></param>
		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			MouseEventArgs me = GetMouseEventArgs(e);
			// Check1 runs on each click against the tree that is drawn.
			StructureItem item = (prunes.Count > 0) ? prunes[prunes.Count - 1] : root;
			if (item == null) return;
			
			Point vp = new Point(me.X - AutoScrollPosition.X, me.Y - AutoScrollPosition.Y);
			// A pending edit is submitted when the click misses the tree, or when the drawn root
			// is not the edited item. SubmitEdit does nothing when no edit is open.
			if ((!Check1(item, vp) && edited_item != null) || item != edited_item)
			{
				SubmitEdit();
			}
			
			if (container != null)
			{
				if (!((ScrollableControl)Parent).Focused)
				{
					((ScrollableControl)Parent).Focus();
				}
				container.StructureClick(vp);
			}
		}

		/// <summary>
		/// Overridden method from base Control class
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			// The menu point stays in client coordinates; ShowPopupMenu converts it itself.
			if (e.Button == MouseButtons.Right)
			{
				ShowPopupMenu(new Point(e.X, e.Y));
			}
		}


		internal void OnOpenItem(StructureItem structureItem)
		{
			if (container != null)
			{
				container.StructureOpenItem(structureItem);
			}
		}
		
		private Size GetPreferredSize()
		{
			return fullSize;
		}
		
		/// <summary>
		/// Both margins are added twice, since &lt;&lt;1 doubles them. The result is then at least
		/// the parent size minus 20. Example: a tree of 300x200 with hmargin 10, vmargin 5 and a
		/// parent of 600x150 gives 320x210, then max(320,580)=580 and max(210,130)=210.
		/// </summary>
		private void SetPreferredSize(ref Size size)
		{
			size.Width += properties.hmargin << 1;
			size.Height += properties.vmargin << 1;
			Size ds = Parent.Size;
			int offset = 20;
			size.Width = Math.Max(size.Width, ds.Width-offset);
			size.Height = Math.Max(size.Height, ds.Height-offset);
			fullSize = size;
			AutoScrollMinSize = size;
		}
		
		/// <summary>
		/// The offset uses the spare room inside the root's max size. For HCENTER with maxWidth 400
		/// and width 100, delta_x is 150, so x is hmargin+150; the right layouts use the whole 300.
		/// </summary>
		private Point GetRootLocation(StructureItem r)
		{
			Point loc = Point.Empty;
            switch (layout)
			{
				case LAYOUT_HLEFT :
				case LAYOUT_HALEFT :
					loc = new Point(properties.hmargin, properties.vmargin);
					break;
				case LAYOUT_HCENTER :
				case LAYOUT_HACENTER :
					int delta_x = (r.maxWidth - r.size.Width) / 2;
					loc = new Point(properties.hmargin + delta_x, properties.vmargin);
					break;
				case LAYOUT_HRIGHT :
				case LAYOUT_HARIGHT :
					delta_x = r.maxWidth - r.size.Width;
					loc = new Point(properties.hmargin + delta_x, properties.vmargin);
					break;
				case LAYOUT_VTOP :
				case LAYOUT_VATOP :
					loc = new Point(properties.hmargin, properties.vmargin);
					break;
				case LAYOUT_VCENTER :
				case LAYOUT_VACENTER :
					int delta_y = (r.maxHeight - r.size.Height) / 2;
					loc = new Point(properties.hmargin, properties.vmargin + delta_y);
					break;
				case LAYOUT_VBOTTOM :
				case LAYOUT_VABOTTOM :
					delta_y = r.maxHeight - r.size.Height;
					loc = new Point(properties.hmargin, properties.vmargin + delta_y);
					break;
				default:
					loc = new Point(properties.hmargin, properties.vmargin);
				break;
			}
			return loc;
		}

		private void DrawStructure(Graphics g)
		{
			StructureItem r = (prunes.Count > 0) ? prunes[prunes.Count - 1] : root;
			if (r == null) return;

			// This local fullSize hides the field; SetPreferredSize writes the adjusted value back
			// into the field, and GetPreferredSize reads that.
			Size fullSize = r.GetSize();
			SetPreferredSize(ref fullSize);

			Size s = GetPreferredSize();
			g.FillRectangle(new HatchBrush(HatchStyle.Plaid, BackColor, BackColor), 
				0, 0, s.Width, s.Height);
			
			// The root is placed before PaintAll so the whole tree draws from the current layout.
			r.SetLocation(GetRootLocation(r));
			r.PaintAll(g);
			recalculateSize = false;
		}

		internal StructureItem SetRootItem(string label)
		{
			// Starting a new root discards the old tree, the selection and any open edit.
			Clear();
			root = new StructureItem(this, label);
			return root;
		}
	
		/// <summary>
		/// A null anchor gives null, so a chain of adds that starts from a failed add also yields
		/// null.
		/// </summary>
		internal static StructureItem AddNextItem(StructureItem prev, string label)
		{
			return (prev == null) ? null : prev.AddNextItem(label);
		}
		
		internal static StructureItem AddChildItem(StructureItem parent, string label)
		{
			return (parent == null) ? null : parent.AddChildItem(label);
		}

		internal StructureItem GetItem(string id)
		{
			return (root == null) ? null : root.GetItem(id);
		}

		internal Image LoadImage(string imageName)
		{
            if (string.IsNullOrEmpty(imageName))
            {
                return null;
            }
			Image img;
			if (!images.TryGetValue(imageName, out img))
			{
				if (imageName.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
				{
					Uri url = new Uri(imageName);
					img = container.GetImage(url);
				}
				else
				{
					img = container.GetImage(imageName);
				}
				images[imageName] = img;
			}
			return img;
		}
		
		internal void AddImage(string id, string imageName)
		{
			// Stores under id the image loaded for imageName, so a later GetImage(id) finds it in
			// the cache.
			images[id] = GetImage(imageName);
		}
		
		internal Image GetImage(string id)
		{
			return string.IsNullOrEmpty(id) ? null : LoadImage(id);
		}

		/// <summary>
		/// Adds item to popup menu
		/// </summary>
		/// <param name="label">The label for popup item</param>
		internal void AddPopupMenu(string label)
		{
			if (popupMenu == null)
			{
				popupMenu = new ContextMenuStrip();
			}
			// The item's Name is set to its label, so OnMenuClick can report which label was
			// chosen.
			popupMenu.Items.Add(label, null, new EventHandler(OnMenuClick)).Name = label;
		}

		/// <summary>
		/// Shows popup menu
		/// </summary>
		/// <param name="p">A menu point</param>
		internal void ShowPopupMenu(Point p)
		{
			if (popupMenu == null)
			{
				return;
			}
			//from screen to virtual
			Point vp = new Point(p.X - AutoScrollPosition.X, p.Y - AutoScrollPosition.Y);
			// The menu opens only when the right click lands on the selected item and the
			// container returns true.
			StructureItem item = (selected_item != null && selected_item.Contains(ref vp)) ? selected_item : null;
			if (container != null && item != null && container.StructureShowMenu(p, item))
			{
				popupMenu.Show(this, new Point(p.X, p.Y));
			}
		}

		/// <summary>
		/// Click on menu item
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		internal void OnMenuClick(object sender, EventArgs e)
		{
			// The name handed to the container is the label given by AddPopupMenu.
			ToolStripItem o = (ToolStripItem)sender;
			if (container != null)
			{
				container.StructureMenuClick(o.Name, selected_item);
			}
		}

		internal bool BeginEdit(StructureItem structureItem)
		{
			// Code 0 asks whether editing may start. Only an explicit false refuses; null or any
			// other result allows it.
			object[] p = {0, structureItem};
			object result = container.StructureNameEdit(p);
			if ((result is bool) && !((bool)result)) return false;
			return true;
		}

		internal void SubmitEdit()
		{
			if (edited_item == null) return;

			// The new label is set before the container is asked with code 2 and true. A false
			// answer restores the old label and refocuses the box so editing continues.
			string old_label = edited_item.label;
			edited_item.label = tf.Text;
			object[] p = {2, edited_item, true};
			object result = container.StructureNameEdit(p);
			if ((result is bool) && !((bool)result))
			{
				edited_item.label = old_label;
				tf.Focus();
			}
			else
			{
				Refresh();
				TurnEditOff();
			}
		}

		internal void UndoEdit()
		{
			// Code 2 with false reports the cancel; the result is ignored and the label is left
			// unchanged.
			object[] p = {2, edited_item, false};
			object result = container.StructureNameEdit(p);
			TurnEditOff();
		}

		internal void TurnEditOff()
		{
			if (edited_item != null)
			{
				edited_item.SetEdit(false);
			}
			edited_item = null;
			tf.Visible = false;
			// The hidden box keeps the keys: once this input is handled, the diagram takes them back
			// unless the focus has moved on (Select, as Focus would hand them back to the box).
			if (tf.Focused) BeginInvoke((MethodInvoker)delegate { if (tf.Focused) Parent.Select(); });
		}

		private void ScrollStructure(bool scrollUp)
		{
			// AutoScrollPosition reads back negative, so the coordinates are negated before moving
			// by one client height and written back as positive.
			Point p = AutoScrollPosition;
			p.X = -p.X;
			p.Y = -p.Y;
			Point newPos = p;
			if (scrollUp)
			{
				newPos.Y += ClientRectangle.Height;
			}
			else
			{
				newPos.Y -= ClientRectangle.Height;
			}
			if (p != newPos)
			{
				AutoScrollPosition = newPos;
			}
		}

		internal void   MakeItemVisible(StructureItem item)
		{
			// The view moves only when the item's left or top edge is outside it. For example,
			// with a view 400 high at y=100 and an item spanning y 600 to 620, new y is
			// 620-400=220.
			Rectangle cr = item.clientRectangle;
			Point sb = AutoScrollPosition;
			sb.X = -sb.X;
			sb.Y = -sb.Y;
			Point new_pos = sb;
			Size fs = ClientSize;
			
			if (cr.Left < sb.X)
			{
				new_pos.X = cr.Left;
			}
			else if (cr.Left > fs.Width + sb.X)
			{
				new_pos.X = cr.Right - fs.Width;
			}

			if (cr.Top > fs.Height + sb.Y)
			{
				new_pos.Y = cr.Bottom - fs.Height;
			}
			else if (cr.Top < sb.Y)
			{
				new_pos.Y = cr.Top;
			}

			if (sb != new_pos)
			{
				AutoScrollPosition = new_pos;
			}
		}

		internal class editListener
		{
			internal Structure s;

			internal editListener(Structure s)
			{
				this.s = s;
			}

			/// <summary>
			/// The two key checks are independent; only Esc (27) and Enter (13) do anything.
			/// </summary>
			public virtual void keyPressed(object event_sender, KeyEventArgs e)
			{
				int code = e.KeyValue;
				if (code == 27)
				{
					// Esc
					s.UndoEdit();
				}
				if (code == 13)
				{
					// Enter
					s.SubmitEdit();
				}
			}

			public virtual void focusLost(object event_sender, System.EventArgs e)
			{
				// Leaving the box with an edit open submits it.
				if (s.edited_item != null)
				{
					s.SubmitEdit();
				}
			}
		}

		/// <summary>
		/// Depth-first search that checks a node before its children and enters only opened items;
		/// the first hit wins.
		/// </summary>
		internal StructureItem GetNodeAt(StructureItem r, Point p)
		{
			if (r == null) return null;
			if (r.Contains(ref p)) return r;
			if (!r.opened) return null;

			r = r.i_child;
			while (r != null) 
			{
				StructureItem n = GetNodeAt(r, p);
				if (n != null) return n;
				r = r.i_next;
			}
			return null;
		}

		private MouseEventArgs GetMouseEventArgs(EventArgs e)
		{
			// Click events that carry no mouse data are rebuilt from the current cursor position
			// and buttons, with a click count of 2.
			MouseEventArgs me = e as MouseEventArgs;
			if (me == null)
			{
				Point evp = this.PointToClient(new Point(Control.MousePosition.X, Control.MousePosition.Y));
				me = new MouseEventArgs(Control.MouseButtons, 2, evp.X, evp.Y, 0);
			}
			return me;
		}

		/// <summary>
		/// Same walk as GetNodeAt, but it asks each item's ClickHandler and stops at the first
		/// true.
		/// </summary>
		private bool Check1(StructureItem r, Point p)
		{
			if (r.ClickHandler(ref p)) return true;
			if (!r.opened) return false;
            
			r = r.i_child;			
			while (r != null) 
			{
				if (Check1(r, p)) return true;
				r = r.i_next;
			}
			return false;
		}
	}
}

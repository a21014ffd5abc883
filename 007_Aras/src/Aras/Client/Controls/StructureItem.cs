/*
 * Holds one node of a tree that a Structure control draws and exposes to COM. Each node links to
 * its parent, its first and last child and its siblings through the i_ fields. Nodes are added
 * through AddChildItem and AddNextItem, or built from XML by AddChildItemsRecursive, which also
 * hangs a placeholder child under elements not marked loaded. PaintAll walks opened children,
 * parents first. When the owner's recalculateSize flag is set, each item places itself from its
 * parent's and previous sibling's location and from the maxWidth/maxHeight that GetSize stores.
 * ClickHandler toggles opening, selection or pruning, and keeps the selection and the prune list
 * in step with the owner.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Collections.Generic;
using Aras.Net;
using System.Runtime.InteropServices;
namespace Aras.Client.Controls {
    /// <summary>
    /// Fixed COM identity. With ClassInterfaceType.None, COM clients reach the item only through
    /// IStructureItemComIncoming.
    /// </summary>
    [Guid("B5F9689D-9AF8-4620-AB65-00E76E965609")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class StructureItem : IStructureItemComIncoming {
        /// <summary>
        /// Owning control. Every operation reads its layout, shared spacing settings, scroll
        /// position, selection, edit box and repaint from here.
        /// </summary>
        internal Structure structure; // owner

        /// <summary>
        /// Doubly linked sibling chain: the first child has i_prev null and the last child has
        /// i_next null.
        /// </summary>
        internal StructureItem i_prev;
        internal StructureItem i_next;
        internal StructureItem i_parent;
        /// <summary>
        /// i_child is the first child and i_last_child the last, so appending a child needs no
        /// walk. AddNextItemWithoutRefresh and Remove keep i_last_child current.
        /// </summary>
        internal StructureItem i_child;
        internal StructureItem i_last_child;  // cache last child for speed.

        /// <summary>
        /// Depth set by SetLevel from the parent's level, or 0 for an item with no parent.
        /// </summary>
        internal int level = 0;
        /// <summary>
        /// Link style copied from the owner's default; drawLine uses only its color.
        /// </summary>
        internal Link link;

        internal string label;
        /// <summary>
        /// Taken from the XML id by InitItem; GetItem matches it or uniqueId.
        /// </summary>
        internal string id;
        internal Image image;

        /// <summary>
        /// Item box plus room for both plus boxes along the layout's main axis, in unscrolled
        /// canvas coordinates. Example: vertical layout, size 44x54, plus_width 8, plus_indent 2
        /// gives height 54+16+4=74.
        /// </summary>
        internal Rectangle clientRectangle;
        /// <summary>
        /// Both rectangles are set only as side effects of GetChildPlusPoint and
        /// GetParentPlusPoint. The open and prune hit tests therefore match the boxes positioned by
        /// the last paint or coordinate query.
        /// </summary>
        Rectangle childPlusPointRectangle;
        Rectangle parentPlusPointRectangle;

        /// <summary>
        /// Filled by RecalculateSize. textWidth and imageWidth also place the label, the image and
        /// the horizontal-layout link points.
        /// </summary>
        internal int textWidth = 0;
        internal int textHeight = 0;
        internal int imageWidth = 0;
        internal int imageHeight = 0;

        /// <summary>
        /// Extent of this item plus its opened subtree, written by GetSize. Paint reads it when
        /// placing the item's siblings and children.
        /// </summary>
        internal int maxWidth = 0;
        internal int maxHeight = 0;

        internal ItemProperties properties; // item-specific properties

        internal bool selected = false;
        internal bool opened = false; //(false initial value is needed by alg)
        internal bool pruned = false; //(false initial value is needed by alg)

        /// <summary>
        /// While set, every repaint calls EditLabel to keep the edit box over this item's label.
        /// </summary>
        internal bool edit_label = false;

        /// <summary>
        /// A disabled item ignores SetSelected and ignores clicks except on the open box. It draws
        /// in an italic font.
        /// </summary>
        internal bool enabled = true;

        /// <summary>
        /// Starts empty so GetItem can call Equals on it.
        /// </summary>
        internal string uniqueId = "";

        /// <summary>
        /// Canvas position without scrolling; every drawing call adds the scroll offsets.
        /// </summary>
        internal Point location = Point.Empty;
        internal Size size = new Size(0, 0);

        /// <summary>
        /// parentLinkPoint is where the link from the parent arrives; childLinkPoint is where links
        /// to the children leave. UpdateItemLocation recalculates both, and children's drawLink
        /// calls read the parent's childLinkPoint.
        /// </summary>
        Point parentLinkPoint = Point.Empty;
        Point childLinkPoint = Point.Empty;
        /// <summary>
        /// Builds a new Font on each read. DrawLabel uses only its height, to lift the text above
        /// its baseline.
        /// </summary>
        static Font font {
            get { return new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0); }
        }

        /// <summary>
        /// Free string map. InitItem stores the XML type attribute under itemTypeName, and AddStub
        /// stores the placeholder id under stubID.
        /// </summary>
        internal Dictionary<string, string> userdata = new Dictionary<string, string>(3);

        /// <summary>
        /// Per-parent counter appended to stub ids, so the stubs this item creates differ even when
        /// two children share an id.
        /// </summary>
        private int counter;
        /// <summary>
        /// Starts true so the first layout pass measures the item; RecalculateSize clears it.
        /// </summary>
        internal bool need_recalculateSize = true;

        Pen pen = Pens.Black;

        #region Size and Bounds Helpers

        internal void SetLocation(Point value) { this.location = new Point(new Size(value)); }

        /// <summary>
        /// Adding these to canvas coordinates gives the drawing coordinates used in painting and in
        /// the coordinate strings returned to callers.
        /// </summary>
        int StructureAutoScrollX { get { return this.structure.AutoScrollPosition.X; } }
        int StructureAutoScrollY { get { return this.structure.AutoScrollPosition.Y; } }

        /// <summary>
        /// Returns the top-left of the prune box and stores its hit rectangle. In vertical layouts
        /// the box is centred on the link point's X with its top at the link point; in horizontal
        /// layouts its left edge is at the link point and it is centred vertically. Example with
        /// plus_width 8 and link point (100,50): vertical gives (96,50), horizontal gives (100,46).
        /// </summary>
        internal Point GetParentPlusPoint() {
            Point p = parentLinkPoint;
            if (this.structure.layout >= Structure.RIGHT_HORIZONTAL ) {
                p.X += structure.properties.plus_width / 2;
                p.Y -= structure.properties.plus_width / 2;
            }
            p.X -= structure.properties.plus_width / 2;
            this.parentPlusPointRectangle = new Rectangle(p.X, p.Y, this.structure.properties.plus_width, this.structure.properties.plus_width);
            return p;
        }
        /// <summary>
        /// Returns the top-left of the open box and stores its hit rectangle. In vertical layouts
        /// the box sits just above childLinkPoint, centred on it. Otherwise it sits right of the
        /// item, centred vertically. Example: location (0,0), size 100x40, plus_width 8,
        /// plus_indent 2 gives (116,24), shifted to (112,16), so the box spans Y 16..24 around the
        /// middle at 20.
        /// </summary>
        internal Point GetChildPlusPoint() {
            Point p = this.structure.layout < Structure.RIGHT_HORIZONTAL ? childLinkPoint :
                new Point(this.location.X + this.structure.properties.plus_width * 3 / 2 + size.Width + this.structure.properties.plus_indent * 2,
                          this.location.Y + size.Height / 2 + structure.properties.plus_width / 2);
            p.X -= structure.properties.plus_width / 2;
            p.Y -= structure.properties.plus_width;
            this.childPlusPointRectangle = new Rectangle(p.X, p.Y, this.structure.properties.plus_width, this.structure.properties.plus_width);
            return p;
        }

        /// <summary>
        /// Computes, recursively, the footprint of this item and its opened descendants and stores
        /// it in maxWidth/maxHeight. During a layout pass it remeasures the item but restores
        /// need_recalculateSize, so Paint still sees the earlier flag.
        /// </summary>
        internal Size GetSize()
        {
            bool needRecalcSize = this.need_recalculateSize;
            if (this.structure.recalculateSize) this.RecalculateSize();
            this.need_recalculateSize = needRecalcSize;
            #region Fix for Bug 124508 - Search window of Structure browser can not discover "Next" element after closing "Advance Search" block.
            Size result = new Size(0, 0);
            // A closed item contributes only its own box. Opened children are summed along the
            // axis they spread on, and the largest is taken across it.
            for (StructureItem i = i_child; this.opened && i != null; i = i.i_next)
            {
                Size child_size = i.GetSize();
                if (this.structure.layout < Structure.RIGHT_HORIZONTAL)
                {

                    result.Width += child_size.Width + this.structure.properties.hindent;
                    result.Height = Math.Max(result.Height, child_size.Height);
                }
                else
                {
                    result.Width = Math.Max(result.Width, child_size.Width);
                    result.Height += child_size.Height + this.structure.properties.vvindent;
                }
            }

            // Room for the prune box above or left of the item and the open box below or right of
            // it; with defaults 8*2+2*2=20.
            int ss = this.structure.properties.plus_width * 2 + structure.properties.plus_indent * 2;

            if (this.structure.layout < Structure.RIGHT_HORIZONTAL)
            {
                // Drops the hindent added after the last child. Example: children 50 and 70 wide
                // with hindent 20 give 50+20+70+20-20=140.
                if (result.Width > 0) result.Width -= structure.properties.hindent;
                this.maxWidth = Math.Max(result.Width, size.Width);
                // With visible children, half of vindent is added below the item, 20 with
                // defaults.
                if (result.Height > 0) result.Height += structure.properties.vindent / 2;
                this.maxHeight = size.Height + ss + result.Height;
            }
            else
            {
                // In horizontal layouts, children add half of vhindent to the width.
                if (result.Width > 0) result.Width += structure.properties.vhindent / 2;
                // In the LEFT_HORIZONTAL layouts children sit to the right of the item, so widths
                // add. The height is the larger of the item and the children's total without its
                // trailing vvindent.
                if (this.structure.layout == Structure.LEFT_HORIZONTAL || this.structure.layout == Structure.LEFT_HORIZONTAL_BOTTOM_LINES)
                {
                    this.maxWidth = size.Width + ss + result.Width;
                    this.maxHeight = Math.Max(size.Height, result.Height - structure.properties.vvindent);
                }
                else
                {
                    // Other horizontal layouts put children below, indented by half the image
                    // width. The width is the wider of the item and the indented children, and the
                    // heights add.
                    this.maxWidth = Math.Max(size.Width + ss, imageWidth / 2 + ss + result.Width);
                    this.maxHeight = size.Height + result.Height;
                }
            }
            #endregion
            result.Width = this.maxWidth;
            result.Height = this.maxHeight;

            return result;
        }

        #endregion

        public void SetImageID(string value) { this.SetImageSRC(value); }
        /// <summary>
        /// A null source leaves the image as it was; the owner's GetImage supplies the bitmap.
        /// </summary>
        public void SetImageSRC(string value) {
            if (value == null) return;
            this.image = this.structure.GetImage(value);
        }
        internal void SetEdit(bool value) { this.edit_label = value; }

        public void SetLabel(string value) { this.label = value; this.structure.Refresh(); }
        public string GetLabel() { return label; }
        public string GetLevel() { return this.level.ToString(); }

        /// <summary>
        /// Fills id, label, enabled, text colour and icon from an Item element, reading each as an
        /// attribute first and a child element second. enabled is false only for the exact text
        /// "0", so a missing value leaves the item enabled.
        /// </summary>
        internal void InitItem(XmlElement itemElem) {
            this.id = GetItemProperty(itemElem, "id");
            this.label = GetItemProperty(itemElem, "keyed_name");
            this.enabled = GetItemProperty(itemElem, "enabled") != "0";
            this.TextColor = GetItemProperty(itemElem, "textColor");
            string icoPath = GetItemProperty(itemElem, "icon");
            // With no icon given, the text of an open_icon child element is used instead.
            if (string.IsNullOrEmpty(icoPath)) {
                XmlNode opIconNode = itemElem.SelectSingleNode("open_icon");
                if (opIconNode != null) icoPath = opIconNode.InnerText;
            }
            if (!string.IsNullOrEmpty(icoPath)) SetImageSRC(icoPath);
			// Runs after TextColor so the backup already holds the new colour when an enabled item
			// restores it.
			SetSpecialPropertiesIfDisabled();
            // GetAttribute yields an empty string when type is absent, so the key is always
            // written.
            this.SetUserdata("itemTypeName", itemElem.GetAttribute("type"));
        }

        /// <summary>
        /// An attribute wins. An empty or missing attribute falls back to the text of a child
        /// element of that name. A null element, or no value in either place, gives an empty string
        /// rather than null.
        /// </summary>
        static string GetItemProperty(XmlElement item, string propName) {
            string result = string.Empty;
            if (item == null) return result;
            result = item.GetAttribute(propName);
            if (string.IsNullOrEmpty(result)) {
                XmlNode propNode = item.SelectSingleNode(propName);
                if (propNode != null) result = propNode.InnerText;
            }
            return result;
        }

		public void SetId(string value) { this.id = value; }
		private void SetUniqueId(string uniquieId) { this.uniqueId = uniquieId; }

        /// <summary>
        /// The getter returns the Color's ToString text, not the string that was set. The setter
        /// ignores null or empty and passes the current colour to Str2Color along with the text. It
        /// then copies the result to textColorBackup, which SetSpecialPropertiesIfDisabled restores
        /// from.
        /// </summary>
        string TextColor {
            get {
                return this.properties.textColor.ToString();
            }
            set {
                if (string.IsNullOrEmpty(value)) return;
                this.properties.textColor = ItemProperties.Str2Color(value, this.properties.textColor);
                this.properties.textColorBackup = this.properties.textColor;
            }
        }

        /// <summary>
        /// Ignores its argument and derives the depth from the parent, so the parent must be
        /// levelled first.
        /// </summary>
        internal void SetLevel(string level) {
            if (this.i_parent != null) this.level = this.i_parent.level + 1;
            else this.level = 0;
        }

        /// <summary>
        /// An enabled item gets its colour and font back from the backups. A disabled item gets an
        /// italic copy of its current font, when it has one.
        /// </summary>
        internal void SetSpecialPropertiesIfDisabled() {
            if (enabled) {
                this.properties.textColor = this.properties.textColorBackup;
                this.properties.font = this.properties.fontBackup;
            }
            else if (this.properties.font != null) this.properties.font = new Font(this.properties.font, FontStyle.Italic);
        }

        public string GetUniqueId() { return this.uniqueId; }
        public string GetId() { return this.id; }

        public IStructureItemComIncoming GetParentItem() { return i_parent; }
        public IStructureItemComIncoming GetChildItem() { return i_child; }
        public IStructureItemComIncoming GetPrevItem() { return i_prev; }
        public IStructureItemComIncoming GetNextItem() { return i_next; }

        /// <summary>
        /// Children are written by calling GetXML on the first child, which walks that child's
        /// siblings. Only label and enabled are written, closed subtrees included, and there is no
        /// enclosing root element. Called on a later sibling, earlier siblings are left out.
        /// </summary>
        public string GetXML() {
            string result = "";
            // Serialises this item and every following sibling; labels are XML-escaped.
            for (StructureItem i = this; i != null; i = i.i_next) {
                string descr = "label=\"" + System.Security.SecurityElement.Escape(i.label) + "\" enabled=\"" + ((i.enabled) ? "1" : "0") + "\"";
                result += "\n<item " + descr;
                if (i.i_child != null) result += ">" + i.i_child.GetXML() + "\n</item>";
                else result += " />";
            }
            return result;
        }

        // Control requests to do somethimg with this item.
        public void SetSelected(bool value)
        {
            if (!enabled) return;
            if (value && structure.selected_item != null) structure.selected_item.selected = false;
            this.selected = value;
            if (value)
            {
                structure.selected_item = this;
                structure.MakeItemVisible(this);
            }
            structure.Refresh();
        }

        public void SetEnabled(bool isEnabled)
        {
            // Applies or removes the italic font and restored colour, then repaints.
            this.enabled = isEnabled;
			SetSpecialPropertiesIfDisabled();
            structure.Refresh();
        }

	
		public bool GetSelected() { return selected; }

        /// <summary>
        /// Takes a Clone of the owner's default item properties when there are any, otherwise a new
        /// ItemProperties. The link style is the owner's default.
        /// </summary>
        public StructureItem(Structure structure, string label) {
            this.structure = structure;
            this.label = label;
            this.link = structure.def_link;
            if (structure.def_itemproperties != null) this.properties = structure.def_itemproperties.Clone();
            else this.properties = new ItemProperties();
        }
        internal StructureItem(Structure structure): this(structure, string.Empty)
        {

        }

        /// <summary>
        /// All three tests use rectangles in unscrolled canvas coordinates, so the point must be in
        /// that space too. An item without children has no open point, and the root has no prune
        /// point.
        /// </summary>
        internal bool Contains(ref Point p) { return this.clientRectangle.Contains(p); }
        internal bool IsOpenPoint(ref Point p) { return (i_child != null && this.childPlusPointRectangle.Contains(p)); }
        internal bool IsPrunePoint(ref Point p) { return (i_parent != null && this.parentPlusPointRectangle.Contains(p)); }

        /// <summary>
        /// Returns true when the point hits this item. A hit on the open box toggles opened, even
        /// on a disabled item, and skips selection. Any other hit on an enabled item selects it,
        /// and a hit on the prune box also toggles pruning. A miss clears the owner's current
        /// selection and returns false.
        /// </summary>
        internal bool ClickHandler(ref Point p) {
            if (this.Contains(ref p)) {
                if (this.IsOpenPoint(ref p)) {
                    // OnOpenItem is raised only when opening, before the item opens, so handlers
                    // see the item still closed; a handler that opens it leaves it open.
                    bool open = !this.opened;
                    if (open) structure.OnOpenItem(this);
                    this.opened = open;

                    // Opening changes the subtree footprint, so the whole tree must be laid out
                    // again.
                    structure.recalculateSize = true;
                    structure.Refresh();
                    return true;
                }

                // A hit on a disabled item returns false and leaves the current selection as it
                // was.
                if (!this.enabled) return false;
                if (structure.selected_item != null) structure.selected_item.selected = false;
                this.selected = true;
                structure.selected_item = this;

                if (this.IsPrunePoint(ref p)) {
                    // pruned and membership in the owner's prunes list flip together.
                    if (this.pruned) structure.prunes.Remove(this);
                    else structure.prunes.Add(this);
                    this.pruned = !this.pruned;

                    structure.recalculateSize = true;
                }

                structure.Refresh();
                return true;

            }
            else {
                if (structure.selected_item != null) {
                    structure.selected_item.selected = false;
                    structure.selected_item = null;

                    structure.Refresh();
                }
                return false;
            }
        }

        /// <summary>
        /// On a layout pass, places this item from its parent and previous sibling, refreshes its
        /// rectangles and link points, and remeasures it if flagged. The root and pruned items keep
        /// their location. It then draws the link and, when near the viewport, the plus boxes,
        /// label and image.
        /// </summary>
        private void Paint(Graphics g) {
            if (this.structure.recalculateSize) {
                if (!this.pruned && this.i_parent != null) {
                    if (this.i_parent == null) return;
                    this.location = new Point(0, 0);

					if (this.structure.layout < Structure.RIGHT_HORIZONTAL) {
						// Children sit vindent below the parent's box; e.g. parent Y 0, height 54,
						// vindent 40 gives 94.
						this.location.Y = this.i_parent.location.Y + this.i_parent.size.Height + this.structure.properties.vindent;
						if (this.i_prev == null) {
							switch (this.structure.layout) {
								// DOWN layouts align the first child's left edge with the
								// parent's.
								case Structure.CENTER_DOWN:
								case Structure.RIGHT_DOWN:
									this.location.X = this.i_parent.location.X;
									break;
								case Structure.CENTER_CENTER:
								case Structure.RIGHT_CENTER:
									// CENTER layouts shift the first child left by half the
									// parent's spare width and right by half its own. Example:
									// parent X 100, maxWidth 300, width 60 gives lx0 120; child
									// maxWidth 100, width 40 gives rx0 30; X = 100-120+30 = 10.
									int lx0 = (this.i_parent.maxWidth - this.i_parent.size.Width) / 2;
									int rx0 = (this.maxWidth - this.size.Width) / 2;
									this.location.X = this.i_parent.location.X - lx0 + rx0;
									break;
								case Structure.CENTER_UP:
								case Structure.RIGHT_UP:
									// UP layouts use the whole spare width, aligning the subtree's
									// right side under the parent.
									lx0 = this.i_parent.maxWidth - this.i_parent.size.Width;
									rx0 = this.maxWidth - this.size.Width;
									this.location.X = this.i_parent.location.X - lx0 + rx0;
									break;
							}
						} else {
							switch (this.structure.layout) {
								case Structure.CENTER_DOWN:
								case Structure.RIGHT_DOWN:
									// Next sibling starts after the previous subtree and hindent;
									// e.g. prev X 10, maxWidth 100, hindent 20 gives 130.
									this.location.X = this.i_prev.location.X + this.i_prev.maxWidth + this.structure.properties.hindent;
									break;
								case Structure.CENTER_CENTER:
								case Structure.RIGHT_CENTER:
									// prev.X - lx is the previous subtree's left edge. Adding its
									// maxWidth and hindent reaches this subtree's left edge, and
									// rx centres the item within it.
									int lx = (this.i_prev.maxWidth - this.i_prev.size.Width) / 2;
									int rx = (this.maxWidth - this.size.Width) / 2;
									this.location.X = this.i_prev.location.X - lx + rx + this.i_prev.maxWidth + this.structure.properties.hindent;
									break;
								case Structure.CENTER_UP:
								case Structure.RIGHT_UP:
									// In UP layouts the previous item's right edge is also its
									// subtree's right edge, so this subtree starts hindent after
									// it.
									rx = this.maxWidth - this.size.Width;
									this.location.X = this.i_prev.location.X + rx + this.i_prev.size.Width + this.structure.properties.hindent;
									break;
							}
						}
					} else {
						// Horizontal layouts indent children by vhindent plus half the parent's
						// image width; the LEFT cases below override X.
						this.location.X = this.i_parent.location.X + this.structure.properties.vhindent + this.i_parent.imageWidth / 2;
						if (this.i_prev == null) {
							switch (this.structure.layout) {
								case Structure.RIGHT_HORIZONTAL:
								case Structure.RIGHT_HORIZONTAL_BOTTOM_LINES:
									// First child sits vvindent below the parent's box.
									this.location.Y = this.i_parent.location.Y + this.i_parent.size.Height + this.structure.properties.vvindent;
									break;
								case Structure.LEFT_HORIZONTAL:
								case Structure.LEFT_HORIZONTAL_BOTTOM_LINES:
									this.location.X = this.i_parent.location.X + this.i_parent.size.Width + this.structure.properties.vhindent;
									// Children sit right of the parent, and the block is centred
									// on it. Start at the parent's subtree top (parent Y minus
									// half its spare height), then move down by half this item's
									// spare height.
									this.location.Y = this.i_parent.location.Y - (this.i_parent.maxHeight - this.i_parent.size.Height) / 2 + (this.maxHeight - this.size.Height) / 2;
									break;
								case Structure.TOP_RIGHT_HORIZONTAL:
								case Structure.TOP_RIGHT_HORIZONTAL_BOTTOM_LINES:
									// Subtrees grow upward, so the parent's subtree top is its
									// bottom minus maxHeight. Each item sits at the bottom of its
									// own subtree. Example: parent Y 500, height 40, maxHeight
									// 200; child maxHeight 60, height 40 gives Y 360.
									this.location.Y = this.i_parent.location.Y + this.i_parent.size.Height - this.i_parent.maxHeight + this.maxHeight - this.size.Height;
									break;
							}
						} else {
							switch (this.structure.layout) {
								case Structure.RIGHT_HORIZONTAL:
								case Structure.RIGHT_HORIZONTAL_BOTTOM_LINES:
									// Next sibling goes below the previous subtree plus vvindent.
									this.location.Y = this.i_prev.location.Y + this.i_prev.maxHeight + this.structure.properties.vvindent;
									break;
								case Structure.LEFT_HORIZONTAL:
								case Structure.LEFT_HORIZONTAL_BOTTOM_LINES:
									this.location.X = this.i_parent.location.X + this.i_parent.size.Width + this.structure.properties.vhindent;
									// The previous item is centred in its subtree, so prev.Y +
									// (maxHeight + height)/2 is that subtree's bottom. This item
									// then moves down by vvindent plus half its own spare height.
									this.location.Y = this.i_prev.location.Y + (this.i_prev.maxHeight + this.i_prev.size.Height) / 2 + (this.maxHeight - this.size.Height) / 2 + this.structure.properties.vvindent;
									break;
								case Structure.TOP_RIGHT_HORIZONTAL:
								case Structure.TOP_RIGHT_HORIZONTAL_BOTTOM_LINES:
									// Starts vvindent below the previous item, then moves down by
									// its own spare height, since its children sit above it.
									this.location.Y = this.i_prev.location.Y + this.i_prev.size.Height + this.structure.properties.vvindent + this.maxHeight - this.size.Height;
									break;
							}
						}
					}
				}
				// Runs for every item on a layout pass, root and pruned ones included, so
				// rectangles and link points follow the current location.
				this.UpdateItemLocation();
                // Usually GetSize has already measured the item. This clears the flag that GetSize
                // restores.
                if (this.need_recalculateSize) this.RecalculateSize();
            }

			// Drawn before the visibility test; drawLink applies its own, wider bounds.
			this.drawLink(g);

            // Horizontal margin for the visibility test: the next sibling's width, or the control
            // width for a last child. Vertically, one control height is allowed past the viewport.
            int w = this.structure.Width;
            if (i_next != null) {
                w = i_next.clientRectangle.Width;
            }

            /* Draw itself if it is in visibility area */
            if (this.clientRectangle.Bottom <= this.structure.Height - StructureAutoScrollY + this.structure.Height &&
                this.clientRectangle.Right <= this.structure.Width - StructureAutoScrollX + w &&
                this.clientRectangle.Top >= -StructureAutoScrollY - this.structure.Height &&
                this.clientRectangle.Left >= -StructureAutoScrollX - w) {

                this.DrawParentPlus(g);
                this.DrawLabel(g);
                // Repositions the edit box each repaint while this item is being edited.
                if (this.edit_label) this.EditLabel();
                this.DrawImg(g);

                this.DrawChildPlus(g);
            }
        }

        /// <summary>
        /// All three steps derive from location and size only, so their order does not matter.
        /// </summary>
        private void UpdateItemLocation()
        {
            this.UpdateClientRectangle();
            this.CalculateParentLinkPoint();
            this.CalculateChildLinkPoint();
        }

        /// <summary>
        /// Vertical layouts add the two plus boxes to the height, horizontal layouts to the width.
        /// </summary>
        private void UpdateClientRectangle()
        {
            if (structure.layout < Structure.RIGHT_HORIZONTAL)
                this.clientRectangle = new Rectangle(location.X, location.Y, size.Width, size.Height + structure.properties.plus_width * 2 + structure.properties.plus_indent * 2);
            else
                this.clientRectangle = new Rectangle(location.X, location.Y, size.Width + structure.properties.plus_width * 2 + structure.properties.plus_indent * 2, size.Height);
        }

        /// <summary>
        /// Top-centre of the item in vertical layouts, left-middle in horizontal ones.
        /// </summary>
        private void CalculateParentLinkPoint()
        {
            this.parentLinkPoint = structure.layout < Structure.RIGHT_HORIZONTAL ?
                new Point(location.X + size.Width / 2, location.Y) :
                new Point(location.X, location.Y + size.Height / 2);
        }

        /// <summary>
        /// Vertical layouts use the bottom-centre of clientRectangle. RIGHT uses the item's bottom
        /// under the image centre, LEFT the right-middle of clientRectangle, and TOP_RIGHT the
        /// item's top above the image centre. Any other layout value keeps the previous point.
        /// </summary>
        private Point CalculateChildLinkPoint()
        {
            if (this.structure.layout < Structure.RIGHT_HORIZONTAL)
            {
                this.childLinkPoint = new Point(this.location.X + this.size.Width / 2, this.location.Y + this.size.Height + this.structure.properties.plus_width * 2 + this.structure.properties.plus_indent * 2);
            }
            else if (this.structure.layout == Structure.RIGHT_HORIZONTAL || this.structure.layout == Structure.RIGHT_HORIZONTAL_BOTTOM_LINES)
            {
                this.childLinkPoint = new Point(this.location.X + this.structure.properties.plus_width + this.imageWidth / 2, this.location.Y + this.size.Height);
            }
            else if (this.structure.layout == Structure.LEFT_HORIZONTAL || this.structure.layout == Structure.LEFT_HORIZONTAL_BOTTOM_LINES)
            {
                this.childLinkPoint = new Point(this.location.X + this.structure.properties.plus_width * 2 + this.structure.properties.plus_indent * 2 + this.size.Width, this.location.Y + this.size.Height / 2);
            }
            else if (this.structure.layout == Structure.TOP_RIGHT_HORIZONTAL || this.structure.layout == Structure.TOP_RIGHT_HORIZONTAL_BOTTOM_LINES)
            {
                this.childLinkPoint = new Point(this.location.X + this.structure.properties.plus_width + this.imageWidth / 2, this.location.Y);
            }

            return this.childLinkPoint;
        }

        /// <summary>
        /// Measures the label with TextRenderer when a font is set, otherwise as length times
        /// defCharWidth. Vertical layouts stack text over image; horizontal layouts put them side
        /// by side with text_hindent. Example: vertical, text 60x13, no image, text_vindent 2 gives
        /// 60x55.
        /// </summary>
        private void RecalculateSize() {
            if (this.properties.font != null) {
                SizeF sizeF = System.Windows.Forms.TextRenderer.MeasureText(label, properties.font);
                this.textWidth = (label == null) ? 0 : (int)sizeF.Width;
                this.textHeight = (int)properties.font.GetHeight();
            }
            else {
                this.textWidth = (label == null) ? 0 : label.Length * structure.properties.defCharWidth;
                this.textHeight = structure.properties.defCharHeight;
            }
            // Default box size, also used for the placeholder rectangle DrawImg draws when there
            // is no image.
            this.imageWidth = 44;
            this.imageHeight = 40;
            if (this.image != null) {
                int w = this.image.Width;
                if (w > -1) this.imageWidth = w;
                w = this.image.Height;
                if (w > -1) this.imageHeight = w;
            }
            if (this.structure.layout < Structure.RIGHT_HORIZONTAL) {
                this.size.Width = Math.Max(textWidth, imageWidth);
                this.size.Height = textHeight + imageHeight + structure.properties.text_vindent;
            } else {
                this.size.Width = this.textWidth + this.imageWidth + structure.properties.text_hindent;
                this.size.Height = Math.Max(textHeight, imageHeight);
            }
            this.UpdateClientRectangle();
            need_recalculateSize = false;
        }

        /// <summary>
        /// Skipped for the root and for pruned items, which hides a pruned item's link to its
        /// parent. The visibility margin is ten control sizes. The line runs from the parent's
        /// childLinkPoint to this item's parentLinkPoint, both converted to drawing coordinates.
        /// </summary>
        internal void drawLink(Graphics g) {  // draw link if allowed
            if (i_parent == null || pruned) return;
            if (this.clientRectangle.Bottom <= this.structure.Height*10 - this.StructureAutoScrollY &&
                this.clientRectangle.Right <= this.structure.Width*10 - this.StructureAutoScrollX &&
                this.clientRectangle.Top >= -this.StructureAutoScrollY - this.structure.Height*10 &&
                this.clientRectangle.Left >= -this.StructureAutoScrollX - this.structure.Height*10) {
                Point p0 = i_parent.childLinkPoint;
                Point p1 = this.parentLinkPoint;
                // Moves the start one pixel toward the children: down for vertical and RIGHT
                // layouts, up for TOP_RIGHT, right for LEFT.
                if (this.structure.layout < Structure.RIGHT_HORIZONTAL || this.structure.layout == Structure.RIGHT_HORIZONTAL || this.structure.layout == Structure.RIGHT_HORIZONTAL_BOTTOM_LINES) p0.Y += 1;
                else if (this.structure.layout == Structure.TOP_RIGHT_HORIZONTAL || this.structure.layout == Structure.TOP_RIGHT_HORIZONTAL_BOTTOM_LINES) p0.Y -= 1;
                else if (this.structure.layout == Structure.LEFT_HORIZONTAL || this.structure.layout == Structure.LEFT_HORIZONTAL_BOTTOM_LINES) p0.X += 1;
                p0 = new Point(p0.X + StructureAutoScrollX, p0.Y + StructureAutoScrollY);
                p1 = new Point(p1.X + StructureAutoScrollX, p1.Y + StructureAutoScrollY);
                this.drawLine(g, p0, p1);
            }
        }

        /// <summary>
        /// CENTER layouts draw an elbow: down to the mid height, across, then down. Example:
        /// (100,80) to (40,120) bends at Y 100. The right and top BOTTOM_LINES layouts draw an L,
        /// vertical then horizontal. LEFT_HORIZONTAL_BOTTOM_LINES bends at the mid X. Any other
        /// layout draws a straight line.
        /// </summary>
        private void drawLine(Graphics g, Point p0, Point p1) {
            Pen pen = new Pen(this.link.color);
            if (this.structure.layout == Structure.CENTER_UP || this.structure.layout == Structure.CENTER_CENTER || this.structure.layout == Structure.CENTER_DOWN) {
                int midY = (p0.Y + p1.Y) / 2;
                g.DrawLine(pen, p0.X, p0.Y, p0.X, midY);
                g.DrawLine(pen, p0.X, midY, p1.X, midY);
                g.DrawLine(pen, p1.X, midY, p1.X, p1.Y);
            }
            else if (this.structure.layout == Structure.RIGHT_HORIZONTAL_BOTTOM_LINES || this.structure.layout == Structure.TOP_RIGHT_HORIZONTAL_BOTTOM_LINES) {
                g.DrawLine(pen, p0.X, p0.Y, p0.X, p1.Y);
                g.DrawLine(pen, p0.X, p1.Y, p1.X, p1.Y);
            }
            else if (this.structure.layout == Structure.LEFT_HORIZONTAL_BOTTOM_LINES) {
                int midX = (p0.X + p1.X) / 2;
                g.DrawLine(pen, p0.X, p0.Y, midX, p0.Y);
                g.DrawLine(pen, midX, p0.Y, midX, p1.Y);
                g.DrawLine(pen, midX, p1.Y, p1.X, p1.Y);
            }
            else {
                g.DrawLine(pen, p0.X, p0.Y, p1.X, p1.Y);
            }
        }

        /// <summary>
        /// The prune box shows a plus while the item is pruned, a minus otherwise.
        /// </summary>
        private void DrawParentPlus(Graphics g) {
            if (this.i_parent == null) return;

            Point point = this.GetParentPlusPoint();
            point = new Point(point.X + this.StructureAutoScrollX, point.Y + this.StructureAutoScrollY);
            DrawPlus(g, ref point, pruned);

        }
        /// <summary>
        /// The open box shows a plus while the item is closed, a minus otherwise.
        /// </summary>
        private void DrawChildPlus(Graphics g) {
            if (this.i_child == null) return;

            Point point = this.GetChildPlusPoint();
            point = new Point(point.X + this.StructureAutoScrollX, point.Y + this.StructureAutoScrollY);
            DrawPlus(g, ref point, !opened);

        }

        /// <summary>
        /// Square of plus_width with a horizontal bar inset 2 pixels; a plus adds the vertical bar.
        /// Example: plus_width 8 at (10,10) draws the bar from (12,14) to (16,14).
        /// </summary>
        private void DrawPlus(Graphics g, ref Point p, bool plus) {
            using (pen = new Pen(structure.properties.plus_bordercolor)) {
                g.DrawRectangle(pen, p.X, p.Y, this.structure.properties.plus_width, this.structure.properties.plus_width);
                g.DrawLine(pen, p.X + 2, p.Y + this.structure.properties.plus_width / 2, p.X + this.structure.properties.plus_width - 2, p.Y + this.structure.properties.plus_width / 2);
                if (plus) {
                    g.DrawLine(pen, p.X + this.structure.properties.plus_width / 2, p.Y + 2, p.X + this.structure.properties.plus_width / 2, p.Y + this.structure.properties.plus_width - 2);
                }
            }
        }

        /// <summary>
        /// p is the text baseline. In vertical layouts it is centred on parentLinkPoint, below the
        /// prune box, with the label above the image. In horizontal layouts it sits after the prune
        /// box, image and text_hindent, centred vertically. The selection fill covers from the
        /// baseline up textHeight.
        /// </summary>
        private void DrawLabel(Graphics g) {
            if (this.label == null) return;
            Point p = new Point(new Size(this.location));
            if (this.structure.layout < Structure.RIGHT_HORIZONTAL) {
                p = parentLinkPoint;
                p.X -= this.textWidth / 2;
                p.Y += this.structure.properties.plus_width + this.structure.properties.plus_indent + this.textHeight;
            } else {
                p.X += this.structure.properties.plus_width + this.structure.properties.plus_indent + this.imageWidth + this.structure.properties.text_hindent;
                p.Y += (size.Height + this.textHeight) / 2;
            }
            p = new Point(p.X + this.StructureAutoScrollX, p.Y + this.StructureAutoScrollY);
            Color textColor;
            if (selected) {
                g.FillRectangle(new SolidBrush(properties.selBgColor), p.X - 1, p.Y - this.textHeight, this.textWidth + 2, this.textHeight);
                textColor = properties.selTextColor;
            } else textColor = properties.textColor;
            // A hatch brush whose two colours match fills as one colour. The text top is lifted 2
            // pixels plus the default font height above the baseline.
            g.DrawString(this.label, properties.font, new System.Drawing.Drawing2D.HatchBrush(System.Drawing.Drawing2D.HatchStyle.Plaid, textColor, textColor), p.X, p.Y - 2 - font.GetHeight());

        }

        /// <summary>
        /// In vertical layouts the image is centred horizontally below the label; in horizontal
        /// layouts it follows the prune box, centred vertically. A selected image gets an outline
        /// in selBgColor. Without an image a 44x40 outline is drawn in selBgColor or
        /// imgBorderColor.
        /// </summary>
        internal void DrawImg(Graphics g) {
            if (this.image != null) {
                Point point = new Point(new Size(location));
                if (this.structure.layout < Structure.RIGHT_HORIZONTAL) {
                    point.X += (size.Width - this.imageWidth) / 2;
                    point.Y += this.structure.properties.plus_width + this.structure.properties.plus_indent + this.textHeight + this.structure.properties.text_vindent;
                } else {
                    point.X += this.structure.properties.plus_width + this.structure.properties.plus_indent;
                    point.Y += (size.Height - this.imageHeight) / 2;
                }
                point = new Point(point.X + StructureAutoScrollX, point.Y + StructureAutoScrollY);
                g.DrawImage(this.image, point.X, point.Y);
                if (this.selected) {
                    g.DrawRectangle(new Pen(properties.selBgColor), point.X, point.Y, imageWidth, imageHeight);
                }
            } else {
                Point p = new Point(new Size(location));
                if (structure.layout < Structure.RIGHT_HORIZONTAL) {
                    p.Y += structure.properties.plus_width + structure.properties.plus_indent + textHeight + structure.properties.text_vindent;
                } else {
                    p.X += structure.properties.plus_width + structure.properties.plus_indent;
                    p.Y += (size.Height - imageHeight) / 2;
                }
                p = new Point(p.X + StructureAutoScrollX, p.Y + StructureAutoScrollY);
                g.DrawRectangle(new Pen(this.selected ? this.properties.selBgColor : this.properties.imgBorderColor), p.X, p.Y, 44, 40);
            }
        }

        /// <summary>
        /// Pre-order walk: each item paints before its children, and siblings go in order. Paint's
        /// placement relies on this, since it reads the parent's and previous sibling's location.
        /// Descendants of closed items are neither placed nor drawn.
        /// </summary>
        internal void PaintAll(Graphics g) {
            this.Paint(g);
            if(this.opened) {
                for (StructureItem i = this.i_child; i != null; i = i.i_next) {
                    i.PaintAll(g);
                }
            }
        }

        public void SetUserdata(string key, string value) {
            // Overwrites any existing value for the key.
            this.userdata[key] = value;
        }
        public string GetUserdata(string key) {
            string result;
            // A missing key leaves result null.
            userdata.TryGetValue(key, out result);
            return result;
        }
        /// <summary>
        /// When the owner's BeginEdit refuses, edit mode is dropped and the box is not moved.
        /// Otherwise the box gets this label, fully selected, and is placed over the label's drawn
        /// text.
        /// </summary>
        public void EditLabel() { // this item is set to start editing
            // turn off editing of current; a repaint calls this again for the item being edited,
            // which then only moves the text box and keeps what was typed
            if (this.structure.edited_item != null && this.structure.edited_item != this) {
                this.structure.edited_item.label = this.structure.tf.Text;
                this.structure.TurnEditOff();
            }
            this.edit_label = true;
            // request structure
            if (this.structure.edited_item != this) {
                if (this.structure.edited_item != null) this.structure.SubmitEdit();

                if (!this.structure.BeginEdit(this)) {
                    edit_label = false;
                    return;
                }
                else this.structure.edited_item = this;
                this.structure.tf.Text = this.label;
                this.structure.tf.SelectAll();
            }
            // Same baseline computation as DrawLabel, so the box covers the drawn text with one
            // spare pixel on each side.
            Point p = new Point(new Size(location));
            if (structure.layout < Structure.RIGHT_HORIZONTAL) {
                p = parentLinkPoint;
                p.X -= textWidth / 2;
                p.Y += structure.properties.plus_width + structure.properties.plus_indent + textHeight;
            } else {
                p.X += structure.properties.plus_width + structure.properties.plus_indent + imageWidth + structure.properties.text_hindent;
                p.Y += (size.Height + textHeight) / 2;
            }

            Point autoScrollPoint = structure.AutoScrollPosition;
            p.Offset(autoScrollPoint.X, this.structure.AutoScrollPosition.Y);

            this.structure.tf.Bounds = new Rectangle(p.X - 1, p.Y - textHeight, textWidth + 2, textHeight + 2);
            if (!this.structure.tf.Visible) this.structure.tf.Visible = true;
            this.structure.tf.Focus();
        }

        // return item node
        public StructureItem GetItem(string id) {
            StructureItem i = this;
            // Matches either id or uniqueId, ignoring case, depth-first in child order; an item
            // without an id is passed over.
            if (string.Equals(i.id, id, StringComparison.OrdinalIgnoreCase)||i.uniqueId.Equals(id, StringComparison.OrdinalIgnoreCase))   {
                return i;
            }
            // Closed and pruned subtrees are searched too. Only this item's own subtree is
            // searched, not its following siblings.
            i = i.i_child;
            while(i != null) {
                StructureItem result = i.GetItem(id);
                if (result != null) return result;
                i = i.i_next;
            }
            return null;
        }

        /// <summary>
        /// Explicit interface member so COM callers get the interface type.
        /// </summary>
        IStructureItemComIncoming IStructureItemComIncoming.GetItem(string id) {
            return this.GetItem(id);
        }

        /// <summary>
        /// Inserts directly after this item in the sibling chain, under the same parent, and
        /// repaints.
        /// </summary>
        public StructureItem AddNextItem(string label) {
            var result = AddNextItemWithoutRefresh(label);
            this.structure.Refresh();
            return result;
        }

        private StructureItem AddNextItemWithoutRefresh(string label)
        {
            StructureItem result = new StructureItem(this.structure, label);
            result.i_parent = this.i_parent;
            result.i_prev = this;
            result.i_next = this.i_next;
            // Assumes this item has a parent; i_last_child moves only when this item was the last
            // child.
            if (this.i_next != null) this.i_next.i_prev = result;
            else this.i_parent.i_last_child = result;
            this.i_next = result;
            return result;
        }

        IStructureItemComIncoming IStructureItemComIncoming.AddNextItem(string label) {
            return this.AddNextItem(label);
        }

        public StructureItem AddChildItem(string label) {
            var result = this.AddChildItemWithoutRefresh(label);
            this.structure.recalculateSize = true;
            this.structure.Refresh();
            return result;
        }

        /// <summary>
        /// Appends at the end via i_last_child. The first child sets both i_child and i_last_child.
        /// Later children go through AddNextItemWithoutRefresh on the last child, whose parent is
        /// this item, so i_last_child moves to the new item.
        /// </summary>
        private StructureItem AddChildItemWithoutRefresh(string label)
        {
            StructureItem lastChild = i_last_child;
            if (lastChild == null)
            {
                lastChild = new StructureItem(this.structure, label);
                lastChild.i_parent = this;
                i_child = lastChild;
                i_last_child = lastChild;
                return lastChild;
            }
            return lastChild.AddNextItemWithoutRefresh(label);
        }

        /// <summary>
        /// For each relatedItems/Item element in document order, appends a child, fills it from the
        /// element and recurses into the element's own relatedItems. An element without loaded="1"
        /// then gets a placeholder child, added after any children read from the XML.
        /// </summary>
        internal void AddChildItemsRecursive(XmlNode parentNode)
        {
            XmlNodeList itemNodes = parentNode.SelectNodes("relatedItems/Item");

            for (int i=0; i < itemNodes.Count; i++)
            {
                XmlElement itemNode = (XmlElement)itemNodes[i];
                StructureItem structureItem = this.AddChildItemWithoutRefresh(string.Empty);
                structureItem.InitItem(itemNode);
                structureItem.AddChildItemsRecursive(itemNode);

                if (itemNode.GetAttribute("loaded") != "1")
                    this.AddStub(structureItem);
            }
        }

        /// <summary>
        /// The stub id joins the item's id and this item's counter, e.g. item A with counter 0
        /// gives stub_A_0. The id is stored both on the stub and under stubID on the item, so
        /// GetItem can later find the stub by it.
        /// </summary>
        void AddStub(StructureItem item)
        {
            if (item == null) return;
            StructureItem stubItem = item.AddChildItemWithoutRefresh("Loading ...");
            string stubId = "stub_" + item.GetId() + "_" + counter;
            counter++;
            item.SetUserdata("stubID", stubId);
            stubItem.SetId(stubId);
            stubItem.SetImageSRC("../images/Item-large/method.gif");
        }

        /// <summary>
        /// LoadXml throws on malformed text before any child is added. Only this item is expanded,
        /// which raises OnOpenItem and triggers layout.
        /// </summary>
        public void AddChildItemsFromXML(string childItemsXml)
        {
            XmlDocument doc = WindowsAuthenticationHelper.CreateXmlDocument();
            doc.LoadXml(childItemsXml);
            this.AddChildItemsRecursive(doc.DocumentElement);
            this.Expand(false);
        }

        IStructureItemComIncoming IStructureItemComIncoming.AddChildItem(string label) {
            return this.AddChildItem(label);
        }

        public void UpdateProperties(string bgColor, string selBgColor, string textColor, string selTextColor, string font) {
            // Layout and repaint happen only when Update reports a change.
            if (!this.properties.Update(bgColor, selBgColor, textColor, selTextColor, font)) return;
            structure.recalculateSize = true;
            structure.Refresh();
        }


        /// <summary>
        /// Removing the root clears the whole control. Otherwise the item drops out of selection,
        /// editing and the prune list and is unlinked from its parent and siblings. It keeps its
        /// own i_ links and its subtree.
        /// </summary>
        public void Remove() {
            if (this == structure.root) {
                this.structure.Clear();
                return;
            }
            if (structure.selected_item == this) structure.selected_item = null;
            if (structure.edited_item == this) structure.TurnEditOff();
            structure.prunes.Remove(this);
            if (this.i_parent != null) {
                // The parent's first and last pointers move to the neighbours; removing an only
                // child leaves both null.
                if (this.i_parent.i_child == this) this.i_parent.i_child = this.i_next;
                if (this.i_parent.i_last_child == this) this.i_parent.i_last_child = this.i_prev;
            }
            if (this.i_prev != null) this.i_prev.i_next = this.i_next;
            if (this.i_next != null) this.i_next.i_prev = this.i_prev;

            structure.recalculateSize = true;
            structure.Refresh();
        }

        /// <summary>
        /// Sets the flag without raising events; with withChildren it recurses into every
        /// descendant, closed or not.
        /// </summary>
        private void open_internal(bool val, bool withChildren) {
            this.opened = val;
            if (withChildren) {
                for (StructureItem i = this.i_child; i != null; i = i.i_next) {
                    i.open_internal(val, withChildren);
                }
            }
        }

        /// <summary>
        /// OnOpenItem is raised once, after the flag changes, even when descendants are opened too.
        /// </summary>
        public void Expand(bool withChildren) {
            this.open_internal(true, withChildren);
            this.structure.OnOpenItem(this);
            this.structure.recalculateSize = true;
            this.structure.Refresh();
        }
        /// <summary>
        /// Raises OnOpenItem as well, though the item closes.
        /// </summary>
        public void Collapse(bool withChildren) {
            this.open_internal(false, withChildren);
            this.structure.OnOpenItem(this);
            this.structure.recalculateSize = true;
            this.structure.Refresh();
        }

        /// <summary>
        /// Returns "X,Y" of the open box's top-left in drawing coordinates. It uses the current
        /// childLinkPoint, so it reflects the last layout, and it also updates the hit rectangle.
        /// </summary>
        public string GetOpenPointCoords()
        {
            Point openPointCoords = this.GetChildPlusPoint();
            return string.Format("{0},{1}", openPointCoords.X + this.StructureAutoScrollX, openPointCoords.Y + this.StructureAutoScrollY);
        }

        /// <summary>
        /// Same as GetOpenPointCoords for the prune box, from parentLinkPoint.
        /// </summary>
        public string GetPrunePointCoords()
        {
            Point prunePointCoords = this.GetParentPlusPoint();
            return string.Format("{0},{1}", prunePointCoords.X + this.StructureAutoScrollX, prunePointCoords.Y + this.StructureAutoScrollY);
        }

        public bool IsOpened()
        {
            return opened;
        }

        public string GetBounds()
        {
            // GetSize recomputes the subtree, so the width and height returned are the footprint
            // of this item with its opened descendants, not of the item alone.
            Size itemSize = this.GetSize();

            // location + autoscroll - т.к. при создании структуры криво рассчитывается размер canvas'а,
            // то для того чтобы привести в соответствие с оным вычитается пзиция автоскролла
            return string.Format("{0},{1},{2},{3}", this.location.X + this.StructureAutoScrollX, this.location.Y + this.StructureAutoScrollY, itemSize.Width, itemSize.Height);
        }
    }
}

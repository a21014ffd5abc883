/*
 * Builds a Windows Forms menu hierarchy that is exposed to COM. A MenuBar strip holds
 * MenuBarElement entries, and each entry holds drop-down children: plain items, submenus, check
 * items and separators. Every element keeps a reference to its owning MainMenu and, on
 * construction, writes itself into that menu's shared dictionaries (allObjects plus menus, items
 * or menubars) keyed by its id, so a reused id replaces the earlier entry. Clicks and drop-down
 * openings are routed back to MainMenu handlers. MenuItemHelper hands elements out through the
 * COM-facing interface, and ClickThroughSupport lets the click that activates a window also reach
 * the menu.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;


namespace Aras.Client.Controls
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.Guid("F14FE9C8-AAB9-4e68-B9D1-35684993A2F3")]
    public class MenuBar : MenuStrip, IMenuContainerComIncoming, IMenuElementBaseComIncoming, IMenuElement
    {
        /// <summary>
        /// Owning MainMenu whose dictionaries record every element created under this bar.
        /// </summary>
        internal MainMenu parent;
        /// <summary>
        /// Key under which this bar is registered in the owner's allObjects and menubars
        /// dictionaries.
        /// </summary>
        internal string id;

        #region IMenuElementComIncoming Members

        public bool IsItem()
        {
            return false;
        }

        /// <summary>
        /// A bar has no display name, so both name accessors throw MenuException instead of
        /// returning a value.
        /// </summary>
        public void SetItemName(System.String name)
        {
            throw new MenuException("NAME is't property of menubar");
        }

        public System.String GetItemName()
        {
            throw new MenuException("NAME is't property of menubar");
        }

        #endregion

        #region IMenuElementBaseComIncoming Members

        public System.String GetId()
        {
            return id;
        }


        /// <summary>
        /// The bar is the root of the tree, so callers walking up through GetParentItem stop when
        /// they receive null.
        /// </summary>
        public IMenuElementBaseComIncoming GetParentItem()
        {
            return null;
        }

        #endregion

        #region IMenuContainer Members

        public int GetItemsCount()
        {
            return Items.Count;
        }

        #endregion

        /// <summary>
        /// Registration happens before any items are added, so the bar can be found by id as soon
        /// as it exists; an existing bar with the same id is overwritten in both dictionaries.
        /// </summary>
        internal MenuBar(MainMenu parent, System.String id)
        {
            this.parent = parent;
            this.id = id;
            this.RenderMode = ToolStripRenderMode.Professional;
            parent.allObjects[id] = this;
            parent.menubars[id] = this;
        }

        public virtual bool IsMenubar()
        {
            return true;
        }

        public virtual bool IsMenu()
        {
            return false;
        }

        /// <summary>
        /// Each child must implement IMenuElement or the cast throws InvalidCastException; an index
        /// outside Items throws from the collection, and a child of a type MenuItemHelper does not
        /// recognise comes back as null.
        /// </summary>
        public IMenuElementBaseComIncoming GetItemAt(int num)
        {
            return MenuItemHelper.ConvertToBaseComIncoming((IMenuElement)Items[num]);
        }

        /// <summary>
        /// Linear scan that returns the first direct child whose id matches exactly; children with
        /// a null id are skipped, and deeper levels are not searched.
        /// </summary>
        public IMenuElementBaseComIncoming FindItem(System.String id)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                System.String _id = ((IMenuElement)Items[i]).GetId();

                if (_id != null && _id.Equals(id))
                {
                    return MenuItemHelper.ConvertToBaseComIncoming((IMenuElement)Items[i]);
                }
            }

            return null;
        }

        /// <summary>
        /// Matches children by display text. A child whose GetItemName throws MenuException ends
        /// the whole search, and null is returned rather than the exception propagating.
        /// </summary>
        public IMenuElementBaseComIncoming FindItemName(System.String name)
        {
            try
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    System.String itemName = ((IMenuElement)Items[i]).GetItemName();

                    if (itemName != null && itemName.Equals(name))
                    {
                        return MenuItemHelper.ConvertToBaseComIncoming((IMenuElement)Items[i]);
                    }
                }
            }
            catch (MenuException) { }

            return null;
        }

        /// <summary>
        /// Creates an entry that opens a drop-down and appends it to the end of the bar. The
        /// MenuBarElement constructor already registers it under id in allObjects and menus.
        /// </summary>
        public IMenuElementBaseComIncoming AddSubmenu(System.String text, System.String id, bool isEnabled, [Optional]System.Object pos)
        {
            MenuBarElement element = new MenuBarElement(parent, this, id, text, isEnabled, true);
            Items.Add((ToolStripItem)element);
            parent.allObjects[id] = element;
            parent.menus[id] = element;
            Invalidate();

            return element;
        }

        /// <summary>
        /// Creates a clickable entry without a drop-down and registers it under id in the owner's
        /// items dictionary.
        /// </summary>
        public IMenuElementBaseComIncoming AddItem(System.String text, System.String id, bool isEnabled, [Optional]System.Object pos)
        {
            MenuBarElement element = new MenuBarElement(parent, this, id, text, isEnabled, false);

            Items.Add((ToolStripItem)element);

            int intPos;
            // A COM caller that omits pos passes System.Reflection.Missing, which maps to -1 and
            // leaves the item at the end of the strip. Any other value must be a boxed int, or the
            // unboxing throws InvalidCastException.
            if (pos is System.Reflection.Missing) intPos = -1;
            else intPos = (int)pos;
            if (intPos >= 0) Items.Insert(intPos, (ToolStripItem)element);

            parent.allObjects[id] = element;
            parent.items[id] = element;
            Invalidate();

            return element;
        }

        /// <summary>
        /// Ids are compared with exact string equality against a snapshot of the children.
        /// </summary>
        public virtual void DeleteItem(System.String id)
        {
            // The snapshot is typed as IMenuElement so each child can be asked for its id; a child
            // that does not implement that interface makes CopyTo throw.
            IMenuElement[] items = new IMenuElement[Items.Count];
            Items.CopyTo(items, 0);

            for (int i = 0; i < items.Length; i++)
            {
                if (items[i].GetId().Equals(id))
                {
                    Items.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Removes by position; an index outside the collection throws ArgumentOutOfRangeException.
        /// </summary>
        public virtual void DeleteItemAt(int pos)
        {
            Items.RemoveAt(pos);
        }

        /// <summary>
        /// The bar accepts only entries from AddItem and AddSubmenu; separators and check items
        /// belong inside an entry's drop-down.
        /// </summary>
        public virtual void AddSeparatorItem([Optional]System.Object pos)
        {
            throw new MenuException("Menubar doesn't support separators");
        }

        public IMenuElementBaseComIncoming AddCheckItem(System.String text, System.String id, bool isChecked, bool isEnabled, [Optional]System.Object pos)
        {
            throw new MenuException("Menubar doesn't support check items");
        }

        #region IMenuElementCore Members

        /**
         * Sets the label to the the idemified menu element
         */
        public void SetLabel(System.String label)
        {
            // Sets the control's Name rather than its displayed text, because the bar itself shows
            // no label.
            this.Name = label;
        }

        public void SetEnableFlag(bool isEnabled)
        {
            this.Enabled = isEnabled;
        }

        public void SetEnabled(bool b)
        {
            Enabled = b;
        }

        public void SetVisible(bool value)
        {
        }

        public bool IsVisible()
        {
            return true;
        }
        #endregion

        /// <summary>
        /// The base handler runs first so it can set the result for WM_MOUSEACTIVATE. The helper
        /// then adjusts that result; in the opposite order the base call would overwrite the
        /// change.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            ClickThroughSupport.OnMouseActivateNotification(MainMenu.ClickThrough, ref m);
        }
    }

    /// <summary>
    /// Divider inside a drop-down. It has no separate id field: its Name serves as both id and item
    /// name.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.Guid("756304DB-09F8-4129-A0FC-4401D909D4C9")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class MenuSeparator : ToolStripSeparator, IMenuElementComIncoming, IMenuElementBaseComIncoming, IMenuElement
    {
        MainMenu parent;
        IMenuElement parentMenu;

        internal MenuSeparator(MainMenu parent, IMenuElement parentMenu)
        {
            this.parent = parent;
            this.parentMenu = parentMenu;
        }

        #region IMenuElementComIncoming Members

        public bool IsItem()
        {
            return true;
        }

        public void SetItemName(System.String name)
        {
            this.Name = name;
        }

        public System.String GetItemName()
        {
            return this.Name;
        }

        #endregion

        #region IMenuElementBaseComIncoming Members

        /// <summary>
        /// Because the id is the Name, calling SetItemName also changes the id that FindItem and
        /// DeleteItem match against.
        /// </summary>
        public String GetId()
        {
            return this.Name;
        }

        public IMenuElementBaseComIncoming GetParentItem()
        {
            return MenuItemHelper.ConvertToBaseComIncoming(parentMenu);
        }

        #endregion

        public bool IsMenubar()
        {
            return false;
        }

        public bool IsMenu()
        {
            return false;
        }

        #region IMenuElement Members

        /// <summary>
        /// Separators have no enabled state or label, so these interface members do nothing.
        /// </summary>
        public void SetEnableFlag(bool isEnabled)
        {
        }

        public void SetEnabled(bool b)
        {
        }

        public void SetLabel(string label)
        {
        }

        #endregion
    }

    /// <summary>
    /// Drop-down item with a check mark. It is created by MenuBarElement.AddCheckItem and
    /// registered in the owner's items dictionary.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("841B1648-FDA2-4e82-B1C5-2F8C5DF66DB8")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class MenuCheckElement : ToolStripMenuItem, IMenuCheckedElementComIncoming, IMenuElementBaseComIncoming, IMenuElement
    {
        internal MainMenu parent;
        internal System.String id;

        internal IMenuElement parentMenu;

        #region IMenuElementComIncoming Members

        public bool IsItem()
        {
            return true;
        }

        public void SetItemName(System.String name)
        {
            Text = name;
        }

        public System.String GetItemName()
        {
            return this.Text;
        }

        #endregion

        #region IMenuElementBaseComIncoming Members

        public System.String GetId()
        {
            return id;
        }


        public IMenuElementBaseComIncoming GetParentItem()
        {
            return MenuItemHelper.ConvertToBaseComIncoming(parentMenu);
        }

        #endregion

        /// <summary>
        /// Only a boxed bool is accepted. Null, or any other type (for example the string "true"),
        /// leaves the item unchecked because the failed unboxing is caught and newState stays
        /// false.
        /// </summary>
        public void SetState(System.Object b)
        {
            bool newState = false;
            if (b != null)
            {
                try
                {
                    newState = (System.Boolean)b;
                }
                catch (System.InvalidCastException) { }
            }
            Checked = newState;
        }

        /// <summary>
        /// Write-only counterpart of SetEnableFlag for callers that set the flag as a property.
        /// </summary>
        public virtual bool EnableFlag
        {
            set
            {
                this.Enabled = value;
            }
        }

        /// <summary>
        /// base(name) makes name the displayed text. Checked is set from isChecked before the Click
        /// handler is attached, so the initial state raises no notifications.
        /// </summary>
        internal MenuCheckElement(MainMenu parent, IMenuElement parentMenu, System.String id, System.String name, bool isChecked, bool isEnabled)
            : base(name)
        {
            this.Enabled = isEnabled;
            Checked = isChecked;
            this.parent = parent;
            this.id = id;
            this.parentMenu = parentMenu;

            parent.allObjects[id] = this;
            parent.items[id] = this;
            Click += new System.EventHandler(MenuCheckItem_Click);
        }

        public virtual bool IsMenubar()
        {
            return false;
        }

        public virtual bool IsMenu()
        {
            return false;
        }

        /// <summary>
        /// Notifies the owner in a fixed order: first the generic action, then the state change.
        /// The same sender is passed to both, so the handlers can read Checked from it.
        /// </summary>
        private void MenuCheckItem_Click(System.Object sender, System.EventArgs e)
        {
            parent.actionPerformed(sender, e);
            parent.itemStateChanged(sender, e);
        }

        public void SetEnabled(bool b)
        {
            Enabled = b;
        }

        public bool GetCheck()
        {
            return Checked;
        }

        public void SetLabel(string label)
        {
            Text = label;
        }

        public void SetEnableFlag(bool isEnabled)
        {
            Enabled = isEnabled;
        }
    }

    /// <summary>
    /// Returns the same object typed as the COM-facing interface. A null input, or an element that
    /// is none of the six listed types, yields null.
    /// </summary>
    internal abstract class MenuItemHelper
    {
        internal static IMenuElementBaseComIncoming ConvertToBaseComIncoming(IMenuElement menuElement)
        {
            if (menuElement == null)
                return null;

            // The types are tested in turn, and the first successful "as" conversion decides the
            // result.
            MenuElement me = menuElement as MenuElement;
            if (me != null)
                return (IMenuElementBaseComIncoming)me;

            Menu item = menuElement as Menu;
            if (item != null)
                return (IMenuElementBaseComIncoming)item;

            MenuBar menubar = menuElement as MenuBar;
            if (menubar != null)
                return (IMenuElementBaseComIncoming)menubar;

            MenuBarElement menuBarElement = menuElement as MenuBarElement;
            if (menuBarElement != null)
                return (IMenuElementBaseComIncoming)menuBarElement;

            MenuCheckElement menuCheckElement = menuElement as MenuCheckElement;
            if (menuCheckElement != null)
                return (IMenuElementBaseComIncoming)menuCheckElement;

            MenuSeparator separator = menuElement as MenuSeparator;
            if (separator != null)
                return (IMenuElementBaseComIncoming)separator;

            return null;
        }
    }

    /// <summary>
    /// Entry shown directly on a MenuBar. Depending on hasSubmenu, it either opens a drop-down,
    /// whose children are managed through the container methods below, or acts as a clickable item.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("4BE5496F-D8A7-47c6-9C02-A649BBD312BA")]
    public class MenuBarElement : ToolStripMenuItem, IMenuContainerComIncoming, IMenuElementBaseComIncoming, IMenuElement
    {
        const int WM_CONTEXTMENU = 0x007B;

        internal const System.String strNOT_MENU = "Item doesn't support menu operations";

        internal const System.String strNO_SUBITEMS = "Item has no subitems";

        internal System.String id;
        internal MainMenu parent;
        internal MenuBar parentMenu;
        /// <summary>
        /// The character that followed the first '&amp;' in the constructor's name argument, with
        /// shortcutPos holding its index in the stripped text.
        /// </summary>
        internal char shortcutChar;
        /// <summary>
        /// Chosen at construction. It decides which owner dictionary holds the entry and whether it
        /// reacts to Click or DropDownOpening.
        /// </summary>
        internal bool hasSubmenu;

        #region IMenuElementComIncoming Members

        public bool IsItem()
        {
            return true;
        }

        public void SetItemName(System.String name)
        {
            Text = name;
            Invalidate();
        }

        public System.String GetItemName()
        {
            return this.Text;
        }

        #endregion

        #region IMenuElementBaseComIncoming Members

        public System.String GetId()
        {
            return this.id;
        }


        public IMenuElementBaseComIncoming GetParentItem()
        {
            return this.parentMenu;
        }

        #endregion

        #region IMenuContainer Members

        public int GetItemsCount()
        {
            if (ContextMenu == null)
            {
                throw new MenuException(strNO_SUBITEMS);
            }

            return ContextMenu.MenuItems.Count;
        }

        #endregion

        #region IMenuElement Members

        public void SetEnableFlag(bool isEnabled)
        {
            this.Enabled = isEnabled;
        }

        /// <summary>
        /// After the visibility change, the owning MainMenu is invalidated as well as this item.
        /// </summary>
        public void SetVisible(bool value)
        {
            this.Visible = value;
            this.parent.Invalidate();
        }

        public bool IsVisible()
        {
            return Visible;
        }

        internal int shortcutPos = -1;
        #endregion

        /// <summary>
        /// Registers the entry under id in allObjects, and in either menus or items depending on
        /// hasSubmenu.
        /// </summary>
        internal MenuBarElement(MainMenu parent, MenuBar parentMenu, System.String id, System.String name, bool isEnabled, bool hasSubmenu)
        {
            this.parent = parent;
            this.parentMenu = parentMenu;
            this.id = id;
            this.hasSubmenu = hasSubmenu;

            int pos;
            // Only the first '&' is removed. For "&File", pos is 0, Text becomes "File",
            // shortcutChar is 'F' and shortcutPos is 0. For "A&&B", Text becomes "A&B" and
            // shortcutChar is '&'.
            if ((pos = name.IndexOf("&")) != -1)
            {
                name = name.Substring(0, pos) + name.Substring(pos + 1);
                shortcutChar = name[pos];
                shortcutPos = pos;
            }

            Text = name;
            Enabled = isEnabled;
            parent.allObjects[id] = this;

            // A drop-down entry calls the owner's Menu_Popup just before it opens; a plain entry
            // sends its clicks to actionPerformed.
            if (hasSubmenu)
            {
                parent.menus[id] = this;
                DropDownOpening += new System.EventHandler(parent.Menu_Popup);
            }
            else
            {
                parent.items[id] = this;
                Click += new System.EventHandler(parent.actionPerformed);
            }
        }

        /// <summary>
        /// ContextMenu returns this entry and MenuItems its DropDownItems, so every container
        /// method below works on this entry's own drop-down list.
        /// </summary>
        private MenuBarElement ContextMenu
        {
            get { return this; }
        }

        private ToolStripItemCollection MenuItems
        {
            get { return this.DropDownItems; }
        }

        public virtual bool IsMenubar()
        {
            return false;
        }

        /// <summary>
        /// Reports only the flag fixed at construction, not whether drop-down children have been
        /// added.
        /// </summary>
        public virtual bool IsMenu()
        {
            return hasSubmenu;
        }

        private enum ItemStates
        {
            Normal = 0,
            UnderMouse,
            Pressed
        }


        /// <summary>
        /// The index is into DropDownItems, where separators are counted too.
        /// </summary>
        public IMenuElementBaseComIncoming GetItemAt(int num)
        {
            if (ContextMenu == null)
            {
                throw new MenuException(strNO_SUBITEMS);
            }

            return MenuItemHelper.ConvertToBaseComIncoming((IMenuElement)ContextMenu.MenuItems[num]);
        }

        public IMenuElementBaseComIncoming FindItem(System.String id)
        {
            if (ContextMenu == null)
            {
                throw new MenuException(strNO_SUBITEMS);
            }

            // Returns the first child with an exactly matching id. Separators are matched by their
            // Name, because that is what MenuSeparator.GetId returns.
            for (int i = 0; i < ContextMenu.MenuItems.Count; i++)
            {
                IMenuElement item = (IMenuElement)ContextMenu.MenuItems[i];
                if (item.GetId().Equals(id))
                {
                    return MenuItemHelper.ConvertToBaseComIncoming(item);
                }
            }

            return null;
        }

        public IMenuElementBaseComIncoming FindItemName(System.String name)
        {
            if (ContextMenu == null)
            {
                throw new MenuException(strNO_SUBITEMS);
            }

            for (int i = 0; i < ContextMenu.MenuItems.Count; i++)
            {
                IMenuElement item = (IMenuElement)ContextMenu.MenuItems[i];
                if (item.GetItemName().Equals(name))
                {
                    return MenuItemHelper.ConvertToBaseComIncoming(item);
                }
            }

            return null;
        }

        public IMenuElementBaseComIncoming AddItem(System.String text, System.String id, bool isEnabled, [Optional]System.Object pos)
        {
            if (ContextMenu == null)
            {
                throw new MenuException(strNOT_MENU);
            }

            // Omitting pos (Missing) or passing a negative value appends the child; otherwise it
            // is inserted at that index, which must not exceed the current child count.
            int intPos;
            if (pos is System.Reflection.Missing) intPos = -1;
            else intPos = (int)pos;

            MenuElement item = new MenuElement(parent, this, id, text, isEnabled);
            if (intPos < 0)
            {
                ContextMenu.MenuItems.Add((ToolStripItem)item);
            }
            else
            {
                ContextMenu.MenuItems.Insert(intPos, (ToolStripItem)item);
            }

            return item;
        }

        public IMenuElementBaseComIncoming AddSubmenu(System.String text, System.String id, bool isEnabled, [Optional]System.Object pos)
        {
            if (ContextMenu == null)
            {
                throw new MenuException(strNOT_MENU);
            }

            int intPos;
            if (pos is System.Reflection.Missing) intPos = -1;
            else intPos = (int)pos;

            Menu submenu = new Menu(parent, this, id, text, isEnabled);
            if (intPos < 0)
            {
                ContextMenu.MenuItems.Add((ToolStripItem)submenu);
            }
            else
            {
                ContextMenu.MenuItems.Insert(intPos, (ToolStripItem)submenu);
            }

            return submenu;
        }

        public IMenuElementBaseComIncoming AddCheckItem(System.String text, System.String id, bool isChecked, bool isEnabled, [Optional]System.Object pos)
        {
            if (ContextMenu == null)
            {
                throw new MenuException(strNOT_MENU);
            }

            int intPos;
            if (pos is System.Reflection.Missing) intPos = -1;
            else intPos = (int)pos;

            // The MenuCheckElement constructor registers the item with the owner before it is
            // placed in the list.
            MenuCheckElement item = new MenuCheckElement(parent, this, id, text, isChecked, isEnabled);

            if (intPos < 0)
            {
                ContextMenu.MenuItems.Add((ToolStripItem)item);
            }
            else
            {
                ContextMenu.MenuItems.Insert(intPos, (ToolStripItem)item);
            }

            return item;
        }

        public void AddSeparatorItem([Optional]System.Object pos)
        {
            if (ContextMenu == null)
            {
                throw new MenuException(strNOT_MENU);
            }

            int intPos;
            if (pos is System.Reflection.Missing) intPos = -1;
            else intPos = (int)pos;

            // The same position rule as AddItem applies; each separator records this entry as its
            // parent.
            if (intPos < 0)
            {
                MenuItems.Add(new MenuSeparator(parent, this));
            }
            else
            {
                MenuItems.Insert(intPos, new MenuSeparator(parent, this));
            }
        }

        public void DeleteItem(System.String id)
        {
            if (ContextMenu == null)
            {
                throw new MenuException(strNOT_MENU);
            }

            // Separators are skipped for ordinary ids. The special id "-" removes only the first
            // separator found and then stops, so with two separators a single call leaves the
            // second in place.
            for (int i = 0; i < ContextMenu.MenuItems.Count; i++)
            {
                ToolStripItem item = ContextMenu.MenuItems[i];
                if (item is ToolStripSeparator)
                {
                    if (id == "-")
                    {
                        ContextMenu.MenuItems.Remove(item);
                        break;
                    }
                    continue;
                }

                IMenuElement menuitem = (IMenuElement)item;
                if (menuitem.GetId().Equals(id))
                {
                    ContextMenu.MenuItems.Remove(item);
                }
            }
        }

        public virtual void DeleteItemAt(int pos)
        {
            if (ContextMenu == null)
            {
                throw new MenuException(strNOT_MENU);
            }

            ContextMenu.MenuItems.RemoveAt(pos);
        }

        public void SetEnabled(bool b)
        {
            Enabled = b;
        }

        public void SetLabel(string label)
        {
            Text = label;
        }

        /// <summary>
        /// After the default press handling, keyboard focus moves to the owning MenuBar if it does
        /// not already have it.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (!this.parentMenu.Focused)
            {
                this.parentMenu.Focus();
            }
        }
    }

    /// <summary>
    /// Lets a click that activates an inactive window also be delivered to the menu, instead of
    /// being discarded.
    /// </summary>
    static class ClickThroughSupport
    {
        private const uint WM_MOUSEACTIVATE = 0x21U;
        private const uint MA_ACTIVATE = 1U;
        internal const uint MA_ACTIVATEANDEAT = 2U;

        /// <summary>
        /// When clickThrough is on and the window procedure answered WM_MOUSEACTIVATE with
        /// MA_ACTIVATEANDEAT (activate and discard the click), the answer is changed to
        /// MA_ACTIVATE, so the window activates and the click is still processed. Any other message
        /// or result is left unchanged.
        /// </summary>
        internal static void OnMouseActivateNotification(bool clickThrough, ref Message m)
        {
            // See http://msdn.microsoft.com/en-us/library/ms646300.aspx.
            if (clickThrough && m.Msg == WM_MOUSEACTIVATE && m.Result == (IntPtr)MA_ACTIVATEANDEAT)
            {
                m.Result = (IntPtr)MA_ACTIVATE;
            }
        }
    }
}

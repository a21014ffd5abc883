using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Reflection;
using Aras.Diagnostics;

namespace Aras.Client.Controls
{
    /// <summary>
    /// COM-visible wrapper that lets page script build and show a popup menu. Every item it adds
    /// shares the click handler given at construction.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("F462B674-91D6-4ac9-9756-AD63C3546310")]
    [ComVisible(true)]
    public class ContextMenuWrapper : IContextMenuWrapperComIncoming
    {
        private ContextMenuStrip menu;

        private EventHandler onClickHandler;

        internal ContextMenuWrapper(ContextMenuStrip menu, EventHandler onClickHandler)
        {
            this.menu = menu;
            this.onClickHandler = onClickHandler;
            if (this.menu != null)
            {
                // The wrapper watches for disposal so image loads still in flight for this menu
                // can be stopped.
                this.menu.Disposed += new System.EventHandler(this.menu_Disposed);
            }
        }

        private void menu_Disposed(object sender, EventArgs e)
        {
            ImageLoader.ImageLoaderManager.Break(this.menu);
        }
        
        /// <summary>
        /// Only for internal use in CUIContextMenu class
        /// (changes context menu for this class wrapper)
        /// </summary>
        internal ContextMenuStrip Menu
        {
            get
            {
                return this.menu;
            }
            set
            {
                // The menu can be set only once, and only from null, so the Disposed handler is
                // never attached twice or to two menus.
                if (this.menu == null && value != null)
                {
                    this.menu = value;
                    this.menu.Disposed += new EventHandler(this.menu_Disposed);
                }
            }
        }

        /// <summary>
        /// 	Method of ContextMenuWrapper (COM+ incoming)
        /// Removes all menu items
        /// </summary>
        public void RemoveAll()
        {
            try
            {
                menu.Items.Clear();
            }
            catch (Exception exception)
            {
                UnhandledErrorHandler.HandleException(exception);
                throw;
            }
        }

        /// <summary>
        /// 	Method of ContextMenuWrapper (COM+ incoming)
        /// Adds Item to menu
        /// <code>Example: menu.Add('Edit', 'Edit Work Item',, true); </code>
        /// </summary>
        /// <param name="cmdId">Command ID. The best practice is set, that this param is dublicate Item.Action (value of related cell of Item class)</param>
        /// <param name="label">Label eq. title of menu Item</param>
        /// <param name="image">Optional. Image URL of menu Item</param>
        /// <param name="isEnabled">Optional. Is the menu Item enabled? default: true</param>
        /// <param name="isChecked">Optional. Is the menu Item checked? If isn't defiend, this menu item won't be checkable.</param>
        /// <returns></returns>
        public ToolStripMenuItemWrapper Add(string cmdId, string label, [Optional] object image, [Optional] object isEnabled, [Optional] object isChecked)
        {
            try
            {
                // An empty label falls back to the command id, so an item is never blank.
                if (string.IsNullOrEmpty(label))
                {
                    label = cmdId;
                }

                // A command id of "-" adds a separator and returns null instead of an item.
                if (cmdId == "-")
                {
                    return AddSeparator();
                }
                else
                {
                    ToolStripMenuItemWrapper newMenuItem = null;
                    ToolStripMenuItemWrapper ret = null;
                    try
                    {
                        newMenuItem = new ToolStripMenuItemWrapper(label, null, onClickHandler);
                        newMenuItem.Name = cmdId;

                        // The image loads in the background; the item is added right away without
                        // it.
                        if (image != null && !(image is Missing))
                        {
                            new ImageLoader.ContextMenuWrapperImageLoader((string)image, newMenuItem, this.menu).LoadImages();
                        }

                        // If script passes a value that is not a bool, the cast throws and the
                        // item is disposed by the finally block.
                        if (!(isEnabled is Missing))
                        {
                            newMenuItem.Enabled = (bool)isEnabled;
                        }

                        // Passing isChecked at all makes the item checkable; leaving it out leaves
                        // it a plain item.
                        if (!(isChecked is Missing))
                        {
                            newMenuItem.isCheckable = true;
                            newMenuItem.Checked = (bool)isChecked;
                            newMenuItem.Click += new EventHandler(newMenuItm_Click);
                        }

                        menu.Items.Add(newMenuItem);
                        ret = newMenuItem;
                        // The local is cleared once the menu owns the item, so the finally block
                        // disposes it only if something failed before the add.
                        newMenuItem = null;
                    }
                    finally
                    {
                        if (newMenuItem != null)
                        {
                            newMenuItem.Dispose();
                        }
                    }
                    return ret;
                }
            }
            catch (Exception exception)
            {
                UnhandledErrorHandler.HandleException(exception);
                throw;
            }
        }

        /// <summary>
        /// Flips the check mark on each click of a checkable item.
        /// </summary>
        private void newMenuItm_Click(object sender, EventArgs e)
        {
            ToolStripMenuItemWrapper item = (ToolStripMenuItemWrapper)sender;
            if (item.isCheckable)
            {
                item.Checked = !item.Checked;
            }
        }

        /// <summary>
        /// 	Method of ContextMenuWrapper (COM+ incoming)
        /// Adds separator
        /// </summary>
        public ToolStripMenuItemWrapper AddSeparator()
        {
            try
            {
                menu.Items.Add(new ToolStripSeparator());
                return null;
            }
            catch (Exception exception)
            {
                UnhandledErrorHandler.HandleException(exception);
                throw;
            }
        }

        /// <summary>
        /// 	Method of ContextMenuWrapper (COM+ incoming)
        /// Returns count of menu Items
        /// </summary>
        /// <returns></returns>
        public int GetItemCount()
        {
            try
            {
                return menu.Items.Count;
            }
            catch (Exception exception)
            {
                UnhandledErrorHandler.HandleException(exception);
                throw;
            }
        }

        /// <summary>
        /// 	Method of ContextMenuWrapper (COM+ incoming)
        /// Opens popup menu
        /// </summary>
        /// <param name="x">Optional. X-coord of the menu. Default value: X-coord of the mouse</param>
        /// <param name="y">Optional. Y-coord of the menu. Default value: Y-coord of the mouse</param>
        public void Show([Optional] object x, [Optional] object y)
        {
            // A coordinate that is missing or cannot be parsed as an invariant-culture integer
            // falls back to the current mouse position on that axis, so "abc" for x shows the menu
            // at the mouse X.
            try
            {
                if (x is Missing)
                {
                    x = Control.MousePosition.X;
                }
                else
                {
                    try
                    {
                        x = int.Parse(x.ToString(), CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        x = Control.MousePosition.X;
                    }
                }

                if (y is Missing)
                {
                    y = Control.MousePosition.Y;
                }
                else
                {
                    try
                    {
                        y = int.Parse(y.ToString(), CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        y = Control.MousePosition.Y;
                    }
                }
                this.menu.Show((int)x, (int)y);
            }
            catch (Exception exception)
            {
                UnhandledErrorHandler.HandleException(exception);
                throw;
            }
        }

        /// <summary>
        /// 	Method of ContextMenuWrapper (COM+ incoming)
        /// Returns an Item by a Key (Name property)
        /// </summary>
        /// <param name="key">Name property of the Item</param>
        public ToolStripMenuItemWrapper GetItemById(string key)
        {
            try
            {
                // Returns null when no item has that name. The cast throws when the named item is
                // a separator.
                return (ToolStripMenuItemWrapper)this.menu.Items[key];
            }
            catch (Exception exception)
            {
                UnhandledErrorHandler.HandleException(exception);
                throw;
            }
        }
    }
}

/*
 * A menu item that COM callers can fill with child items, building nested submenus. Add gives each
 * child the same click handler this item got, optionally loads its image through
 * ToolStripImageLoader, and can make it a self-toggling check item. The other members clear, count
 * and look up the drop-down's children by name.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using Aras.Diagnostics;

namespace Aras.Client.Controls
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("2CC643C3-F199-4c86-861F-977F71BA5738")]
    [ComVisible(true)]
    public class ToolStripMenuItemWrapper : ToolStripMenuItem, IContextMenuBaseWrapperComIncoming
    {
        /// <summary>
        /// Set by Add only when a bool isChecked was given; newMenuItm_Click toggles only items
        /// with this flag.
        /// </summary>
        internal bool isCheckable;

        /// <summary>
        /// Kept so every child created by Add gets the same click handler, letting one handler
        /// serve the whole submenu tree.
        /// </summary>
        private EventHandler onClickHandler;

        public ToolStripMenuItemWrapper(string text, Image image, EventHandler onClickHandler)
            : base(text, image, onClickHandler)
        {
            this.onClickHandler = onClickHandler;
            // Images are drawn at their own size instead of being scaled to the item's default
            // image size.
            this.ImageScaling = ToolStripItemImageScaling.None;
        }

        public ToolStripMenuItemWrapper Add(string cmdId, string label, [Optional] object image, [Optional] object isEnabled, [Optional] object isChecked)
        {
            try
            {
                if (string.IsNullOrEmpty(label))
                {
                    label = cmdId;
                }

                // A cmdId of "-" adds a separator and returns null instead of an item.
                if (cmdId == "-")
                {
                    return AddSeparator();
                }

                ToolStripMenuItemWrapper newMenuItem = null;
                ToolStripMenuItemWrapper ret = null;
                try
                {
                    newMenuItem = new ToolStripMenuItemWrapper(label, null, onClickHandler);
                    newMenuItem.Name = cmdId;

                    // Anything that is not a non-empty string, including a COM Missing value,
                    // leaves the item without an image.
                    string imageUrl = image as string;

                    if (!string.IsNullOrEmpty(imageUrl))
                    {
                        ImageLoader.ToolStripImageLoader imageLoader = new ImageLoader.ToolStripImageLoader(imageUrl, newMenuItem, this.DropDown);
                        imageLoader.LoadImages();
                    }

                    // Non-bool arguments such as Missing are ignored, so the item keeps the
                    // default Enabled value of true.
                    if (isEnabled is bool)
                    {
                        newMenuItem.Enabled = (bool)isEnabled;
                    }

                    if (isChecked is bool)
                    {
                        newMenuItem.isCheckable = true;
                        newMenuItem.Checked = (bool)isChecked;
                        // The base constructor already attached onClickHandler, and handlers run
                        // in the order added, so that handler sees the Checked value before this
                        // toggle flips it.
                        newMenuItem.Click += new EventHandler(newMenuItm_Click);
                    }

                    this.DropDownItems.Add(newMenuItem);
                    ret = newMenuItem;
                    // Clearing the local hands ownership to the drop-down; the finally block
                    // disposes the item only if a step above threw before it was added.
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
            catch (Exception exception)
            {
                UnhandledErrorHandler.HandleException(exception);
                throw;
            }
        }

        /// <summary>
        /// Changes the 'Checked' property of menu item
        /// </summary>
        void newMenuItm_Click(object sender, EventArgs e)
        {
            ToolStripMenuItemWrapper item = (ToolStripMenuItemWrapper)sender;
            if (item.isCheckable)
            {
                item.Checked = !item.Checked;
            }
        }

        public ToolStripMenuItemWrapper AddSeparator()
        {
            try
            {
                this.DropDownItems.Add(new ToolStripSeparator());
                return null;
            }
            catch (Exception exception)
            {
                UnhandledErrorHandler.HandleException(exception);
                throw;
            }
        }
        
        public void RemoveAll()
        {
            try
            {
                this.DropDownItems.Clear();
            }
            catch (Exception exception)
            {
                UnhandledErrorHandler.HandleException(exception);
                throw;
            }
        }

        public int GetItemCount()
        {
            try
            {
                return this.DropDownItems.Count;
            }
            catch (Exception exception)
            {
                UnhandledErrorHandler.HandleException(exception);
                throw;
            }
        }
        
        public ToolStripMenuItemWrapper GetItemById(string key)
        {
            try
            {
                
                // The string indexer matches the Name set from cmdId and gives null when no item
                // has that key; separators are never found this way because AddSeparator gives
                // them no name.
                return (ToolStripMenuItemWrapper)this.DropDownItems[key];
            }
            catch (Exception exception)
            {
                UnhandledErrorHandler.HandleException(exception);
                throw;
            }
        }
        public bool GetCheck()
        {
            return Checked;
        }

    }
}

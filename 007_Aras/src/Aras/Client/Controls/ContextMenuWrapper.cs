namespace Aras.Client.Controls
{
    using System;
    using System.Globalization;
    using System.Drawing;
    using System.Reflection;
    using System.Resources;
    using System.Windows.Forms;
    using Aras.Client.Controls.ImageLoader;
    using System.Runtime.InteropServices;


    [ComVisible(true)]
    [Guid("F462B674-91D6-4ac9-9756-AD63C3546310")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ContextMenuWrapper : IContextMenuWrapperComIncoming
    {
        private ContextMenuStrip menu;
        private EventHandler onClickHandler;

        /// <summary>
        /// The handler is passed to every item added, so all items report clicks through it.
        /// </summary>
        internal ContextMenuWrapper(ContextMenuStrip menu, EventHandler onClickHandler)
        {
            this.menu = menu;
            this.onClickHandler = onClickHandler;
            menu.Disposed += new EventHandler(menu_Disposed);
        }

        private void menu_Disposed(object sender, EventArgs e)
        {
            // Image loading for this menu is stopped when it is disposed.
            ImageLoaderManager.Break(menu);
        }

        internal ContextMenuStrip GetMenu()
        {
            return this.menu;
        }

        public void RemoveAll()
        {
            this.menu.Items.Clear();
        }

        /// <summary> 
        /// Adds item into menu
        /// </summary> 
        /// <param name="cmdId"> Command id, used as the item name. "-" adds a separator </param>
        /// <param name="label"> nullable. Label to add. Default is the command id </param>
        /// <param name="image"> optional. Image path to be shown </param>
        /// <param name="isEnabled"> optional. Access flag. Default true </param>
        /// <param name="isChecked"> optional. Makes the item checkable if given </param>
        /// <returns>item that was added</returns> 
        public ToolStripMenuItemWrapper Add(string cmdId, string label, [Optional] object image, [Optional] object isEnabled, [Optional] object isChecked)
        {
            // Replacing an empty label happens before the separator check, so "-" with any label
            // still adds a separator.
            if (string.IsNullOrEmpty(label))
                label = cmdId;

            if (cmdId == "-")
                return AddSeparator();

            ToolStripMenuItemWrapper newMenuItm = new ToolStripMenuItemWrapper(label, null, this.onClickHandler);
            newMenuItm.Name = cmdId;

            // Only Missing skips the image; a null or non-string value reaches the cast and
            // loader.
            if(!(image is Missing))
                new ContextMenuWrapperImageLoader((string)image, newMenuItm, this.menu).LoadImages();

            // Non-bool values are ignored, leaving the item enabled.
            if (isEnabled is bool)
                newMenuItm.Enabled = (bool)isEnabled;

            // A bool makes the item checkable and toggles it on each click.
            if (isChecked is bool)
            {
                newMenuItm.isCheckable = true;
                newMenuItm.Checked = (bool)isChecked;
                newMenuItm.Click += new EventHandler(newMenuItm_Click);
            }

            this.menu.Items.Add(newMenuItm);
            return newMenuItm;
        }

        private void newMenuItm_Click(object sender, EventArgs e)
        {
            ToolStripMenuItemWrapper menuItem = (ToolStripMenuItemWrapper)sender;
            // The flag check keeps the toggle to items that were added as checkable.
            if (menuItem.isCheckable)
                menuItem.Checked = !menuItem.Checked;
        }

        /// <summary> Creates an new separator item </summary>
        public ToolStripMenuItemWrapper AddSeparator()
        {
            this.menu.Items.Add(new ToolStripSeparator());
            // Separators are not wrappers, so callers always get null back.
            return null;
        }

        /// <returns>returns amount of items in menu</returns>
        public int GetItemCount()
        {
            return this.menu.Items.Count;
        }

        /// <summary> Shows menu </summary>
        /// <param name="x"> optional. x coordinate </param>
        /// <param name="y"> optional. y coordinate </param>
        public void Show([Optional] object x, [Optional] object y)
        {
            if (x is Missing)
            {
                x = Control.MousePosition.X;
            }
            else
            {
                try
                {
                    // Invariant culture keeps parsing the same under any locale.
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

        /// <summary> Returns the ToolStripMenuItemWrapper element which contains such key, otherwise returns null. </summary>
        /// <param name="key"> The name of the element to return </param>
        public ToolStripMenuItemWrapper GetItemById(string key)
        {
            // Returns null when no item has that name; a separator with that name would fail the
            // cast.
            return (ToolStripMenuItemWrapper)this.menu.Items[key];
        }
    }
}

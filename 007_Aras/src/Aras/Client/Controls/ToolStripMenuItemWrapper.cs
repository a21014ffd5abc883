/*
 * A menu item that COM callers use to build and query its own submenu, with the same Add,
 * separator and lookup calls as ContextMenuWrapper but working on DropDownItems. Each child is
 * created with the click handler given to this item's constructor, so one handler receives clicks
 * from the whole submenu.
 */
namespace Aras.Client.Controls
{
	using System;
	using System.Resources;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;
	using Aras.Client.Controls.ImageLoader;

	[ComVisible(true)]
	[Guid("2CC643C3-F199-4c86-861F-977F71BA5738")]
	[ClassInterface(ClassInterfaceType.None)]
	public class ToolStripMenuItemWrapper : ToolStripMenuItem,IContextMenuBaseWrapperComIncoming
	{
		internal bool isCheckable;
		private EventHandler onClickHandler;

		public ToolStripMenuItemWrapper(String text, Image image, EventHandler onClickHandler)
			: base(text, image, onClickHandler)
		{
			this.onClickHandler = onClickHandler;
			// Images are shown at their own size instead of being scaled to fit the item.
			this.ImageScaling = ToolStripItemImageScaling.None;
		}
		
		public ToolStripMenuItemWrapper Add(String cmdId, String label, [Optional] object image, [Optional] object isEnabled, [Optional] object isChecked)
		{
			if (String.IsNullOrEmpty(label))
				label = cmdId;

			if (cmdId == "-")
				return AddSeparator();

			ToolStripMenuItemWrapper newMenuItm = new ToolStripMenuItemWrapper(label, null, this.onClickHandler);
			newMenuItm.Name = cmdId;

			// Unlike ContextMenuWrapper, an image is loaded only for a non-empty string; any other
			// value is ignored.
			string imagePath = image as string;
			if (!string.IsNullOrEmpty(imagePath))
				new ToolStripImageLoader((string)imagePath, newMenuItm, newMenuItm.Parent).LoadImages();

			if (isEnabled is Boolean)
				newMenuItm.Enabled = (Boolean) isEnabled;

			if (isChecked is Boolean)
			{
				newMenuItm.isCheckable = true;
				newMenuItm.Checked = (Boolean) isChecked;
				// This toggle is subscribed after the constructor's handler, so onClickHandler
				// sees Checked before it flips.
				newMenuItm.Click += new EventHandler(newMenuItm_Click);
			}

			this.DropDownItems.Add(newMenuItm);
			return newMenuItm;
		}

		private void newMenuItm_Click(object sender, EventArgs e)
		{
			ToolStripMenuItemWrapper menuItem = (ToolStripMenuItemWrapper)sender;
			if (menuItem.isCheckable)
				menuItem.Checked = !menuItem.Checked;
		}

		// Creates an new separator item
		public ToolStripMenuItemWrapper AddSeparator()
		{
			// Returns null, so Add with "-" gives the caller no item.
			this.DropDownItems.Add(new ToolStripSeparator());
			return null;
		}

		public void RemoveAll()
		{
			this.DropDownItems.Clear();
		}

		public int GetItemCount()
		{
			return this.DropDownItems.Count;
		}

		public ToolStripMenuItemWrapper GetItemById(string key)
		{
			return (ToolStripMenuItemWrapper)this.DropDownItems[key];
		}


		public bool GetCheck()
		{
			return Checked;
		}

	}
}

/*
 * A leaf menu entry: a ToolStripMenuItem that stores its owning MainMenu, parent container and id.
 * It registers itself in the MainMenu lookup tables and routes its Click to
 * MainMenu.actionPerformed, which raises OnSelect.
 */
using System;
using Aras.Net;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Aras.Client.Controls
{
	[Guid("9D0BC770-16F3-4293-A214-A4688F56D303")]	
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	public class MenuElement : ToolStripMenuItem, IMenuElement, IMenuElementComIncoming
	{
		internal MainMenu	parent;
		internal string	id;
		internal IMenuElement	parentMenu;

		public bool	IsItem()
		{
			return true;
		}

		public void	SetItemName(string name)
		{
			Text = name;
		}

		public string	GetItemName()
		{
			return Text;
		}

		public string	GetId()
		{
			return id;
		}

		public IMenuElementBaseComIncoming	GetParentItem()
		{
			return MenuItemHelper.ConvertToBaseComIncoming(parentMenu);
		}

		public void	SetEnableFlag(bool value)
		{
			Enabled = value;
		}

		internal MenuElement(MainMenu parent, IMenuElement parentMenu, string id, string name, bool isEnabled) : base(name)
		{
			Enabled = isEnabled;

			this.parent = parent;
			this.parentMenu = parentMenu;
			this.id = id;

			// Entries named "-" stay out of allObjects and items, so lookups by id never return
			// them. Any other id overwrites an earlier entry stored under the same id.
			if (name != "-")
			{
				parent.allObjects[id] = this;
				parent.items[id] = this;
			}
			Click += new EventHandler(parent.actionPerformed);
		}

		public virtual bool IsMenubar(){return false;}
		public virtual bool IsMenu(){return false;}

		public void SetEnabled(bool b)
		{
			Enabled = b;
		}

		public void SetLabel(string label)
		{
			Text = label;
			// Checked is flipped twice, so it ends with the value it had before.
			Checked = !Checked;
			Checked = !Checked;
		}
	}
}

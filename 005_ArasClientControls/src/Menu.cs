/*
 * A menu container: a ToolStripMenuItem whose drop-down holds child entries. Its constructor
 * registers it by id in the owning MainMenu's allObjects and menus tables, and routes
 * DropDownOpening to MainMenu.Menu_Popup, which raises OnShow. The Add methods create child
 * entries, hand each the MainMenu and this container, and insert them at a position. Lookups and
 * deletes scan only the direct children.
 */
using System;
using Aras.Net;
using System.Windows.Forms;
using System.Runtime.InteropServices;


namespace Aras.Client.Controls 
{
	[Guid("D74D1A1E-065B-4499-99EC-F18F53505106")]	
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	public class Menu : ToolStripMenuItem, IMenuContainerComIncoming, IMenuElement
	{
		/// <summary>
		/// parent is the owning MainMenu that holds the lookup tables; parentMenu is the enclosing
		/// container that GetParentItem reports.
		/// </summary>
		internal MainMenu parent;
		internal IMenuElement parentMenu;
		internal string id;

		public bool IsItem()
		{
			return false;
		}

		public void SetItemName(string name)
		{
			Text = name;
		}

		public string GetItemName()
		{
			return Text;
		}

		public string GetId()
		{
			return id;
		}

		public IMenuElementBaseComIncoming GetParentItem()
		{
			return MenuItemHelper.ConvertToBaseComIncoming(parentMenu);
		}

		public int GetItemsCount()
		{
			return MenuItems.Count;
		}

		internal Menu(MainMenu parent, IMenuElement parentMenu, string id, string name, bool isEnabled) : base(name)
		{
			Enabled = isEnabled;
			this.parent = parent;
			this.parentMenu = parentMenu;
			this.id = id;

			// Registration happens here, before the Add method inserts the menu, and overwrites
			// any element already stored under the same id.
			parent.allObjects[id] = this;
			parent.menus[id] = this;
			DropDownOpening += new EventHandler(parent.Menu_Popup);
		}

		/// <summary>
		/// Alias for DropDownItems, the list that every child method works on.
		/// </summary>
		private ToolStripItemCollection MenuItems
		{
			get
			{
				return DropDownItems;
			}
		}

		public virtual bool IsMenubar(){return false;}
		public virtual bool IsMenu(){return true;}

		/// <summary>
		/// The child at num must implement IMenuElement for the cast.
		/// </summary>
		public IMenuElementBaseComIncoming GetItemAt(int num)
		{
			return MenuItemHelper.ConvertToBaseComIncoming((IMenuElement)MenuItems[num]);
		}

		/// <summary>
		/// Linear scan of direct children only, so nested submenus are not searched; each child
		/// must implement IMenuElement.
		/// </summary>
		public IMenuElementBaseComIncoming FindItem(string id)
		{
			for (int i = 0; i < MenuItems.Count; i++)
			{
				IMenuElement item = (IMenuElement)MenuItems[i];
				if (item.GetId().Equals(id))
					return MenuItemHelper.ConvertToBaseComIncoming(item);
			}
			return null;
		}

		/// <summary>
		/// Compares Text and returns the first match; a MenuException thrown during the scan makes
		/// it return null.
		/// </summary>
		public virtual IMenuElementBaseComIncoming FindItemName(string name)
		{
			try
			{
				for (int i = 0; i < MenuItems.Count; i++)
				{
					IMenuElement item = (IMenuElement)MenuItems[i];
					if (item.GetItemName().Equals(name))
						return MenuItemHelper.ConvertToBaseComIncoming(item);
				}
			}
			catch (MenuException)
			{
			}
			
			return null;
		}

		/// <summary>
		/// A pos omitted by a COM caller arrives as Missing and means append. Any other value must
		/// be a boxed int, and a negative one also appends; e.g. pos 0 puts the item at the top.
		/// </summary>
		public IMenuElementBaseComIncoming AddItem(string text, string id, bool isEnabled, [Optional] object pos)
		{
			int Pos;
			if (pos is System.Reflection.Missing)
				Pos = -1;
			else
				Pos = (int) pos;

			MenuElement menu = new MenuElement(parent, this, id, text, isEnabled);

			if (Pos < 0)
			{
				MenuItems.Add(menu);
			}
			else
			{
				MenuItems.Insert(Pos, menu);
			}
			return menu;
		}

		/// <summary>
		/// Uses the same position rule as AddItem.
		/// </summary>
		public virtual IMenuElementBaseComIncoming AddSubmenu(string text, string id, bool isEnabled, [Optional] object pos)
		{
			Menu menu = new Menu(parent, this, id, text, isEnabled);

			int Pos;
			if (pos is System.Reflection.Missing)
				Pos = -1;
			else
				Pos = (int) pos;

			if (Pos < 0)
			{
				MenuItems.Add(menu);
			}
			else
			{
				MenuItems.Insert(Pos, menu);
			}
			return menu;
		}

		public virtual IMenuElementBaseComIncoming AddCheckItem(string text, string id, bool isChecked, bool isEnabled, [Optional] object pos)
		{
			int Pos;
			if (pos is System.Reflection.Missing)
				Pos = -1;
			else
				Pos = (int) pos;

			MenuCheckElement menu = new MenuCheckElement(parent, this, id, text, isChecked, isEnabled);

			if (Pos < 0)
			{
				MenuItems.Add(menu);
			}
			else
			{
				MenuItems.Insert(Pos, menu);
			}
			return menu;
		}

		public void AddSeparatorItem([Optional] object pos)
		{
			int Pos;
			if (pos is System.Reflection.Missing)
				Pos = -1;
			else
				Pos = (int) pos;

			if (Pos < 0)
			{
				MenuItems.Add(new MenuSeparator(parent, this));
			}
			else
			{
				MenuItems.Insert(Pos, new MenuSeparator(parent, this));
			}
		}

		/// <summary>
		/// Removes direct children whose id matches; the MainMenu lookup tables keep their entries.
		/// </summary>
		public void DeleteItem(string id)
		{
			for (int i = 0; i < MenuItems.Count; i++)
			{
				IMenuElement item = (IMenuElement) MenuItems[i];
				if (item.GetId().Equals(id))
				{
					MenuItems.Remove((ToolStripItem)item);
				}
			}
		}

		/// <summary>
		/// pos is a zero-based index into the drop-down.
		/// </summary>
		public virtual void DeleteItemAt(int pos)
		{
			MenuItems.RemoveAt(pos);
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
		/// Same effect as SetEnabled.
		/// </summary>
		public void SetEnableFlag(bool isEnabled)
		{
			SetEnabled(isEnabled);
		}

		public void SetVisible(bool value)
		{
		}

		public bool IsVisible()
		{
			return true;
		}
	}
}

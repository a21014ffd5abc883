/*
 * Hosts a menu UserControl for COM clients and builds its menus from an XML file. On Load it sets
 * its colour, then the nested declarator reads the file named by XML: it records colours, border
 * flags and the default menubar, and creates MenuBar objects whose Menu and MenuElement children
 * register themselves by id in the lookup tables. InitPanel then adds border strips and the panel
 * that holds the visible menubar, and Onload fires. After that, COM calls look elements up by id
 * in those tables. Element events come back through actionPerformed, Menu_Popup and
 * itemStateChanged, which raise the COM events.
 */
using System;
using System.Collections;
using System.Xml;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Aras.Net;

namespace Aras.Client.Controls
{
	/// <summary>
	/// ComSourceInterfaces exposes the public events to COM through IMainMenuComEvents.
	/// ClassInterfaceType.None generates no class interface, so clients call through
	/// IMainMenuComIncoming.
	/// </summary>
	[ComVisible(true)]
	[Guid("2B317E6F-85EA-468e-928B-F68B7932B5ED")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComSourceInterfaces(typeof(IMainMenuComEvents))]	
	public class MainMenu : UserControl, IMainMenuComIncoming
	{
		public delegate void OnLoadHandler();
		public delegate void OnShowHandler();
		public delegate void OnSelectHandler(IMenuElementBaseComIncoming me);
		public delegate void OnCheckHandler(IMenuElementBaseComIncoming me);

		/// <summary>
		/// Event names match the methods of IMainMenuComEvents, which is how COM connection points
		/// bind them.
		/// </summary>
		public event OnLoadHandler Onload;		
		public event	OnShowHandler OnShow;	
		public event	OnSelectHandler OnSelect;	
		public event	OnCheckHandler OnCheck;

		/// <summary>
		/// Lookup tables keyed by element id. Menu constructors write to allObjects and menus, and
		/// MenuElement constructors write to allObjects and items. Storing an id that is already
		/// present replaces the earlier element.
		/// </summary>
		internal	Hashtable	allObjects = new Hashtable();
		internal	Hashtable	menubars = new Hashtable();
		internal	Hashtable	menus = new Hashtable();
		internal	Hashtable	items = new Hashtable();

		/// <summary>
		/// Mirrors the Win32 RECT layout (four 32-bit edges) for the user32 calls below, which fill
		/// it with screen coordinates.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct RECT {
			internal Int32 Left;
			internal Int32 Top;
			internal Int32 Right;
			internal Int32 Bottom;
		}

		[DllImport("user32.dll")]
		internal static extern Boolean GetWindowRect(IntPtr hWnd, ref RECT lpRect);

		[DllImport("user32.dll")]
		internal static extern Boolean GetMenuItemRect(IntPtr hWnd, IntPtr hMenu, int uItem, ref RECT lpRect);

		/// <summary>
		/// Set by the declarator from the XML root: the menubar to show first, and which 2-pixel
		/// edge strips to add.
		/// </summary>
		private string DefaultMenuBarId = null;
		private bool HasTopBorder = false;
		private bool HasBottomBorder = false;
		private bool HasLeftBorder = false;
		private bool HasRightBorder = false;
		/// <summary>
		/// Parent of the shown menubar: an inner fill panel when any border is on, otherwise this
		/// control. It stays null until InitPanel runs.
		/// </summary>
		private Control mainPanel;
		private XMLMenuAppletDeclarator mad;
		private string XMLVar;
		/// <summary>
		/// Static, so one value is shared by every MainMenu in the process.
		/// </summary>
		private static bool clickThrough = true;

		/// <summary>
		/// Runs once before the first MainMenu is created, so its controls draw with visual styles.
		/// </summary>
		static MainMenu()
		{
			Application.EnableVisualStyles();
		}
		/// <summary>
		/// Theme-tracking system colours, read fresh on each access; Border and InitializeComponent
		/// use them.
		/// </summary>
		internal static Brush  DarkBrush {
			get {
				return SystemBrushes.ControlDark;
			}
		}
		internal static Brush  MediumBrush {
			get {
				return SystemBrushes.Control;
			}
		}
		internal static Brush  LightBrush {
			get {
				return SystemBrushes.ControlLightLight;
			}
		}
		internal static Pen    DarkPen {
			get {
				return SystemPens.ControlDark;
			}
		}
		internal static Pen    MediumPen {
			get {
				return SystemPens.Control;
			}
		}
		internal static Pen    LightPen {
			get {
				return SystemPens.ControlLightLight;
			}
		}


		/// <summary>
		/// The menu is built in the Load handler rather than here, so XML can be set between
		/// construction and Load.
		/// </summary>
		public MainMenu()
		{
			mad = new XMLMenuAppletDeclarator();
			Load += new EventHandler(MainMenu_StartEventHandler);
		}

		private string GetCodeBase()
		{
			Assembly assembly = Assembly.GetExecutingAssembly();
			string str = assembly.CodeBase;
			int idx = str.LastIndexOf("/");
			str.Remove(idx, str.Length - idx);
			return str;
		}

		private string GetAbsoluteFilePath(string RelativeFilePath)
		{
			Uri uri1 = new Uri(GetCodeBase());
			Uri uri2 = new Uri(uri1, RelativeFilePath);
			return uri2.AbsoluteUri;
		}

		/// <summary>
		/// Reads the border flags and DefaultMenuBarId written by the declarator, so it must run
		/// after mad.run.
		/// </summary>
		private void InitPanel()
		{
			if (HasTopBorder || HasBottomBorder || HasLeftBorder || HasRightBorder)
			{
				Border  border;
				// WinForms docks children from the back of the z-order forward. Top and bottom
				// strips sent to the back dock first and span the full width. Left and right
				// strips brought forward dock between them, and the fill panel, brought forward
				// last, takes what remains.
				if (HasTopBorder)
				{
					border = new Border(DockStyle.Top);
					Controls.Add(border);
					border.SendToBack();
				}

				if (HasBottomBorder)
				{
					border = new Border(DockStyle.Bottom);
					Controls.Add(border);
					border.SendToBack();
				}

				if (HasLeftBorder)
				{
					border = new Border(DockStyle.Left);
					Controls.Add(border);
					border.BringToFront();
				}

				if (HasRightBorder)
				{
					border = new Border(DockStyle.Right);
					Controls.Add(border);
					border.BringToFront();
				}

				mainPanel = new Panel();
				Controls.Add(mainPanel);
				mainPanel.Dock = DockStyle.Fill;
				mainPanel.BringToFront();
			}
			else
			{
				mainPanel = this;
			}

			// GetAttribute yields an empty string for a missing show attribute, so once a root was
			// read this is non-null and ShowMenuBar simply reports an unknown id.
			if (DefaultMenuBarId != null)
			{
				ShowMenuBar(DefaultMenuBarId);
			}
		}

		/// <summary>
		/// An unknown id only writes a console message. Otherwise the panel is cleared first so one
		/// menubar is shown at a time; mainPanel must already have been set by InitPanel.
		/// </summary>
		public void ShowMenuBar(string id)
		{
			MenuBar mb = (MenuBar)menubars[id];
			if (mb == null)
			{
				System.Console.Out.WriteLine("Menubar " + id + " not found");
				return;
			}

			if (mainPanel.Controls.Count != 0)
			{
				mainPanel.Controls.Clear();
			}

			mainPanel.Controls.Add(mb);
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
		public virtual IMenuElement findObject(string id)
		{
			return (IMenuElement)allObjects[id];
		}

		/// <summary>
		/// Searches the menus table only, so a leaf item's id is not found here.
		/// </summary>
		public IMenuElementBaseComIncoming FindMenu(string id)
		{
			return MenuItemHelper.ConvertToBaseComIncoming((IMenuElement)menus[id]);
		}

		/// <summary>
		/// Searches the items table only, so a container's id is not found here.
		/// </summary>
		public IMenuElementBaseComIncoming FindItem(string id)
		{
			return MenuItemHelper.ConvertToBaseComIncoming((IMenuElement)items[id]);
		}

		// EventHundler
		internal void actionPerformed (Object event_sender, EventArgs e)
		{
			// The sender is the clicked element and must implement IMenuElement for the cast. The
			// UnmanagedCode assert stops the security stack walk at this frame, so the COM event
			// call does not demand that permission from callers further up.
			if (OnSelect != null)
			{
				SecurityPermission permWindows = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
				permWindows.Assert();
				OnSelect(MenuItemHelper.ConvertToBaseComIncoming((IMenuElement)event_sender));
			}
		}

		// EventHundler
		internal void Menu_Popup(Object sender, EventArgs e)
		{
			if (OnShow != null)
			{
				SecurityPermission permWindows = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
				permWindows.Assert();
				OnShow();
			}
		}

		// EventHundler
		internal void itemStateChanged(Object event_sender, EventArgs e)
		{
			// The sender must be a MenuCheckElement. Checked is flipped before OnCheck fires, so
			// handlers read the new state.
			MenuCheckElement mce = (MenuCheckElement)event_sender;
			mce.Checked = !mce.Checked;

			if (OnCheck != null)
			{
				SecurityPermission permWindows = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
				permWindows.Assert();
				OnCheck(mce);
			}
		}

		// EventHundler
		private void MainMenu_StartEventHandler(object sender, EventArgs e)
		{			
			// Order matters: the declarator must run before InitPanel, and Onload fires last so
			// handlers see the finished menu. Without XML no panel is created.
			InitializeComponent();
			string XML_ = XML;
			if (XML_ != null)
			{
				mad.run(this, XML);
				InitPanel();
			} // if

			if (Onload != null)
				Onload();
		}

		/// <summary>
		/// Path of the XML menu file, relative to the assembly location; it is read only when Load
		/// fires.
		/// </summary>
		public string XML
		{
			set
			{
				XMLVar = value;
			}
			get
			{
				return XMLVar;
			}
		}

		public static bool ClickThrough
		{
			get
			{
				return clickThrough;
			}
			set
			{
				clickThrough = value;
			}
		}
	
		/// <summary>
		/// Ids are handled left to right, e.g. "file-&gt;open" first opens the file drop-down and
		/// then clicks open. An id missing from allObjects matches no branch and is skipped.
		/// </summary>
		public void ClickAtPath(string path)
		{
			string[]	ids = Regex.Split(path, "->");
			foreach (string id in ids)
			{
				Object obj = allObjects[id];
				if (obj is ToolStripMenuItem)
				{
					ToolStripMenuItem   menuElementItem = (ToolStripMenuItem)obj;
					// A hidden or disabled entry ends the walk. An entry with children shows its
					// drop-down, and a leaf is clicked, which raises its Click handlers.
					if (menuElementItem.Visible == false || menuElementItem.Enabled == false)
						break;
					if (menuElementItem.HasDropDownItems)
						menuElementItem.ShowDropDown();
					else
						menuElementItem.PerformClick();
					continue;
				}
				else if (obj is MenuElement)
				{
					if (((MenuElement)obj).Enabled == false)
						break;
					if (((MenuElement)obj).Visible == false)
						return;
					continue;
				}
				else if (obj is MenuBarElement)
				{
					if (((MenuBarElement)obj).Enabled == false)
						break;
					if (((MenuBarElement)obj).Visible == false)
						return;
					continue;
				}
			}
		}

		/// <summary>
		/// Returns the centre point as "x,y", or an empty string if the id is unknown or the native
		/// call fails. Controls and ToolStripItems use their Bounds, made relative to this control;
		/// legacy MenuItems use screen coordinates made relative to this control's window. For
		/// example, an item spanning 100..140 horizontally with the window at Left=60 gives x=60.
		/// </summary>
		public string GetButtonXY(string id)
		{
			Object obj = allObjects[id];
			if (obj == null)
			{
				return "";
			}
			if (obj is Control)
			{
				Rectangle controlRect = ((Control)obj).Bounds;
				if (((Control)obj).Parent != null)
					controlRect = RectangleToClient(((Control)obj).Parent.RectangleToScreen(controlRect));
                // Integer centre: edges 10 and 31 give (10+31)/2 = 20.
                return ((int)((controlRect.Left + controlRect.Right) / 2)).ToString() +
						"," + ((int)((controlRect.Top + controlRect.Bottom) / 2)).ToString();
			}
			if (obj is MenuItem)
			{
				MenuItem            mItem = (MenuItem)obj;
				RECT                rcForm = new RECT();
				if (!GetWindowRect(this.Handle, ref rcForm))
				{
					return "";
				}
				RECT                rcButton = new RECT();
				// The item is selected by its zero-based index among its parent's MenuItems, and a
				// null window handle is passed as the owner.
				if (!GetMenuItemRect(new IntPtr(0), mItem.Parent.Handle, mItem.Parent.MenuItems.IndexOf(mItem), ref rcButton))
				{
					return "";
				}
                return ((int)((rcButton.Left + rcButton.Right) / 2 - rcForm.Left)).ToString() +
						"," + ((int)((rcButton.Top + rcButton.Bottom) / 2 - rcForm.Top)).ToString();
			}
			// ToolStripItem bounds are relative to the owning strip, so they go to screen and back
			// to this control's coordinates; an item with no owner gives an empty string.
			if (obj is ToolStripItem && ((ToolStripItem)obj).Owner != null)
			{
				Rectangle itemRect = RectangleToClient(((ToolStripItem)obj).Owner.RectangleToScreen(((ToolStripItem)obj).Bounds));
				return ((itemRect.Left + itemRect.Right) / 2).ToString() + "," + ((itemRect.Top + itemRect.Bottom) / 2).ToString();
			}
			return "";
		}

		/// <summary>
		/// Sets the background from the system Control colour; the declarator runs later and may
		/// override it from bgcolor.
		/// </summary>
		private void InitializeComponent()
		{
			SuspendLayout();
			BackColor = MainMenu.MediumPen.Color;
			ResumeLayout(false);
		}

		/// <summary>
		/// A 2-pixel docked strip that draws a dark outer line and a light inner line; docking
		/// stretches the dimension set to zero.
		/// </summary>
		private class Border : Control
		{
			public Border(DockStyle docstyle)
			{
				Dock = docstyle;

				if (Dock == DockStyle.Left || Dock == DockStyle.Right)
				{
					Height = 0;
					Width = 2;
				}
				else if (Dock == DockStyle.Bottom || Dock == DockStyle.Top)
				{
					Height = 2;
					Width = 0;
				}
			}

			/// <summary>
			/// Pixel 0 of the strip gets the dark pen and pixel 1 the light pen, giving a bevel.
			/// </summary>
			protected override void OnPaint(PaintEventArgs g_EventArg)
			{
				Graphics graph = g_EventArg.Graphics;
				Color clr = Color.FromArgb(128, 128, 128);
				Pen pen = new Pen(clr);

				if (Dock == DockStyle.Left || Dock == DockStyle.Right)
				{
					graph.DrawLine(MainMenu.DarkPen, 0, 0, 0, this.Size.Height);
					pen.Color = Color.White;
					graph.DrawLine(MainMenu.LightPen, 1, 0, 1, this.Size.Height);
				}
				else if (Dock == DockStyle.Bottom || Dock == DockStyle.Top)
				{
					graph.DrawLine(MainMenu.DarkPen, 0, 0, this.Size.Width, 0);
					pen.Color = Color.White;
					graph.DrawLine(MainMenu.LightPen, 0, 1, this.Size.Width, 1);
				}
				pen.Dispose();
			}
		}

		/// <summary>
		/// Reads the menu XML into a MainMenu. Root attributes set colours, borders and the default
		/// menubar, then each menubar element is filled by ParseSubMenus.
		/// </summary>
		private class XMLMenuAppletDeclarator 
		{
			internal void run(MainMenu menu, string RelativePath)
			{
				XmlDocument xmlDoc = Aras.Net.WindowsAuthenticationHelper.CreateXmlDocument();
				xmlDoc.Load(menu.GetAbsoluteFilePath(RelativePath));
	
				XmlElement   xel = (XmlElement)xmlDoc.SelectSingleNode("/menuapplet");
				// A root other than menuapplet leaves every setting at its default and creates no
				// menubars.
				if (xel == null)
				{
					return;
				}

				menu.DefaultMenuBarId = xel.GetAttribute("show");

				string color = xel.GetAttribute("bgcolor");
				// bgcolor applies only when present, while a missing fgcolor falls back to black.
				if (color.Length > 0)
				{
					menu.BackColor = StringToColor(color);
				}
				color = xel.GetAttribute("fgcolor");
				if (color.Length == 0)
				{
					menu.ForeColor = Color.Black;
				}
				else
				{
					menu.ForeColor = StringToColor(color);
				}

				// Only the exact value "1" turns a border on.
				menu.HasTopBorder = xel.GetAttribute("top_border").Equals("1");
				menu.HasBottomBorder = xel.GetAttribute("bottom_border").Equals("1");
				menu.HasLeftBorder = xel.GetAttribute("left_border").Equals("1");
				menu.HasRightBorder = xel.GetAttribute("right_border").Equals("1");

				XmlNodeList menus = xel.SelectNodes("menubar");
				foreach (XmlNode nd in menus)
				{
					xel = (XmlElement)nd;
					MenuBar mb = new MenuBar(menu, xel.GetAttribute("id"));
					ParseSubMenus(mb, xel, true);
				}
			}

			/// <summary>
			/// Walks element children recursively, appending each to CurMC (-1 means append). Any
			/// non-empty disabled value disables, and only visible="0" hides. Any non-empty checked
			/// value checks, so checked="0" still checks. Hiding is applied only at top level,
			/// where the new element is cast to MenuBarElement; deeper levels ignore visible.
			/// </summary>
			private void ParseSubMenus(IMenuContainerComIncoming CurMC, XmlNode CurNd, bool IsTopLevel)
			{
				XmlNodeList   nds = CurNd.SelectNodes("*");
				foreach (XmlNode nd in nds)
				{
					XmlElement   xel = (XmlElement)nd;
	
					string id = xel.GetAttribute("id");
					String label = xel.GetAttribute("name");
	
					bool isEnabled = xel.GetAttribute("disabled") == "";
					bool isVisible = xel.GetAttribute("visible") != "0";
	
					string tag = nd.LocalName;
					if (tag == "menu")
					{
						IMenuContainerComIncoming mc = (IMenuContainerComIncoming)CurMC.AddSubmenu(label, id, isEnabled, -1);
						if (isVisible == false)
						{
							if (IsTopLevel == true)
							{
								MenuBarElement mbe = (MenuBarElement)mc;
								mbe.SetVisible(false);
							}
						}
						ParseSubMenus(mc, xel, false);
					}
					else if (tag == "item")
					{
						IMenuElement mc = (IMenuElement)CurMC.AddItem(label, id, isEnabled, -1);
						if (isVisible == false)
						{
							if (IsTopLevel == true)
							{
								MenuBarElement mbe = (MenuBarElement)mc;
								mbe.SetVisible(false);
							}
						}
					}
					else if (tag == "checkitem")
					{
						bool isChecked = xel.GetAttribute("checked") != "";
						IMenuElement mc = (IMenuElement)CurMC.AddCheckItem(label, id, isChecked, isEnabled, -1);
						if (isVisible == false)
						{
							if (IsTopLevel == true)
							{
								MenuBarElement mbe = (MenuBarElement)mc;
								mbe.SetVisible(false);
							}
						}
					}
					else if (tag == "separator")
					{
						// Type.Missing is the value COM passes for an omitted position, so the
						// separator is appended.
						CurMC.AddSeparatorItem(System.Type.Missing);
					}
					else
					{
						// Any other tag aborts the whole load with a MenuException.
						throw(new MenuException("Illegal tag: " + tag));
					}
				}
			}

			/// <summary>
			/// A leading # is dropped, then six characters are read as RRGGBB hex, e.g. "#FF8000"
			/// gives 255,128,0. Six letters that are not hex, such as "orange", fail parsing and
			/// are looked up as a colour name, and other lengths go straight to Color.FromName.
			/// </summary>
			private static Color StringToColor(String paramValue)
			{
				if (paramValue == null)
				{
					return Color.FromName("Black");
				}

				// Parameter contains a HTML-Color (begin with octotorp)?
				if (paramValue.StartsWith("#"))
				{
					paramValue = paramValue.Substring(1);
				} 

				Color result;
				if (paramValue.Length == 6)
				{
					try
					{
						int red = int.Parse(paramValue.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
						int green = int.Parse(paramValue.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
						int blue = int.Parse(paramValue.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
						result = Color.FromArgb(red, green, blue);
					}
					catch (FormatException)
					{
						result = Color.FromName(paramValue);
					}
				}
				else
				{
					result = Color.FromName(paramValue);
				}
				return result;
			}
		}
	}
}

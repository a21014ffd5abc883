/*
 * Declares the IDispatch interfaces through which COM script drives the menu: IMainMenuComIncoming
 * on the control itself, and element interfaces for check items and containers. Both element
 * interfaces repeat the same ten shared members at DispIds FirstMemeber+0 through +9. A late-bound
 * caller therefore reaches GetId, SetLabel and the rest at one id on either kind of element.
 * Members that each interface adds start at LastMember+1, directly after the shared block, so they
 * never collide with it.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Aras.Client.Controls
{
	[Guid("60AF8A04-8D57-4ca5-8408-8508A109DD0F")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisible(true)]
	public interface IMainMenuComIncoming
	{
		/// <summary>
		/// MainMenu answers this from its items table only; containers are found through FindMenu.
		/// </summary>
		IMenuElementBaseComIncoming FindItem(string id);
		IMenuElementBaseComIncoming FindMenu(string id);
		void ShowMenuBar(string id);
		/// <summary>
		/// Ids are joined by "-&gt;", e.g. "file-&gt;open", and are handled left to right.
		/// </summary>
		void ClickAtPath(string path);
		/// <summary>
		/// Returns the element's centre as an "x,y" string relative to the control, or an empty
		/// string when it cannot be found.
		/// </summary>
		string GetButtonXY(string id);
	}

	[Guid("1A9BAA9D-2C16-4f47-8C6E-0B11EF16E256")]	
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisible(true)]
	public interface IMenuCheckedElementComIncoming : IMenuElementBaseComIncoming
	{
		/// <summary>
		/// Shared block: the same ten members, in the same DispId order, as in
		/// IMenuContainerComIncoming.
		/// </summary>
		[DispId((int)MenuElemenComIncomingtInfo.FirstMemeber + 0)]
		string GetId();

		[DispId((int)MenuElemenComIncomingtInfo.FirstMemeber + 1)]
		string GetItemName();

		[DispId((int)MenuElemenComIncomingtInfo.FirstMemeber + 2)]
		IMenuElementBaseComIncoming GetParentItem();

		[DispId((int)MenuElemenComIncomingtInfo.FirstMemeber + 3)]
		bool IsItem();

		[DispId((int)MenuElemenComIncomingtInfo.FirstMemeber + 4)]
		bool IsMenu();

		[DispId((int)MenuElemenComIncomingtInfo.FirstMemeber + 5)]
		bool IsMenubar();

		[DispId((int)MenuElemenComIncomingtInfo.FirstMemeber + 6)]
		void SetEnabled(bool b);

		[DispId((int)MenuElemenComIncomingtInfo.FirstMemeber + 7)]
		void SetEnableFlag(bool isEnabled);

		[DispId((int)MenuElemenComIncomingtInfo.FirstMemeber + 8)]
		void SetItemName(string name);

		[DispId((int)MenuElemenComIncomingtInfo.FirstMemeber + 9)]
		void SetLabel(string label);


		// Custom members
		[DispId((int)MenuElemenComIncomingtInfo.LastMember + 1)]
		bool GetCheck();

		/// <summary>
		/// Second custom member, at LastMember+2, which is FirstMemeber+11; it takes an untyped
		/// object, so any COM variant gets through this boundary.
		/// </summary>
		[DispId((int)MenuElemenComIncomingtInfo.LastMember + 2)]
		void SetState(object b);
	}

	[Guid("9E262E51-ADEF-432a-9E62-D9C8F84F0191")]	
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisible(true)]
	public interface IMenuContainerComIncoming : IMenuElementBaseComIncoming
	{
		/// <summary>
		/// Same shared block as IMenuCheckedElementComIncoming, at identical DispIds.
		/// </summary>
		[DispId((int)MenuElemenComIncomingtInfo.FirstMemeber + 0)]
		string GetId();

		[DispId((int)MenuElemenComIncomingtInfo.FirstMemeber + 1)]
		string GetItemName();

		[DispId((int)MenuElemenComIncomingtInfo.FirstMemeber + 2)]
		IMenuElementBaseComIncoming GetParentItem();

		[DispId((int)MenuElemenComIncomingtInfo.FirstMemeber + 3)]
		bool IsItem();

		[DispId((int)MenuElemenComIncomingtInfo.FirstMemeber + 4)]
		bool IsMenu();

		[DispId((int)MenuElemenComIncomingtInfo.FirstMemeber + 5)]
		bool IsMenubar();

		[DispId((int)MenuElemenComIncomingtInfo.FirstMemeber + 6)]
		void SetEnabled(bool b);

		[DispId((int)MenuElemenComIncomingtInfo.FirstMemeber + 7)]
		void SetEnableFlag(bool isEnabled);

		[DispId((int)MenuElemenComIncomingtInfo.FirstMemeber + 8)]
		void SetItemName(string name);

		[DispId((int)MenuElemenComIncomingtInfo.FirstMemeber + 9)]
		void SetLabel(string label);


		// Custom menu members
		[DispId((int)MenuElemenComIncomingtInfo.LastMember + 1)]
		IMenuElementBaseComIncoming AddCheckItem(
			string text, 
			string id, 
			bool isChecked, 
			bool isEnabled, 
			[Optional] object pos);

		/// <summary>
		/// When a COM caller omits pos, interop passes System.Reflection.Missing, which Menu treats
		/// as append.
		/// </summary>
		[DispId((int)MenuElemenComIncomingtInfo.LastMember + 2)]
		IMenuElementBaseComIncoming AddItem(
			string text, 
			string id, 
			bool isEnabled, 
			[Optional] object pos);

		/// <summary>
		/// Takes the same optional position as the Add methods.
		/// </summary>
		[DispId((int)MenuElemenComIncomingtInfo.LastMember + 3)]
		void AddSeparatorItem([Optional] object pos);

		[DispId((int)MenuElemenComIncomingtInfo.LastMember + 4)]
		IMenuElementBaseComIncoming AddSubmenu(
			string text, 
			string id, 
			bool isEnabled, 
			[Optional] object pos);

		/// <summary>
		/// Removes direct children with this id; DeleteItemAt removes by zero-based index instead.
		/// </summary>
		[DispId((int)MenuElemenComIncomingtInfo.LastMember + 5)]
		void DeleteItem(string id);

		[DispId((int)MenuElemenComIncomingtInfo.LastMember + 6)]
		void DeleteItemAt(int pos);

		[DispId((int)MenuElemenComIncomingtInfo.LastMember + 7)]
		IMenuElementBaseComIncoming FindItem(string id);

		/// <summary>
		/// Matches the displayed label, not the id.
		/// </summary>
		[DispId((int)MenuElemenComIncomingtInfo.LastMember + 8)]
		IMenuElementBaseComIncoming FindItemName(string name);

		/// <summary>
		/// num is a zero-based index into this container's direct children.
		/// </summary>
		[DispId((int)MenuElemenComIncomingtInfo.LastMember + 9)]
		IMenuElementBaseComIncoming GetItemAt(int num);

		[DispId((int)MenuElemenComIncomingtInfo.LastMember + 10)]
		int GetItemsCount();

		[DispId((int)MenuElemenComIncomingtInfo.LastMember + 11)]
		bool IsVisible();

		[DispId((int)MenuElemenComIncomingtInfo.LastMember + 12)]
		void SetVisible(bool value);
	}
}

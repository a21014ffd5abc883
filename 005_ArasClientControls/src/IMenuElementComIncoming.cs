/*
 * Exposes a menu element to COM clients through IDispatch only, adding parent lookup, element-kind
 * checks, enabling and naming to the base element contract.
 */
namespace Aras.Client.Controls
{
	using System;
	using System.Runtime.InteropServices;
	
	
	[Guid("002E4C88-14ED-4386-BAA9-A2891A8D8339")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IMenuElementComIncoming : IMenuElementBaseComIncoming
	{
		/// <summary>
		/// COM callers bind by these DispIds rather than by declaration order, so the last two
		/// members keep the lowest numbers.
		/// </summary>
		[DispId(1610743810)]
		IMenuElementBaseComIncoming GetParentItem();

		[DispId(1610743811)]
		bool IsItem();

		[DispId(1610743812)]
		bool IsMenu();

		[DispId(1610743813)]
		bool IsMenubar();

		[DispId(1610743814)]
		void SetEnabled(bool b);

		[DispId(1610743815)]
		void SetEnableFlag(bool isEnabled);

		[DispId(1610743816)]
		void SetItemName(string name);

		[DispId(1610743817)]
		void SetLabel(string label);

		[DispId(1610743808)]
		string GetId();

		[DispId(1610743809)]
		string GetItemName();
	}
}

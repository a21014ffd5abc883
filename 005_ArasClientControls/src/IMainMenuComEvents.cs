/*
 * Declares the outgoing IDispatch event interface that MainMenu raises to COM clients. It covers
 * load, drop-down show, item select and check toggle, with DispIds counting up from
 * MenuElemenComIncomingtInfo.FirstMemeber.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Aras.Client.Controls
{
	[Guid("9C181276-9856-4297-8136-F094D59DC2CE")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisible(true)]
	public interface IMainMenuComEvents
	{
		[DispId((int)MenuElemenComIncomingtInfo.FirstMemeber + 0)]
		void Onload();

		[DispId((int)MenuElemenComIncomingtInfo.FirstMemeber + 1)]
		void OnShow();

		[DispId((int)MenuElemenComIncomingtInfo.FirstMemeber + 2)]
		void OnSelect(IMenuElementBaseComIncoming me);

		[DispId((int)MenuElemenComIncomingtInfo.FirstMemeber + 3)]
		void OnCheck(IMenuElementBaseComIncoming me);
	}
}

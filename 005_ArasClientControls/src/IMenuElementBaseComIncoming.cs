using System;
using System.Runtime.InteropServices;

namespace Aras.Client.Controls
{
	/// <summary>
	/// Late-bound IDispatch interface that every menu element implements; it is the type handed
	/// to scripts by OnSelect/OnCheck, the Find* and Add* methods and GetParentItem. Its DispIds
	/// match those of the derived element interfaces.
	/// </summary>
	[Guid("936B9E4C-4425-478F-B908-32D76D88E106")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisible(true)]
	public interface IMenuElementBaseComIncoming
	{
		[DispId((int)MenuElemenComIncomingtInfo.FirstMemeber + 0)]
		string GetId();

		[DispId((int)MenuElemenComIncomingtInfo.FirstMemeber + 2)]
		IMenuElementBaseComIncoming GetParentItem();
	}
}

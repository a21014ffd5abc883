/*
 * Read-only integer X and Y handed to COM callers, for example as event point arguments.
 */
using System;
using System.Runtime.InteropServices;

namespace Aras.Client.Controls
{
	[ComVisible(true)]
	[Guid("3E48FCB8-1980-4049-A011-971E4CBCE84D")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IPointWrapperComIncoming
	{
		int X { get; }
		int Y { get; }
	}
}

/*
 * Read-only integer bounds with lower-case member names; ICellComIncoming.GetBounds returns this
 * type.
 */
using System;

using System.Runtime.InteropServices;

namespace Aras.Client.Controls
{
	[ComVisible(true)]
	[Guid("35EC6AFB-AA7C-4296-815C-0575D949E2F7"),
	InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IRectangleWrapperComIncoming
	{
		int x { get; }
		int y { get; }
		int width { get; }
		int height { get; }
	}
}

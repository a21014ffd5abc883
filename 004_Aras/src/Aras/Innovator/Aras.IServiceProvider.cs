using System;
using System.Runtime.InteropServices;

namespace Aras.Innovator
{
	/// <summary>
	/// The COM service provider that the page's document object implements; declared here so that
	/// IEClient binds to it rather than to System.IServiceProvider.
	/// </summary>
	[ComImport]
	[Guid("6D5140C1-7436-11CE-8034-00AA006009FA")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IServiceProvider
	{
		[PreserveSig]
		int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject);
	}
}

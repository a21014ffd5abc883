/*
 * Declares a COM-visible, IDispatch-based interface for update checks, split into Begin/End pairs
 * where the Begin call takes a script callback and state object and the End call takes an
 * IAsyncResult.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Aras.IOM;
using System.Runtime.InteropServices;
using Aras.Client.Service;

namespace Aras.Client.Controls
{
	/// <summary>
	/// The GUID is this interface's identity for COM callers, so changing it changes the interface
	/// they bind to.
	/// </summary>
	[Guid("0466235E-1BFE-4f00-B13B-178F0E932CF7")]
	[InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisible(true)]
	public interface ICheckUpdateHelperComIncoming
	{
		void RefreshUpdateInfo();

		/// <summary>
		/// The check result comes back through EndCheckNewUpdates as an ArasXmlDocument.
		/// </summary>
		void BeginCheckNewUpdates(string version, string[] languageCodes, string key, [MarshalAs(UnmanagedType.IDispatch)]object callback, object state);

		Aras.IOM.ArasXmlDocument EndCheckNewUpdates([MarshalAs(UnmanagedType.IDispatch)]IAsyncResult ar);

		void BeginIsNeedCheckUpdates([MarshalAs(UnmanagedType.IDispatch)]object callback, object state);

		bool EndIsNeedCheckUpdates([MarshalAs(UnmanagedType.IDispatch)]IAsyncResult ar);

		void SetInnovatorServerConnection([MarshalAs(UnmanagedType.IDispatch)]IServerConnection serverConnection);

		[SuppressMessage("Microsoft.Design", "CA1054")]
		void Initialize(string url);

		/// <summary>
		/// These settings are exposed as strings so COM callers can read and set them.
		/// </summary>
		string InnovatorServerKey{get; set;}
		
		string LanguageCodeList{get; set;}
		
		string InnovatorCoreVersion{get; set;}
	}
}

/*
 * Declares Win32 entry points for walking and deleting WinInet cache entries, announcing a
 * settings change, allocating a console, and enumerating and inspecting windows, together with the
 * constants and the cache entry layout these calls exchange. The cache calls size their buffer in
 * two steps: a call with too small a buffer fails with ERROR_INSUFFICIENT_BUFFER and writes the
 * needed size back through the ref size argument, and the caller then retries with a buffer that
 * large.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Aras.Innovator
{
	/// <summary>Windows functions this assembly calls (kernel32, wininet, user32).</summary>
	internal static class UnsafeNativeMethods
	{
		[DllImport("kernel32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool AllocConsole();

		/// <summary>
		/// Returns the enumeration handle, or IntPtr.Zero on failure; SetLastError lets
		/// Marshal.GetLastWin32Error tell a too small buffer from an empty cache.
		/// </summary>
		[DllImport("wininet.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern IntPtr FindFirstUrlCacheEntryEx(string lpszUrlSearchPattern, int dwFlags,
			WinInetCacheEntryType dwFilter, long GroupId, IntPtr lpFirstCacheEntryInfo, ref int lpdwFirstCacheEntryInfoBufferSize,
			IntPtr lpGroupAttributes, IntPtr lpcbGroupAttributes, IntPtr lpReserved);

		/// <summary>
		/// Returns false with ERROR_NO_MORE_ITEMS after the last entry, or with
		/// ERROR_INSUFFICIENT_BUFFER when the next entry does not fit.
		/// </summary>
		[DllImport("wininet.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool FindNextUrlCacheEntryEx(IntPtr hEnumHandle, IntPtr lpNextCacheEntryInfo,
			ref int lpcbNextCacheEntryInfoBufferSize, IntPtr lpGroupAttributes, IntPtr lpcbGroupAttributes, IntPtr lpReserved);

		/// <summary>
		/// Takes the URL as a pointer, so the lpszSourceUrlName of an entry can be passed as it is
		/// while its buffer is still allocated.
		/// </summary>
		[DllImport("wininet.dll", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool DeleteUrlCacheEntry(IntPtr lpszUrlName);

		[DllImport("wininet.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool FindCloseUrlCache(IntPtr hEnumHandle);

		[DllImport("wininet.dll", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool InternetSetOption(IntPtr hInternet, InternetOptionsToSetOrQuery dwOption, byte[] lpBuffer, int dwBufferLength);

		/// <summary>
		/// cchType is the StringBuilder's capacity in characters; the result is the number of
		/// characters copied, 0 on failure.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern uint RealGetWindowClass(IntPtr hwnd, StringBuilder pszType, uint cchType);

		[DllImport("user32.dll")]
		internal static extern int GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);
	}

	/// <summary>Cache entry types for the filter of FindFirstUrlCacheEntryEx.</summary>
	internal enum WinInetCacheEntryType
	{
		NORMAL_CACHE_ENTRY = 0x00000001
	}

	/// <summary>Error codes the cache enumeration tells apart.</summary>
	internal static class WinInetConstants
	{
		internal const int ERROR_INSUFFICIENT_BUFFER = 122;
		internal const int ERROR_NO_MORE_ITEMS = 259;
	}

	/// <summary>Options of InternetSetOption.</summary>
	internal enum InternetOptionsToSetOrQuery
	{
		INTERNET_OPTION_SETTINGS_CHANGED = 39
	}

	/// <summary>INTERNET_CACHE_ENTRY_INFOW as WinInet fills it; the strings are pointers into the same buffer.</summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct INTERNET_CACHE_ENTRY_INFO
	{
		public int dwStructSize;
		/// <summary>
		/// Points into the buffer WinInet filled, so it is valid only while that buffer is held.
		/// </summary>
		public IntPtr lpszSourceUrlName;
		public IntPtr lpszLocalFileName;
		public int CacheEntryType;
		public int dwUseCount;
		public int dwHitRate;
		public int dwSizeLow;
		public int dwSizeHigh;
		public System.Runtime.InteropServices.ComTypes.FILETIME LastModifiedTime;
		public System.Runtime.InteropServices.ComTypes.FILETIME ExpireTime;
		public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;
		public System.Runtime.InteropServices.ComTypes.FILETIME LastSyncTime;
		public IntPtr lpHeaderInfo;
		public int dwHeaderInfoSize;
		public IntPtr lpszFileExtension;
		public int dwExemptDelta;
	}
}

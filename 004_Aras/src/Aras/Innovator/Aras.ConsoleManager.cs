using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Security.Permissions;

namespace Aras.Innovator
{
	internal abstract class ConsoleManager
	{
		/// <summary>Create a console window if it is not already created </summary>
		[SuppressMessage("Microsoft.Design", "CA1031")]
		[Conditional("DEBUG_CONSOLE")]
		public static void InitializeConsoleManager()
		{
			try
			{
				UnsafeNativeMethods.AllocConsole();
			}
			catch (Exception)
			{
			}
		}
	}
}

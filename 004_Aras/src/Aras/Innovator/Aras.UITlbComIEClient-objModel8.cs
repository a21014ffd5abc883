/*
 * Picks the InnovatorWindow subclass that wraps a browser object by reading the installed IE major
 * version from HKLM. Versions 6, 7 and 8 each get their own class. Older versions throw
 * NotImplementedException, and newer versions reuse the IE8 class.
 */
using System;
using System.Security.Permissions;
using SHDocVW;

namespace Aras.Innovator
{
	internal static class InnovatorWindowFactory
	{
		internal static InnovatorWindow Create(IWebBrowser2 nativeInternetExplorer)
		{
            string iePresentVersion;
			using(Microsoft.Win32.RegistryKey iePath =
				Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Internet Explorer"))
			{
				iePresentVersion = (string) iePath.GetValue("Version", null);
			}

			// Version parsing needs at least major.minor; a stored value such as "7.0.5730.13"
			// gives Major 7.
			Version ieVersion = new Version(iePresentVersion);
			switch(ieVersion.Major)
			{
				case 8:
					return new InnovatorIE8Window(nativeInternetExplorer);
				case 7:
					return new InnovatorIE7Window(nativeInternetExplorer);
				case 6:
					return new InnovatorIE6Window(nativeInternetExplorer);
				default:
					// if IE 5 or earlier
					if(6 > ieVersion.Major) throw new NotImplementedException("IE 5 and prior are not supported");
					
					// further versions support more features, not less
					return new InnovatorIE8Window(nativeInternetExplorer);

			}
		}
	}
}

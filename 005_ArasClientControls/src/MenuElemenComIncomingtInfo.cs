/*
 * Defines the DispId layout: ten shared element members run from FirstMemeber to LastMember
 * (FirstMemeber+9), and custom members start at LastMember+1.
 */
using System.Windows.Forms;

namespace Aras.Client.Controls
{
	internal abstract class MenuElemenComIncomingtInfo
	{
		protected MenuElemenComIncomingtInfo()
		{
		}

		internal const int  MembersNumber = 10;
		internal const int  FirstMemeber = 1610743808;
		internal const int  LastMember   = FirstMemeber + MembersNumber - 1;
	}
}

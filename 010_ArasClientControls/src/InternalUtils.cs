using System.Drawing;

namespace Aras.Client.Controls
{
	internal static partial class InternalUtils
	{
		/// <summary>
		/// The picture at the URL (or in an &lt;img src&gt; tag), loaded and cached by the grid's image loader.
		/// </summary>
		internal static Image GetImageA(string url)
		{
			return ImageLoader.VaultFileCellImageLoader.GetImageA(url);
		}
	}
}

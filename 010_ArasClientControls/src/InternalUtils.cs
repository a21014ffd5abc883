using System;
using System.Collections.Generic;
using System.Drawing;

namespace Aras.Client.Controls
{
	internal static partial class InternalUtils
	{
		private static Dictionary<string, Image> s_fileImages = new Dictionary<string, Image>();

		/// <summary>
		/// The picture at the URL (or in an &lt;img src&gt; tag). A file beside the program is read here once;
		/// other URLs go to the grid's image loader, which signs the request in as the current user.
		/// </summary>
		internal static Image GetImageA(string url)
		{
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || !uri.IsFile)
			{
				return ImageLoader.VaultFileCellImageLoader.GetImageA(url);
			}
			Image image;
			if (!s_fileImages.TryGetValue(uri.LocalPath, out image))
			{
				image = System.IO.File.Exists(uri.LocalPath) ? Image.FromFile(uri.LocalPath) : null;
				s_fileImages[uri.LocalPath] = image;
			}
			return image;
		}
	}
}

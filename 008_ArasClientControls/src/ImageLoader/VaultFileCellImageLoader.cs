/*
 * Loads a picture for a grid cell from a URL, which may be given bare or wrapped in an img tag,
 * and sets it as the cell's picture. GetImageA keeps downloaded bytes in a static dictionary keyed
 * by the trimmed URL, so later calls for a cached URL skip the request. _readImageFromStream fills
 * that dictionary, then GetImageA decodes a copy of the bytes into a Bitmap. When the server
 * answers 404, an embedded resource image is cached under the URL instead.
 */
namespace Aras.Client.Controls.ImageLoader
{
  using System;
  using System.Collections.Generic;
  using System.Windows.Forms;
  using System.Drawing;
  using Aras.Net;
  using System.Net;
  using System.IO;
  using System.Reflection;
  using System.Web;
  using System.Text.RegularExpressions;

  internal class VaultFileCellImageLoader : ImageLoaderBase
  {
    private string imageUrl;
    private Cell cell;

    internal VaultFileCellImageLoader(string imageUrl, Cell cell) : base(cell.row.grid, new string[] { imageUrl })
    {
      this.imageUrl = imageUrl;
      this.cell = cell;
    }

    public override void AssignImages()
    {
      cell.row.grid.SuspendLayout();
      cell.Picture = GetImageA(imageUrl, true);
      cell.Invalidate(false);
      cell.row.grid.ResumeLayout();
    }

    public override void LoadImages()
    {
      // Does the same synchronous work as AssignImages, so the download runs on the calling
      // thread.
      AssignImages();
    }

    // ==========================================================================================
    // For file-cell conversion to picture
    // ==========================================================================================
    private static Dictionary<string, byte[]> s_hImages = new Dictionary<string, byte[]>();
    //the regex parses the input sting match "<img src="someurl/picname.jpg>" too, by using two groups of matches
    private static Regex pictureRegex = new Regex("^<img\\s+src\\s*=\\s*\"([^\"]*)\"\\s*/?>$|^<img\\s+src\\s*=\\s*'([^']*)'\\s*/?>$", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);

    internal static Image GetImageA(string absolutePath, bool vaultFile = false)
    {
      Match match = pictureRegex.Match(absolutePath);
      if (match.Success)
      {
        string str1 = match.Groups[1].Value;
        string str2 = match.Groups[2].Value;
        // For <img src='a/b.jpg'> group 1 is empty and group 2 gives a/b.jpg; input that doesn't
        // match the pattern is used unchanged.
        absolutePath = string.IsNullOrEmpty(str1) ? (string.IsNullOrEmpty(str2) ? null : str2) : str1;
      }
      if (string.IsNullOrEmpty(absolutePath))
        return null;

      string url = absolutePath.Trim();
      if (string.IsNullOrEmpty(url))
        return null;

      byte[] buffer;
      Image image = null;

      // On a miss the bytes reach s_hImages only through _readImageFromStream and are read back
      // below; if the request failed without a 404, buffer stays null and null is returned.
      if (!s_hImages.TryGetValue(url, out buffer))
      {
        Stream s = null;
        Uri requestUri = new Uri(url);
        ICookieContainerProvider provider1 = CookieContainerProviderFactory.GetContextBasedCookieContainerProvider(requestUri);
        WebRequest request = ApplicationRequestProvider.Instance.GetWebRequest(requestUri, provider1);

        // Include Innovator user authentication information, only for a vault file URL that the server gave.
        if (vaultFile)
        {
          // The user name and database name are URL-encoded, while the password is sent as it is.
          request.Headers.Add("AUTHUSER", HttpUtility.UrlEncode(InnovatorUser.Current.UserName));
          request.Headers.Add("AUTHPASSWORD", InnovatorUser.Current.Password);
          request.Headers.Add("DATABASE", HttpUtility.UrlEncode(InnovatorUser.Current.DatabaseName));
        }

        try
        {
          using (WebResponse response = request.GetResponse())
          {
            Stream responseStream = response.GetResponseStream();
            if (!_readImageFromStream(responseStream, response.ContentLength, url))
              return null;
          }
        }
        catch (ProtocolViolationException)
        {
        }
        catch (WebException webEx)
        {
          // Only a 404 that carries a response gets the fallback resource; other failures leave s
          // null.
          if (webEx.Response != null)
          {
            HttpWebResponse httpResponse = (HttpWebResponse)webEx.Response;
            if (HttpStatusCode.NotFound == httpResponse.StatusCode)
            {
              s = Assembly.GetExecutingAssembly().GetManifestResourceStream("Aras.Client.Controls.ImageLoader.404.gif");
            }
          }
        }
        catch (InvalidOperationException)
        {
        }

        if (s != null)
        {
          if (!_readImageFromStream(s, s.Length, url))
            return null;
        }

        s_hImages.TryGetValue(url, out buffer);
      }

      if (buffer != null)
      {
        // Decoding works on a copy so the cached array stays intact, and the Bitmap copy stays
        // valid after the stream is disposed.
        byte[] biff = new byte[buffer.Length];
        if (biff != null)
        {
          buffer.CopyTo(biff, 0);
          // Init another stream from cloned biff array
          // The original buffer container should not be closed. 
          using (Stream stream = new MemoryStream(biff))
          {
            try
            {
              using (Image img = Image.FromStream(stream))
                image = new Bitmap(img);
            }
            catch (ArgumentException)
            {
              // Bytes that fail to decode are dropped from the cache, so the next call requests
              // the URL again.
              s_hImages.Remove(url);
            }
          }
        }
      }
      return image;
    }

    private static bool _readImageFromStream(Stream s, long length, string url)
    {
      try
      {
        // A negative length, such as a ContentLength of -1 when none is sent, returns false and
        // caches nothing.
        int l = (int)length;
        if (l < 0)
          return false;
        byte[] data = new byte[l];
        int pos = 0;

        while (l > 0)
        {
          int readn = s.Read(data, pos, l);
          // Reading stops at end of stream, so a body shorter than the length leaves trailing
          // zeros in the array.
          if (readn == 0)
            break;
          pos += readn;
          l -= readn;
        }
        lock (s_hImages)
        {
          // The first bytes stored for a URL are kept and later ones are discarded.
          if (!s_hImages.ContainsKey(url))
          {
            s_hImages.Add(url, data);
          }
        }
        return true;
      }
      finally
      {
        // The stream is closed on every path, including the early return and exceptions.
        s.Close();
      }
    }
  }
}

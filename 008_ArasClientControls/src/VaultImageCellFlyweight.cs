/*
 * Turns cell values that are vault image tags into img tags that point at fetched file URLs, and
 * picks the image loader for a cell. RegisterValue queues matching tags, and the next CastValue
 * resolves the whole queue in one getFileUrls call before it substitutes. The cache lives in
 * static fields shared by all instances, so resolved tags are not queued again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Aras.IOM;
using Aras.Client.Controls.ImageLoader;
using System.Globalization;
using System.Linq;

namespace Aras.Client.Controls
{
  class VaultImageCellFlyweight : ICellFlyweight
  {
    static Dictionary<string, string> _initializedImgTags = new Dictionary<string, string>();
    static List<string> _uninitializedImgTags = new List<string>();
    /// <summary>
    /// Matches a whole vault img tag, ignoring case. Group 1 captures the fileId from a
    /// double-quoted src and group 2 from a single-quoted one.
    /// </summary>
    static Regex _pictureRegex = new Regex(@"^<img\s+src\s*=\s*""vault:///\?fileId=([^""]*)""\s*/?>$|^<img\s+src\s*=\s*'vault:///\?fileId=([^']*)'\s*/?>$", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
    /// <summary>
    /// Matches any img tag with a quoted src and captures the whole src text. Unlike _pictureRegex,
    /// it is case-sensitive.
    /// </summary>
    static Regex pictureRegex = new Regex(@"^<img\s+src\s*=\s*""([^""]*)""\s*/?>$|^<img\s+src\s*=\s*'([^']*)'\s*/?>$", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);

    public void RegisterValue(object value)
    {
      var str = value as string;
      // Only resolved tags are skipped. A tag registered twice before resolution stays in the
      // queue twice, and InitializeUrls overwrites the same key.
      if (str != null && _pictureRegex.Match(str).Success && !_initializedImgTags.ContainsKey(str))
      {
        lock (_uninitializedImgTags)
        {
          _uninitializedImgTags.Add(str);
        }
      }
    }

    private static string GetFileIdFromImgTag(string tag)
    {
      Match match = _pictureRegex.Match(tag);
      string vaultUriGroup = match.Groups[1].Value;
      string doubleQuoteVaultUriGroup = match.Groups[2].Value;
      string fileId = string.IsNullOrEmpty(vaultUriGroup) ? string.IsNullOrEmpty(doubleQuoteVaultUriGroup) ? null : doubleQuoteVaultUriGroup : vaultUriGroup;
      return fileId;
    }

    private static void InitializeUrls()
    {
      lock (_uninitializedImgTags)
      {
        ArrayList ids = new ArrayList(_uninitializedImgTags.Select(GetFileIdFromImgTag).ToArray());
        ArrayList urls = InnovatorUser.Current.ISConnection.getFileUrls(ids, default(UrlType));
        // Tags and URLs are paired by position, so urls must hold an entry for each queued tag, in
        // the same order.
        for (int i = 0; i < _uninitializedImgTags.Count; i++)
        {
          _initializedImgTags[_uninitializedImgTags[i]] = urls[i].ToString();
        }
        _uninitializedImgTags.Clear();
      }
    }

    public object CastValue(object value)
    {
      if (_uninitializedImgTags.Count > 0)
      {
        InitializeUrls();
      }
      var valueStr = value as string;
      if (valueStr != null && _initializedImgTags.ContainsKey(valueStr))
      {
        return string.Format(CultureInfo.InvariantCulture, "<img src='{0}' />", _initializedImgTags[valueStr]);
      }
      return value;
    }

    public ImageLoaderBase GetImageLoader(string imgTag, Cell cell)
    {
      bool contains = false;
      contains = _uninitializedImgTags.Contains(imgTag.ToString()) || _initializedImgTags.ContainsKey(imgTag.ToString());

      // Here fileId is the full src text of the cell's current value, not just the id.
      Match match = pictureRegex.Match(cell.CurrentValue);
      string fileId = null;
      if (match.Success)
      {
        string vaultUriGroup = match.Groups[1].Value;
        string doubleQuoteVaultUriGroup = match.Groups[2].Value;
        fileId = string.IsNullOrEmpty(vaultUriGroup) ? string.IsNullOrEmpty(doubleQuoteVaultUriGroup) ? null : doubleQuoteVaultUriGroup : vaultUriGroup;
      }

      // Tags that are queued or resolved get a VaultFileCellImageLoader; any other tag gets a
      // CellImageLoader.
      if (contains)
      {
        return new VaultFileCellImageLoader(fileId, cell);
      }
      else
      {
        return new CellImageLoader(fileId, cell);
      }
    }
  }
}

/*
 * Loads the two check-box icons for a grid, using icons/item_chk0.gif or icons/item_chk1.gif
 * wherever a URL is null or empty. AssignImages installs them as the grid's unchecked and checked
 * icons only when both images load, then refreshes the cells.
 */
namespace Aras.Client.Controls.ImageLoader
{
  using System.Windows.Forms;

  internal class CheckBoxImageLoader : ImageLoaderBase
  {
    private Grid grid;
    private string[] images = new string[2];

    /// <summary>
    /// The images array needs at least two entries; the base loader and the field receive the same
    /// defaulted URLs.
    /// </summary>
    internal CheckBoxImageLoader(string[] images, Grid grid) : base(grid, new string[]{string.IsNullOrEmpty(images[0])?"icons/item_chk0.gif":images[0], string.IsNullOrEmpty(images[1])?"icons/item_chk1.gif":images[1]})
    {
      this.images[0] = string.IsNullOrEmpty(images[0]) ? "icons/item_chk0.gif" : images[0];
      this.images[1] = string.IsNullOrEmpty(images[1]) ? "icons/item_chk1.gif" : images[1];
      this.grid = grid;
    }

    private static string[] AdjustImageUrls(string[] images)
    {
      return images;
    }

    public override void AssignImages()
    {
      var img1 = ImageLoaderBase.GetImage(images[0]);
      var img2 = ImageLoaderBase.GetImage(images[1]);
      if (img1 != null && img2 != null)
      {
        grid.SuspendLayout();
        grid.props.icon_chk0 = img1;
        grid.props.icon_chk1 = img2;
        grid.cellChanged();
        grid.ResumeLayout();
      }
    }
  }
}

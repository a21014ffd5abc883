/*
 * Loads the ascending and descending sort icons for a grid, using icons/up.gif or icons/down.gif
 * wherever a URL is null or empty. AssignImages sets them on the grid's properties only when both
 * images load, then refreshes the cells.
 */
namespace Aras.Client.Controls.ImageLoader
{
  using System.Windows.Forms;

  internal class SortImageLoader:ImageLoaderBase
  {
    private string imageUrl1;
    private string imageUrl2;
    private Grid grid;

    internal SortImageLoader(string[] images, Grid grid)
      : base(grid, new string[] { string.IsNullOrEmpty(images[0])?"icons/up.gif":images[0], string.IsNullOrEmpty(images[1])?"icons/down.gif":images[1]})
    {
      imageUrl1 = string.IsNullOrEmpty(images[0]) ? "icons/up.gif" : images[0];
      imageUrl2 = string.IsNullOrEmpty(images[1]) ? "icons/down.gif" : images[1];
      this.grid = grid;
    }

    public override void AssignImages()
    {
      var img1 = ImageLoaderBase.GetImage(imageUrl1);
      var img2 = ImageLoaderBase.GetImage(imageUrl2);
      if (img1 != null && img2 != null)
      {
        grid.SuspendLayout();
        grid.props.icon_up = img1;
        grid.props.icon_down = img2;
        grid.cellChanged();
        grid.ResumeLayout();
      }
    }
  }
}

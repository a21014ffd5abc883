/*
 * Loads one image from a URL for an item in a context menu. AssignImages sets it as the item's
 * image, with layout suspended, and invalidates the menu so it redraws with the new image.
 */
namespace Aras.Client.Controls.ImageLoader
{
  using System.Windows.Forms;

  internal class MenuAddImageLoader : ImageLoaderBase
  {
    private string imageUrl;
    private ToolStripItem toolStripItem;
    private ContextMenuStrip contextMenuStrip;

    internal MenuAddImageLoader(string imageUrl, ToolStripItem toolStripItem, ContextMenuStrip contextMenuStrip) : base(contextMenuStrip, new string[] { imageUrl })
    {
      this.imageUrl = imageUrl;
      this.toolStripItem = toolStripItem;
      this.contextMenuStrip = contextMenuStrip;
    }

    public override void AssignImages()
    {
      contextMenuStrip.SuspendLayout();
      // Unlike the grid loaders, this assigns the result without checking it for null.
      toolStripItem.Image = ImageLoaderBase.GetImage(imageUrl);
      contextMenuStrip.Invalidate();
      contextMenuStrip.ResumeLayout();
    }
  }
}

/*
 * Loads one image from one address and sets it as a menu item wrapper's image on a tool strip. The
 * strip and a one-element address array go to the base class, and AssignImages later reads the
 * image back through GetImage by the same address.
 */
using System.Windows.Forms;

namespace Aras.Client.Controls.ImageLoader {
  /// <summary>
  /// Loads the bitmap and assigns it to the ToolStripMenuItemWrapper.
  /// </summary>
  internal class ToolStripImageLoader : ImageLoaderBase
  {
    private string imageUrl;
    private ToolStripMenuItemWrapper toolStripMenuItemWrapper;
    private ToolStrip toolStrip;

    internal ToolStripImageLoader(string imageUrl, ToolStripMenuItemWrapper toolStripMenuItemWrapper, ToolStrip toolStrip)
      : base(toolStrip, new string[] { imageUrl })
    {
      this.imageUrl = imageUrl;
      this.toolStrip = toolStrip;
      this.toolStripMenuItemWrapper = toolStripMenuItemWrapper;
    }
    /// <summary>
    /// Layout is suspended while the image is swapped, and the strip is invalidated so that it
    /// repaints with the new image.
    /// </summary>
    public override void AssignImages()
    {
      toolStrip.SuspendLayout();
      toolStripMenuItemWrapper.Image = GetImage(imageUrl);
      toolStrip.Invalidate();
      toolStrip.ResumeLayout();
    }
  }
}

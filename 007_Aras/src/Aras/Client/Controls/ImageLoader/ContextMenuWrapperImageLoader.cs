using System.Windows.Forms;

namespace Aras.Client.Controls.ImageLoader {
  /// <summary>
  /// Load the bitmap and assign it to the ToolStripMenuItemWrapper.
  /// </summary>
  internal class ContextMenuWrapperImageLoader : ImageLoaderBase 
  {
    private string imageUrl;
    private ToolStripMenuItemWrapper toolStripMenuItemWrapper;
    private ContextMenuStrip contextMenuStrip;

    internal ContextMenuWrapperImageLoader(string imageUrl, ToolStripMenuItemWrapper toolStripMenuItemWrapper, ContextMenuStrip contextMenuStrip) 
      : base(contextMenuStrip, new string[] { imageUrl })
    {
      this.imageUrl = imageUrl;
      this.toolStripMenuItemWrapper = toolStripMenuItemWrapper;
      this.contextMenuStrip = contextMenuStrip;
    }

    /// <summary>
    /// Assigns an image to the ToolStripMenuItemWrapper's Image property.
    /// </summary>
    public override void AssignImages()
    {
      // Layout is suspended while the image is set and then the strip is invalidated, so the
      // loaded icon is drawn with a single relayout.
      contextMenuStrip.SuspendLayout();
      toolStripMenuItemWrapper.Image = GetImage(imageUrl);
      contextMenuStrip.Invalidate();
      contextMenuStrip.ResumeLayout();
    }
  }
}

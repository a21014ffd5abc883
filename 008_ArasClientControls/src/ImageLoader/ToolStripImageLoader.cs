/*
 * Sets one menu item's image from a URL when the item lives in a ToolStrip, such as another item's
 * drop-down. The base class gets the strip and URL, and AssignImages fetches the image with
 * GetImage.
 */
using System.Windows.Forms;

namespace Aras.Client.Controls.ImageLoader
{
    internal class ToolStripImageLoader : ImageLoaderBase
    {
        private string imageUrl;
        private ToolStripMenuItemWrapper toolStripMenuItemWrapper;
        private ToolStrip toolStrip;

        internal ToolStripImageLoader(string imageUrl, ToolStripMenuItemWrapper toolStripMenuItemWrapper, ToolStrip toolStrip) 
            : base(toolStrip, imageUrl)
        {
            this.imageUrl = imageUrl;
            this.toolStrip = toolStrip;
            this.toolStripMenuItemWrapper = toolStripMenuItemWrapper;
        }

        public override void AssignImages()
        {
            // Suspending layout around the change lets the strip relayout and repaint once.
            toolStrip.SuspendLayout();
            toolStripMenuItemWrapper.Image = GetImage(imageUrl);
            toolStrip.Invalidate();
            toolStrip.ResumeLayout();
        }
    }
}

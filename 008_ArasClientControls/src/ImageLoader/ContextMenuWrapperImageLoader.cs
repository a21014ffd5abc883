/*
 * Sets one context menu item's image from a URL. The owning strip and the URL go to
 * ImageLoaderBase, and AssignImages gets the picture through the base's GetImage and puts it on
 * the item.
 */
using System.Windows.Forms;

namespace Aras.Client.Controls.ImageLoader
{
    internal class ContextMenuWrapperImageLoader : ImageLoaderBase
    {
        private string imageUrl;
        private ToolStripMenuItemWrapper toolStripMenuItemWrapper;
        private ContextMenuStrip contextMenuStrip;

        internal ContextMenuWrapperImageLoader(string imageUrl, ToolStripMenuItemWrapper toolStripMenuItemWrapper, ContextMenuStrip contextMenuStrip) 
            : base(contextMenuStrip, imageUrl)
        {
            this.imageUrl = imageUrl;
            this.toolStripMenuItemWrapper = toolStripMenuItemWrapper;
            this.contextMenuStrip = contextMenuStrip;
        }

        public override void AssignImages()
        {
            // Layout stays suspended until the strip is invalidated, so the resized item is laid
            // out in one pass.
            contextMenuStrip.SuspendLayout();
            toolStripMenuItemWrapper.Image = GetImage(imageUrl);
            contextMenuStrip.Invalidate();
            contextMenuStrip.ResumeLayout();
        }
    }
}

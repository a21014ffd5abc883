/*
 * Loads one icon URL for a TreeGrid and stores the image in the grid's icons dictionary under the
 * given ID, replacing any earlier entry for that ID. It then invalidates the whole grid so that
 * every row using the icon repaints.
 */
using System.Windows.Forms;

namespace Aras.Client.Controls.ImageLoader
{
    /// <remarks>Client code:</remarks>
    /// <example>new IconImageLoader(.....).Load(httpClient)</example>
    internal class IconImageLoader : ImageLoaderBase
    {
        protected string imageUrl;
        private string ID;
        private TreeGrid treeGrid;

        internal IconImageLoader(string imageUrl, string ID, TreeGrid treeGrid)
            : base(treeGrid, new string[] { imageUrl })
        {
            this.imageUrl = imageUrl;
            this.ID = ID;
            this.treeGrid = treeGrid;
        }

        override public void AssignImages()
        {
            this.treeGrid.SuspendLayout();
            // set

            this.treeGrid.icons[this.ID] = GetImage(this.imageUrl);
            this.treeGrid.Invalidate();
            this.treeGrid.ResumeLayout();
        }

    }
}

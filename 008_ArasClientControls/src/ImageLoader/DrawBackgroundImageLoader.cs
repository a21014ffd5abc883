namespace Aras.Client.Controls.ImageLoader
{
    /// <summary>
    /// Asynchronous image loader for Cell.DrawBackground property
    /// </summary>
    /// <remarks>Client code:</remarks>
    /// <example>new DrawBackgroundImageLoader(.....).Load(httpClient)</example>
    internal class DrawBackgroundImageLoader : ImageLoaderBase
    {
        private string imageUrl;
        private Cell cell;

        /// <summary>
        /// Standard constructor
        /// </summary>
        /// <param name="imageUrl"></param>
        /// <param name="cell"></param>
        internal DrawBackgroundImageLoader(string imageUrl, Cell cell)
            : base(cell.row.grid, new string[] { imageUrl })
        {
            this.imageUrl = imageUrl;
            this.cell = cell;
        }        

        /// <summary>
        /// Executes operations that assign loaded images to the cell.DrawBackground field of the Cell object.
        /// For asynchronous architecture, Image assigned from a separate thread,
        /// thats why curretn object created explicitly by the distinct class
        /// </summary>
        /// <remarks>>For more details see http://msdn.microsoft.com/en-us/library/008y4s54(VS.80).aspx</remarks>
        override public void AssignImages()
        {
            // Suspending Layout for CHILD CONTROLS of the form object 
            // (Maybe some of the Child controls calls SuspendLayout() method earlier - important for complicated controls
            this.cell.row.grid.SuspendLayout();
            // set
            cell.bgPic = GetImage(this.imageUrl);

            // false repaints just this cell rather than its whole row.
            cell.Invalidate(false);

            // Resume layout for child controls of the Form object
            this.cell.row.grid.ResumeLayout();
        }
    }
}

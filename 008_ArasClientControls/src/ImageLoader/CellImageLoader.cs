namespace Aras.Client.Controls.ImageLoader
{
    /// <summary>
    /// Asynchronous image loader for Cell_EX.Picture property
    /// </summary>
    /// <remarks>Client code:</remarks>
    /// <example>new CellImageLoader(.....).Load(httpClient)</example>
    internal class CellImageLoader : ImageLoaderBase
    {        
        private string imageUrl;
        private Cell cell;

        /// <summary>
        /// Standard constructor
        /// </summary>
        /// <param name="imageUrl"></param>
        /// <param name="cell"></param>
        internal CellImageLoader(string imageUrl, Cell cell)
            : base(cell.row.grid, new string[] { imageUrl })
        {
            this.imageUrl = imageUrl;
            this.cell = cell;
        }

        /// <summary>
        /// Executes operations that assign loaded images to the cell.Picture field of the Cell_EX object.
        /// For asynchronous architecture, Image assigned from a separate thread,
        /// thats why curretn object created explicitly by the distinct class
        /// </summary>
        /// <remarks>For more details see http://msdn.microsoft.com/en-us/library/008y4s54(VS.80).aspx</remarks>
        override public void AssignImages()
        {
            this.cell.row.grid.SuspendLayout();
            // set
            cell.Picture = GetImage(this.imageUrl);
                
            cell.Invalidate(false);

            // Resume layout for child controls of the Form object
            this.cell.row.grid.ResumeLayout();
        }

    }
}

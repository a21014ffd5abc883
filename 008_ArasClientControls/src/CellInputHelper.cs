/*
 * Paints an icon into a cell rectangle over a white background, shrinking it to the cell height
 * when it doesn't fit.
 */
namespace Aras.Client.Controls
{
  using System.Drawing;
  using System.Drawing.Drawing2D;

  internal class CellInputHelper
  {
    internal CellInputHelper(Image icon)
    {
      Icon = icon;
      Width = 22;
    }
    
    internal bool Enabled { get; set; }
    internal Image Icon { get; set; }

    internal void Draw(Graphics g, Rectangle bound)
    {
      g.FillRectangle(Brushes.White, bound);
      int width = Icon.Width;
      int height = Icon.Height;
      int boxWidth = bound.Width;
      int boxHeight = bound.Height;
      if (width == -1 || height == -1)
      {
        return;
      }
      double ratio = (double)boxHeight / height;
      Rectangle drawRectangle;
      // An icon that fits is drawn at its own size and centered. Otherwise it is scaled by
      // boxHeight/height to the full bound height and centered horizontally; for example, a 32x32
      // icon in a 22x16 bound scales by 0.5 to 16x16 at X+3.
      if (width <= boxWidth && height <= boxHeight)
      {
        drawRectangle =  new Rectangle(bound.X + (bound.Width - width) / 2, bound.Y + (bound.Height - height) / 2, width, height);
      }
      else
      {
        drawRectangle = new Rectangle((int)(bound.X + (boxWidth - width * ratio) / 2), bound.Y, (int)(width * ratio), bound.Height);
      }
      g.DrawImage(Icon, drawRectangle, new Rectangle(0, 0, width, height), GraphicsUnit.Pixel);
    }

    internal int Width { get;  set; }
  }
}

using System;
using System.Drawing;
using System.Drawing.Printing;

namespace Aras.Printing
{
    /// <summary>
    /// Page settings handed to a printable control. Areas are in hundredths of an inch, with the
    /// page's orientation applied.
    /// </summary>
    public class PageSettings : System.Drawing.Printing.PageSettings
    {
        public PageSettings()
        {
        }

        public PageSettings(PrinterSettings printerSettings)
            : base(printerSettings)
        {
        }

        /// <summary>The area the printer can reach; the whole paper when the printer does not tell it.</summary>
        public RectangleF PrintableAreaI
        {
            get
            {
                RectangleF area = PrintableArea;
                if (area.Width <= 0 || area.Height <= 0)
                    area = new RectangleF(0, 0, PaperSize.Width, PaperSize.Height);
                return Landscape ? new RectangleF(area.Y, area.X, area.Height, area.Width) : area;
            }
        }

        /// <summary>The printable area less the margins.</summary>
        public RectangleF ContentAreaI
        {
            get
            {
                RectangleF area = PrintableAreaI;
                Margins margins = Margins;
                return new RectangleF(area.X + margins.Left, area.Y + margins.Top,
                    area.Width - margins.Left - margins.Right, area.Height - margins.Top - margins.Bottom);
            }
        }
    }

    /// <summary>A control that prints itself through a PrintDocument.</summary>
    public interface IPrintable
    {
        PrintDocument GetPrintDocument(PageSettings pageSettings);
    }
}

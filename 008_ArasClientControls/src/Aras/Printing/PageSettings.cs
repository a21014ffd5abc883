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
        private Margins margins = new Margins(100, 100, 100, 100);

        public PageSettings()
        {
        }

        public PageSettings(PrinterSettings printerSettings)
            : base(printerSettings)
        {
        }

        /// <summary>The margins; kept here too, so that pages can be laid out (preview, file) where no printer is installed.</summary>
        public new Margins Margins
        {
            get
            {
                try
                {
                    return base.Margins;
                }
                catch (InvalidPrinterException)
                {
                    return margins;
                }
            }
            set
            {
                margins = value;
                try
                {
                    base.Margins = value;
                }
                catch (InvalidPrinterException)
                {
                }
            }
        }

        /// <summary>The area the printer can reach; a whole Letter page when no printer is installed.</summary>
        public RectangleF PrintableAreaI
        {
            get
            {
                RectangleF area = PrintableArea;
                if (area.Width <= 0 || area.Height <= 0)
                    return Landscape ? new RectangleF(0, 0, 1100, 850) : new RectangleF(0, 0, 850, 1100);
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

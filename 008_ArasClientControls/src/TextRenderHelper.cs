/*
 * Draws and measures single-line text on a Graphics. It uses GDI+ DrawString and MeasureString
 * when the target is a printer and TextRenderer otherwise. The device kind is read through
 * GetDeviceCaps in SetDeviceType, which also keeps that Graphics for later calls, so SetDeviceType
 * or the Graphics constructor must run before DrawText or any measure method. Right-to-left layout
 * is turned on when the AppDomain data slot "Direction" holds exactly "rtl".
 */
namespace Aras.Client.Controls
{
  using System;
  using System.Drawing;
  using System.Windows.Forms;

  /*
   * This class is a main purpuse to make GetHdc() once when new device context
   * is need.
   */ 
  internal class TextRenderHelper
  {
    internal enum DeviceContextType
    {
      Printer = 0,
      Screen = 1
    }

    internal DeviceContextType DeviceType {get; set;}

    #region Private
    
    /// <summary>
    /// Flags used for every TextRenderer call; each caller's specialFlags are OR-ed onto them.
    /// </summary>
    private TextFormatFlags DefaultTextFormat = TextFormatFlags.Default | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine
                                                                              | TextFormatFlags.PreserveGraphicsClipping | TextFormatFlags.PreserveGraphicsTranslateTransform;
    private Graphics _PaintContext;
    private StringFormat DefaultStringFormat;
    
    #endregion

    #region Public

    internal TextRenderHelper()
    {
      // Only the printer path uses this format: it trims overflowing text with an ellipsis and
      // shows ampersands literally.
      DefaultStringFormat = new StringFormat();
      DefaultStringFormat.Trimming = StringTrimming.EllipsisCharacter;
      DefaultStringFormat.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
      DeviceType = TextRenderHelper.DeviceContextType.Screen;

      SetTextDirectionFlag();
    }

    private void SetTextDirectionFlag()
    {
      System.Object direction = AppDomain.CurrentDomain.GetData("Direction");
      if (direction != null && !string.IsNullOrEmpty(direction.ToString()))
      {
        // The comparison is ordinal and case-sensitive, so "RTL" leaves the flag off.
        if (direction.ToString().Equals("rtl"))
        {
          DefaultTextFormat |= TextFormatFlags.RightToLeft;
        }
      }
    }

    internal TextRenderHelper(Graphics dc)
      : this()
    {
      SetDeviceType(dc);
    }

    internal void SetDeviceType(Graphics dc)
    {
      _PaintContext = dc;
      // GetHdc locks the Graphics, so ReleaseHdc must come before any other call on it.
      // gdi32 exists only on Windows; elsewhere the device counts as a screen.
      UnsafeNativeMethods.DeviceTechnology deviceFlag = UnsafeNativeMethods.DeviceTechnology.DT_RASDISPLAY;
      if (Environment.OSVersion.Platform == PlatformID.Win32NT)
      {
        IntPtr hdc = dc.GetHdc();
        try
        {
          deviceFlag = (UnsafeNativeMethods.DeviceTechnology) UnsafeNativeMethods.GetDeviceCaps(hdc, UnsafeNativeMethods.DeviceCapsItems.TECHNOLOGY);
        }
        finally
        {
          dc.ReleaseHdc();
        }
      }
      // A TECHNOLOGY value of 0 counts as a printer, as DT_RASPRINTER does; any other value counts
      // as a screen.
      if ((deviceFlag == 0) || (deviceFlag == UnsafeNativeMethods.DeviceTechnology.DT_RASPRINTER))
      {
        DeviceType = DeviceContextType.Printer;
      }
      else
      {
        DeviceType = DeviceContextType.Screen;
      }
    }

    internal void DrawText(string txt, Font font, Color color, RectangleF rectangleF, TextFormatFlags specialFlags)
    {
      if (DeviceType == DeviceContextType.Printer)
      {
        using (SolidBrush solidBrush = new SolidBrush(color))
        {
          _PaintContext.DrawString(txt, font, solidBrush, rectangleF, DefaultStringFormat);
        }
      }
      else
      {
        // Converts to whole pixels without losing the far edge. X 10.6 rounds to 11, and width
        // 20.2 - (10.6 - 11) = 20.6 rounds up to 21, so the right edge moves from 30.8 to 32.
        Rectangle rec = Rectangle.Empty;
        rec.X = (int) Math.Round((double) rectangleF.X, 0);
        rec.Y = (int) Math.Round((double) rectangleF.Y, 0);
        rec.Width = (int) Math.Ceiling((double) (rectangleF.Width - (rectangleF.X - rec.X)));
        rec.Height = (int) Math.Ceiling((double) (rectangleF.Height - (rectangleF.Y - rec.Y)));
        TextRenderer.DrawText(_PaintContext, txt, font, rec, color, DefaultTextFormat | specialFlags);
      }
    }


    public float MeasureTextWidth(string txt, Font font)
    {
      return MeasureTextWidth(txt, font, TextFormatFlags.Default);
    }

    public float MeasureTextWidth(string txt, Font font, TextFormatFlags specialFlags) 
    {
      // On a screen, Size.Empty is passed as the constraint. The printer path ignores
      // specialFlags.
      if (DeviceType == DeviceContextType.Screen)
      {
        return TextRenderer.MeasureText(_PaintContext, txt, font, System.Drawing.Size.Empty, DefaultTextFormat | specialFlags).Width;
      }
      else
      {
        return _PaintContext.MeasureString(txt, font).Width;
      }
    }

    public SizeF MeasureText(string txt, Font font)
    {
      if (DeviceType == DeviceContextType.Screen)
      {
        // Unlike MeasureTextWidth, this takes no extra flags.
        return TextRenderer.MeasureText(_PaintContext, txt, font, Size.Empty, DefaultTextFormat);
      }
      else
      {
        return _PaintContext.MeasureString(txt, font);
      }
    }

  }
  #endregion
}

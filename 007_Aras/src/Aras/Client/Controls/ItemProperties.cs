/*
 * Holds the colours and font used to draw an item and parses them from strings. Update reads hex
 * colours such as "#RRGGBB" and fonts such as "Courier-bold-16" through Str2Color and Str2Font,
 * and a null argument leaves its field as it is.
 */
namespace Aras.Client.Controls
{
	using System;
	using System.Drawing;

	class ItemProperties
	{
		internal Color bgColor = Color.White;
		internal Color selBgColor = Color.FromArgb(140, 142, 189);
		internal Color textColor = Color.Black;
		internal Color textColorBackup = Color.Black;
		internal Color selTextColor = Color.White;

		internal Color imgBorderColor = Color.LightGray;

		internal Font font = new Font("Arial", 8);
		internal Font fontBackup = new Font("Arial", 8);

		/// <summary>
		/// Returns true once any argument is non-null, even when Str2Color keeps the old colour.
		/// Only Str2Font can throw here, and then the font stays as it was while colours set before
		/// it stay set.
		/// </summary>
		internal bool Update(String bgColor, String selBgColor, String textColor, String selTextColor, String font)
		{
			bool isChanged = false;
		
			try
			{
				if (bgColor != null)
				{
					this.bgColor = Str2Color(bgColor, this.bgColor);
					isChanged = true;
				}
				if (selBgColor != null)
				{
					this.selBgColor = Str2Color(selBgColor, this.selBgColor);
					isChanged = true;
				}
				if (textColor != null)
				{
					this.textColor = Str2Color(textColor, this.textColor);
					this.textColorBackup = this.textColor;
					isChanged = true;
				}
				if (selTextColor != null)
				{
					this.selTextColor = Str2Color(selTextColor, this.selTextColor);
					isChanged = true;
				}
				if (font != null)
				{
					this.font = Str2Font(font);
					this.fontBackup = (Font) this.font.Clone();
					isChanged = true;
				}
			} 
			catch (Exception e)
			{
				Console.Error.Write(e.StackTrace);
			}
	

			return isChanged;
		}

		/// <summary>
		/// A copy for one item, so that item's colours, font and enabled state stay its own.
		/// </summary>
		internal ItemProperties Clone()
		{
			return (ItemProperties) MemberwiseClone();
		}

		internal static Color Str2Color(String colorString, Color prevColor)
		{
			Color color = prevColor;
			try
			{
				// Example: "#8C8EBD" becomes "8C8EBD", giving r=140, g=142, b=189 at full alpha;
				// characters past the sixth are ignored, and a short or non-hex string keeps
				// prevColor.
				String s = colorString.Replace("#", "");
				int r = int.Parse(s.Substring(0,2), System.Globalization.NumberStyles.HexNumber);
				int g = int.Parse(s.Substring(2,2), System.Globalization.NumberStyles.HexNumber);
				int b = int.Parse(s.Substring(4,2), System.Globalization.NumberStyles.HexNumber);
				color = Color.FromArgb(r,g,b);
			}
			catch (Exception)
			{
				color = prevColor;
			}
			return color;
		}

		// Strings like "Courier-bold-16"
		internal static Font Str2Font(String value)
		{
			String name	= "Arial";
			int size	= 8;
			FontStyle style = FontStyle.Regular;

			if (string.IsNullOrEmpty(value))
			{
				return new Font(name, size, style);
			}
			String str = value.Trim();
			String[] arr = str.Split(new char[]{'-'});

			// Only the second part is matched for a style, case-sensitively, and the size is taken
			// from the last part, so "Courier-16" gives regular size 16 and a non-numeric size
			// throws.
			name = arr[0];
			if(arr.Length > 1)
			{
				size = int.Parse(arr[arr.Length-1]);
				if(arr[1].Equals("italic"))
				{
					style = style | FontStyle.Italic;
				}
				if(arr[1].Equals("bold"))
				{
					style = style | FontStyle.Bold;
				}
			}
			return new Font(name, size, style);
		}
	}
}

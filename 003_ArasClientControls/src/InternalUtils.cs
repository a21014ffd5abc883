using System;
using System.Drawing;
using System.Globalization;

namespace Aras.Client.Controls
{
	/// <summary>
	/// The colour and date parsing ProjectTree reads its plan with (the rest of the class is in 008).
	/// </summary>
	internal static partial class InternalUtils
	{
		/// <summary>
		/// Accepts "#RRGGBB", "RRGGBB" or a known colour name, as MainMenu reads its colours.
		/// </summary>
		internal static Color StringToColor(string paramValue)
		{
			if (paramValue == null)
				return Color.Black;
			paramValue = paramValue.Trim();
			if (paramValue.StartsWith("#"))
				paramValue = paramValue.Substring(1);
			int rgb;
			if (paramValue.Length == 6 && int.TryParse(paramValue, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgb))
				return Color.FromArgb(255, Color.FromArgb(rgb));
			return Color.FromName(paramValue);
		}

		/// <summary>
		/// Parses a date written in a Java-style pattern (default "MM/dd/yy"), mapping "a" and "E"
		/// as Project.FormatDate does. Throws FormatException when the value does not fit.
		/// </summary>
		internal static DateTime String2DateTimeJ(string value, string format)
		{
			if (format == null || format.Trim().Length == 0)
				format = "MM/dd/yy";
			string pattern = format.Replace("a", "tt").Replace("E", "dddd");
			return DateTime.ParseExact(value.Trim(), pattern, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AllowWhiteSpaces);
		}
	}
}

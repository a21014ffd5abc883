using System;
using System.Globalization;

namespace Aras.I18NUtils
{
    /// <summary>
    /// Converts values between the neutral form they are stored in (dates yyyy-MM-ddTHH:mm:ss,
    /// invariant decimals) and the display form of a locale and pattern.
    /// </summary>
    internal class I18NConverter
    {
        internal static readonly string[] NeutralFormats = { "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd" };

        /// <summary>A pattern name of InnovatorDatePatterns as a .NET pattern; any other text is a pattern itself.</summary>
        internal static string GetPattern(string pattern)
        {
            InnovatorDatePatterns named;
            if (string.IsNullOrEmpty(pattern) || !Enum.IsDefined(typeof(InnovatorDatePatterns), pattern))
                return pattern;
            named = (InnovatorDatePatterns)Enum.Parse(typeof(InnovatorDatePatterns), pattern);
            switch (named)
            {
                case InnovatorDatePatterns.short_date_time: return "g";
                case InnovatorDatePatterns.long_date: return "D";
                case InnovatorDatePatterns.long_date_time: return "F";
                default: return "d";
            }
        }

        /// <summary>
        /// dataType is "date" or "decimal" (others pass through); localeName "" is invariant;
        /// timeZone is not used. Throws when the value does not parse.
        /// </summary>
        public string ConvertToOrFromNeutral(string value, string dataType, bool toNeutral, string pattern, string localeName, string timeZone)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            CultureInfo culture = string.IsNullOrEmpty(localeName) ? CultureInfo.InvariantCulture : CultureInfo.GetCultureInfo(localeName);
            switch (dataType)
            {
                case "date":
                    string format = GetPattern(pattern);
                    if (string.IsNullOrEmpty(format))
                        format = "d";
                    if (toNeutral)
                        return DateTime.ParseExact(value, format, culture, DateTimeStyles.AllowWhiteSpaces).ToString(NeutralFormats[0], CultureInfo.InvariantCulture);
                    return DateTime.ParseExact(value, NeutralFormats, CultureInfo.InvariantCulture, DateTimeStyles.None).ToString(format, culture);
                case "decimal":
                    if (toNeutral)
                        return decimal.Parse(value, NumberStyles.Number, culture).ToString(CultureInfo.InvariantCulture);
                    return decimal.Parse(value, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(culture);
                default:
                    return value;
            }
        }
    }
}

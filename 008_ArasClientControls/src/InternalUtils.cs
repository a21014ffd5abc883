using System;
using System.Globalization;

namespace Aras.Client.Controls
{
    /// <summary>Number and date parsing shared by the controls, and the base URL of the page.</summary>
    internal static partial class InternalUtils
    {
        private static Uri applicationBaseUri = new Uri(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\') + "/");

        /// <summary>Relative URLs (icons/up.gif) resolve against this; the application's folder unless the host sets it.</summary>
        public static Uri ApplicationBaseUri
        {
            get { return applicationBaseUri; }
            set { applicationBaseUri = value; }
        }

        private static CultureInfo GetCulture(string localeName)
        {
            return string.IsNullOrEmpty(localeName) ? CultureInfo.InvariantCulture : CultureInfo.GetCultureInfo(localeName);
        }

        internal static bool IsValueNumber(string value, string localeName)
        {
            decimal result;
            return decimal.TryParse(value, NumberStyles.Number, GetCulture(localeName), out result);
        }

        /// <summary>Rewrites a number from one culture's form to another's; null means invariant.</summary>
        internal static string ParseNumber(string value, CultureInfo from, CultureInfo to)
        {
            return decimal.Parse(value, NumberStyles.Number, from ?? CultureInfo.InvariantCulture).ToString(to ?? CultureInfo.InvariantCulture);
        }

        internal static decimal ParseToDecimal(string value, CultureInfo culture)
        {
            return decimal.Parse(value, NumberStyles.Number | NumberStyles.AllowExponent, culture);
        }

        /// <summary>
        /// Parses a date in the input format of the locale; with tryNeutral the neutral form
        /// (yyyy-MM-ddTHH:mm:ss) is tried first. Throws when neither fits.
        /// </summary>
        internal static DateTime ParseToDate(string value, string inputFormat, CultureInfo locale, bool tryNeutral)
        {
            DateTime result;
            CultureInfo culture = locale ?? CultureInfo.InvariantCulture;
            if (tryNeutral && DateTime.TryParseExact(value, Aras.I18NUtils.I18NConverter.NeutralFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                return result;
            string pattern = Aras.I18NUtils.I18NConverter.GetPattern(inputFormat);
            if (!string.IsNullOrEmpty(pattern) && DateTime.TryParseExact(value, pattern, culture, DateTimeStyles.AllowWhiteSpaces, out result))
                return result;
            return DateTime.Parse(value, culture);
        }
    }
}

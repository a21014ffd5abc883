/*
 * Debug-only logging: every public WriteToLog carries Conditional("DEBUG"), so calls disappear
 * from builds without that symbol, and only the severity overload writes anything. It formats the
 * message with its parameters, prefixes the current time as "time -> text", and prints it to the
 * console in a colour chosen by severity, restoring the previous colour afterwards.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Aras.Innovator
{
	/// <summary>Log methods</summary>
	static class Logger
	{
		public enum Severity
		{
			None,
			Event,
			Error,
			Debug
		}

		/// <summary>Write to the system ouput basic information</summary>
		[SuppressMessage("Microsoft.Performance", "CA1811")]
		[Conditional("DEBUG")]
		public static void WriteToLog(string message)
		{
		}

		/// <summary>Write extended information to the system ouput</summary>
		[SuppressMessage("Microsoft.Performance", "CA1811")]
		[Conditional("DEBUG")]
		public static void WriteToLog(Severity severity, string message, params object[] parameters)
		{
			// Formatting uses the invariant culture, so message "id {0}" with parameter 5 becomes
			// "id 5". A placeholder with no matching parameter throws FormatException.
			string entry = string.Format(CultureInfo.InvariantCulture, message, parameters);
			Write(severity, string.Format(
				CultureInfo.InvariantCulture,
				"{0} -> {1}",
				DateTime.Now,
				entry));
		}

		[SuppressMessage("Microsoft.Performance", "CA1811")]
		[Conditional("DEBUG")]
		public static void WriteToLog(string message, params object[] parameters)
		{
		}
		#region Implementation
		/// <summary>Console color for a log entry of the given severity</summary>
		/// <param name="severity">The severity.</param>
		private static ConsoleColor GetLogEntryColor(Severity severity)
		{
			switch(severity)
			{
				case Severity.None:
					return ConsoleColor.DarkGray;
				case Severity.Event:
					return ConsoleColor.Green;
				case Severity.Error:
					return ConsoleColor.Red;
				case Severity.Debug:
					return ConsoleColor.Cyan;
				default:
					// Reached only for values outside the four named severities, such as an
					// integer cast to Severity.
					throw new ArgumentException(
						string.Format(CultureInfo.InvariantCulture,
							"Unknown severity: '{0}'", severity));

			}
		}

		private static void Write(Severity severity, string message)
		{
			ConsoleColor oldColor = Console.ForegroundColor;
			Console.ForegroundColor = GetLogEntryColor(severity);
			Console.WriteLine(message);
			Console.ForegroundColor = oldColor;
			return;
		}
		#endregion //implementation
	}
}

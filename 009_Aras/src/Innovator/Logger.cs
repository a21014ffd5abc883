/*
 * Debug-only console logger: the Conditional attribute drops calls to the WriteToLog overloads
 * from builds without DEBUG defined. The formatting overload prefixes the current local time and
 * writes the line in a color chosen by severity, then restores the previous console color.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Aras.Innovator
{
  internal static class Logger
  {
    public enum Severity
    {
      None = 0,
      Event = 1,
      Error = 2,
      Debug = 3,
    }

    [Conditional("DEBUG")]
    [SuppressMessage("Microsoft.Performance", "CA1811")]
    public static void WriteToLog(string message)
    {
    }

    [Conditional("DEBUG")]
    [SuppressMessage("Microsoft.Performance", "CA1811")]
    public static void WriteToLog(Severity severity, string message, params object[] parameters)
    {
      string text = string.Format(CultureInfo.InvariantCulture, message, parameters);
      // Placeholders in the message must match the parameters; "x={0}" with 5 gives "x=5" after
      // the time.
      Write(severity, string.Format(CultureInfo.InvariantCulture, "{0} -> {1}", DateTime.Now, text));
    }

    [SuppressMessage("Microsoft.Performance", "CA1811")]
    [Conditional("DEBUG")]
    public static void WriteToLog(string message, params object[] parameters)
    {
    }

    static ConsoleColor GetLogEntryColor(Severity severity)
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
          // Reached only for a value cast from outside the four enum members.
          throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Unknown severity: '{0}'", severity));
      }
    }

    static void Write(Severity severity, string message)
    {
      ConsoleColor previousColor = Console.ForegroundColor;
      Console.ForegroundColor = GetLogEntryColor(severity);
      Console.WriteLine(message);
      // Restoring the saved color keeps later console output in its original color.
      Console.ForegroundColor = previousColor;
    }
  }
}

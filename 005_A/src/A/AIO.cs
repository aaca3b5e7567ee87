/*
 * Holds a guard that throws InvalidOperationException with a fixed suffix added to the message
 * when a condition is false. It also holds a trace switch MI that gates output through
 * Trace.WriteLine, and a flag GI whose starting value is read from a PAO table entry in the static
 * constructor.
 */
using System;
using System.Diagnostics;

namespace A
{
  internal static class IIO
  {
    public static readonly VLW II = new VLW(PAO.FI(5864));
  }

  public static class AIO
  {
    static AIO()
    {
      GI = (PAO.FI(5868) != 0);
    }

    internal static void FI(bool condition, string message)
    {
      if (!condition)
      {
        message += YAO.AI(12342);
        throw new InvalidOperationException(message);
      }
    }

    internal static void SI(string message)
    {
      if (!MI) return;
      Trace.WriteLine(message, YAO.AI(8610));
    }
    /// <summary>
    /// Each overload returns before formatting when MI is off, so string.Format runs only when
    /// output will be written.
    /// </summary>
    internal static void SI(string format, object arg)
    {
      if (!MI) return;
      SI(string.Format(format, arg));
    }
    internal static void SI(string format, params object[] args)
    {
      if (!MI) return;
      SI(string.Format(format, args));
    }

    private static bool _traceEnabled;
    public static bool MI { get { return _traceEnabled; } set { _traceEnabled = value; } }

    private static bool _optionEnabled;
    public static bool GI { get { return _optionEnabled; } set { _optionEnabled = value; } }
  }
}

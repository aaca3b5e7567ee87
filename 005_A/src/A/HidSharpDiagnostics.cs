/*
 * Defining TRACE keeps the Trace.WriteLine call in this file compiled in. The class holds two
 * global switches: one gates trace output, and the other records whether strict checks are wanted.
 * PerformStrictCheck throws InvalidOperationException with a suffixed message when its condition
 * is false. It does not consult PerformStrictChecks itself.
 */
#define TRACE
using System;
using System.Diagnostics;

namespace A
{
    public static class HidSharpDiagnostics
    {
        static HidSharpDiagnostics()
        {
            PerformStrictChecks = (CUT.YY(5868) != 0);
        }
        public static bool EnableTracing
        {
            get;
            set;
        }
        public static bool PerformStrictChecks
        {
            get;
            set;
        }
        /// <summary>
        /// The fixed suffix is appended to the caller's message before throwing.
        /// </summary>
        internal static void PerformStrictCheck(bool condition, string message)
        {
            if (!condition)
            {
                message += PUT.YY(12342);
                throw new InvalidOperationException(message);
            }
        }
        internal static void WriteTrace(string message)
        {
            if (!HidSharpDiagnostics.EnableTracing)
            {
                return;
            }
            System.Diagnostics.Trace.WriteLine(message, PUT.YY(8610));
        }
        /// <summary>
        /// Tracing is checked before string.Format runs, so no formatting work is done while
        /// tracing is off.
        /// </summary>
        internal static void WriteTrace(string format, object arg)
        {
            if (!HidSharpDiagnostics.EnableTracing)
            {
                return;
            }
            HidSharpDiagnostics.WriteTrace(string.Format(format, arg));
        }
        internal static void WriteTrace(string format, params object[] args)
        {
            if (!HidSharpDiagnostics.EnableTracing)
            {
                return;
            }
            HidSharpDiagnostics.WriteTrace(string.Format(format, args));
        }
    }
}

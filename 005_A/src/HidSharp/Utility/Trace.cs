/*
 * Provides library-wide diagnostic switches and helpers. TRACE is defined here so the calls to
 * System.Diagnostics.Trace.WriteLine in this file are compiled in. The Trace overloads return at
 * once when EnableTracing is false, so no formatting or output happens. Otherwise they format the
 * message and write it under the category "HidSharp". PerformStrictCheck throws an
 * InvalidOperationException when its condition is false.
 */
#define TRACE

using System;
using System.Diagnostics;

namespace HidSharp.Utility
{
    internal static class InstanceGuid
    {
        public static readonly Guid Value = new Guid("82a6eed2-9e2a-4a8a-b56c-c979b6ff601f");
    }

    public static class HidSharpDiagnostics
    {
        private static bool _enableTracing;
        private static bool _performStrictChecks;

        static HidSharpDiagnostics()
        {
            PerformStrictChecks = false;
        }

        internal static void PerformStrictCheck(bool condition, string message)
        {
            if (!condition)
            {
                // A newline is appended to the message before it is thrown.
                message += "\n";
                throw new InvalidOperationException(message);
            }
        }

        internal static void Trace(string message)
        {
            if (!EnableTracing) { return; }
            System.Diagnostics.Trace.WriteLine(message, "HidSharp");
        }

        internal static void Trace(string message, object arg)
        {
            if (!EnableTracing) { return; }
            // Formatting happens only after the tracing check, so disabled tracing costs no string
            // work.
            Trace(string.Format(message, arg));
        }

        internal static void Trace(string message, params object[] args)
        {
            if (!EnableTracing) { return; }
            Trace(string.Format(message, args));
        }

        public static bool EnableTracing
        {
            get { return _enableTracing; }
            set { _enableTracing = value; }
        }

        public static bool PerformStrictChecks
        {
            get { return _performStrictChecks; }
            set { _performStrictChecks = value; }
        }
    }
}

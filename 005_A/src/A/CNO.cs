/*
 * Defining TRACE makes calls to System.Diagnostics.Trace.WriteLine compile in this file. Check
 * throws InvalidOperationException, with a suffix added to the message, when its condition is
 * false. The Trace overloads write only while TraceEnabled is true.
 */
#define TRACE
using System;

namespace A
{
    public static class CNO
    {
        public static bool TraceEnabled { get; set; }

        public static bool ChecksEnabled { get; set; }

        /// <summary>
        /// ChecksEnabled is set once from a constant when the class is first used; TraceEnabled
        /// stays false until it is set.
        /// </summary>
        static CNO()
        {
            ChecksEnabled = VIO.EX(5800) != 0;
        }

        internal static void Check(bool condition, string message)
        {
            if (!condition)
            {
                message = message + YIO.EX(12170);
                throw new InvalidOperationException(message);
            }
        }

        internal static void Trace(string message)
        {
            if (!TraceEnabled)
            {
                return;
            }
            System.Diagnostics.Trace.WriteLine(message, YIO.EX(8610));
        }

        internal static void Trace(string format, object arg)
        {
            if (!TraceEnabled)
            {
                return;
            }
            // The enabled check comes first, so string.Format is skipped entirely while tracing is
            // off.
            Trace(string.Format(format, arg));
        }

        internal static void Trace(string format, params object[] args)
        {
            if (!TraceEnabled)
            {
                return;
            }
            Trace(string.Format(format, args));
        }
    }
}

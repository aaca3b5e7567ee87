/*
 * Extracts two unsigned 16-bit numbers from a text by matching it against one of two regular
 * expressions. FI and SI choose the pattern, and MI does the matching and parsing.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace HidSharp.Platform.OSX
{
    static class DOW
    {
        static string II;

        static string AI;

        public static bool FI(string b, out int c, out int d)
        {
            return MI(YAO.AI(2900), b, out c, out d);
        }

        public static bool SI(string b, out int c, out int d)
        {
            return MI(YAO.AI(2983), b, out c, out d);
        }

        /// <summary>
        /// The pattern comes in as b and the input text as c, and Regex.Match is called with them
        /// in input, pattern order.
        /// </summary>
        static bool MI(string b, string c, out int d, out int e)
        {
            Match f = Regex.Match(c, b);
            if (f.Success)
            {
                if (f.Groups.Count == PAO.FI(644))
                {
                    ushort g;
                    // Each captured group must parse as a ushort, so each value lies in 0..65535
                    // before it is widened to int.
                    if (ushort.TryParse(f.Groups[PAO.FI(648)].Value, (NumberStyles)PAO.FI(652), (IFormatProvider)CultureInfo.InvariantCulture, out g))
                    {
                        ushort h;
                        if (ushort.TryParse(f.Groups[PAO.FI(656)].Value, (NumberStyles)PAO.FI(660), (IFormatProvider)CultureInfo.InvariantCulture, out h))
                        {
                            d = g;
                            e = h;
                            return PAO.FI(664) != 0;
                        }
                    }
                }
            }
            // Any mismatch, wrong group count or failed parse ends here with the fallback values.
            d = PAO.FI(668);
            e = PAO.FI(672);
            return PAO.FI(676) != 0;
        }
    }
}

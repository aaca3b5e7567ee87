using System.Globalization;
using System.Text.RegularExpressions;

namespace HidSharp.Utility
{
    static class DeviceIdParser
    {
        public static bool TryParseVidPid(string input, out int vendorId, out int productId)
        {
            return TryParse(GMR.FX(2900), input, out vendorId, out productId);
        }

        public static bool TryParseVidPidAlternate(string input, out int vendorId, out int productId)
        {
            return TryParse(GMR.FX(2983), input, out vendorId, out productId);
        }
        
        /// <summary>
        /// Succeeds only when the pattern matches and both captured groups parse as unsigned 16-bit
        /// numbers; otherwise both outputs receive fixed values and the result is false.
        /// </summary>
        static bool TryParse(string pattern, string input, out int vendorId, out int productId)
        {
            // A null input throws from Regex.Match rather than returning false.
            Match match = Regex.Match(input, pattern);
            if (match.Success)
            {
                // The group count must match exactly, so a pattern with extra or missing groups
                // always fails.
                if (match.Groups.Count == LMR.FX(644))
                {
                    ushort vid;
                    if (ushort.TryParse(match.Groups[LMR.FX(648)].Value, (NumberStyles)LMR.FX(652), CultureInfo.InvariantCulture, out vid))
                    {
                        ushort pid;
                        if (ushort.TryParse(match.Groups[LMR.FX(656)].Value, (NumberStyles)LMR.FX(660), CultureInfo.InvariantCulture, out pid))
                        {
                            vendorId = vid; // Already unsigned.
                            productId = pid;
                            return LMR.FX(664) != 0;
                        }
                    }
                }
            }
            vendorId = LMR.FX(668); 
            productId = LMR.FX(672);
            return LMR.FX(676) != 0;
        }
    }
}

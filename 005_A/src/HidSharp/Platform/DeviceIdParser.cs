/*
 * Extracts a vendor and product ID from a device ID string. It matches the string against one of
 * two table patterns and parses two captured groups as 16-bit unsigned numbers using the invariant
 * culture. The two public entry points share TryParse and differ only in the pattern they pass.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace HidSharp.Platform
{
    static class DeviceIdParser
    {
        public static bool TryParseVidPid(string input, out int vendorID, out int productID)
        {
            return TryParse(StringTable.Get(2883), input, out vendorID, out productID);
        }

        public static bool TryParseVidPidAlternative(string input, out int vendorID, out int productID)
        {
            return TryParse(StringTable.Get(2966), input, out vendorID, out productID);
        }

        static bool TryParse(string pattern, string input, out int vendorID, out int productID)
        {
            Match match = Regex.Match(input, pattern);
            // The match counts only when the group count equals the expected table value. A failed
            // match, a wrong group count, or either group failing to parse as ushort all fall
            // through to the failure values below.
            if (match.Success && match.Groups.Count == ConstantTable.Get(636))
            {
                ushort vid;
                if (ushort.TryParse(match.Groups[ConstantTable.Get(640)].Value, (NumberStyles)ConstantTable.Get(644), CultureInfo.InvariantCulture, out vid))
                {
                    ushort pid;
                    if (ushort.TryParse(match.Groups[ConstantTable.Get(648)].Value, (NumberStyles)ConstantTable.Get(652), CultureInfo.InvariantCulture, out pid))
                    {
                        // Parsing through ushort keeps both IDs within 0 to 65535 before they are
                        // widened to int.
                        vendorID = vid;
                        productID = pid;
                        return true;
                    }
                }
            }

            vendorID = ConstantTable.Get(660);
            productID = ConstantTable.Get(664);
            return false;
        }
    }
}

using System.Globalization;
using System.Text.RegularExpressions;

namespace A
{
    internal static class FHK
    {
        /// <summary>
        /// Hex fields match uppercase digits only; lowercase hex fails the match.
        /// </summary>
        static readonly string idPattern = @"^\s*\w+:\s(?<bus>[0-9A-F]{4}):(?<vendor>[0-9A-F]{4}):(?<product>[0-9A-F]{4}).*";
        /// <summary>
        /// Matches lines like "I: Bus=0003 Vendor=1234 Product=5678", giving vendor 0x1234 = 4660.
        /// </summary>
        static readonly string inputDevicePattern = @"^\s*I:\s*\w+=(?<bus>[0-9A-F]{4}),\s*\w+=(?<vendor>[0-9A-F]{4}),\s*\w+=(?<product>[0-9A-F]{4}).*";

        public static bool DL(string line, out int vendorId, out int productId)
        {
            return DL(idPattern, line, out vendorId, out productId);
        }

        public static bool LL(string line, out int vendorId, out int productId)
        {
            return DL(inputDevicePattern, line, out vendorId, out productId);
        }

        static bool DL(string pattern, string line, out int vendorId, out int productId)
        {
            Match match = Regex.Match(line, pattern);
            if (match.Success)
            {
                // Four groups are the whole match plus bus, vendor and product.
                if (match.Groups.Count == 4)
                {
                    ushort vendor;

                    if (ushort.TryParse(match.Groups["vendor"].Value, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out vendor))
                    {
                        ushort product;

                        if (ushort.TryParse(match.Groups["product"].Value, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out product))
                        {
                            vendorId = vendor; productId = product;
                            return true;
                        }
                    }
                }
            }

            // On any failure both outputs are zero and the result is false.
            vendorId = 0;
            productId = 0;
            return false;
        }
    }
}

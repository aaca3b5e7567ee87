using System.Globalization;

namespace HidSharp
{
    static partial class NativeMethods
    {
        /// <summary>
        /// Parses a sysfs hex attribute such as "0403"; null or non-hex text gives false.
        /// </summary>
        public static bool TryParseHex(string hex, out int result)
        {
            return int.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out result);
        }
    }
}

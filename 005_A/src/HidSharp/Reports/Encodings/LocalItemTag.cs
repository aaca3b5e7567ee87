/*
 * Byte-backed tags for local items, numbered 0 through 10; no member has the value 6.
 */
namespace HidSharp.Reports.Encodings
{
    public enum LocalItemTag : byte
    {
        Usage = 0,
        UsageMinimum = 1,
        UsageMaximum = 2,
        DesignatorIndex = 3,
        DesignatorMinimum = 4,
        DesignatorMaximum = 5,
        StringIndex = 7,
        StringMinimum = 8,
        StringMaximum = 9,
        Delimiter = 10,
    }
}

/*
 * Byte-backed collection kinds, numbered consecutively from Physical at 0 to UsageModifier at 6.
 */
namespace HidSharp.Reports
{
    public enum CollectionType : byte
    {
        Physical = 0,
        Application = 1,
        Logical = 2,
        Report = 3,
        NamedArray = 4,
        UsageSwitch = 5,
        UsageModifier = 6,
    }
}

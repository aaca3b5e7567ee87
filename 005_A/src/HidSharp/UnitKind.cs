/*
 * Numbers six physical quantity kinds, from one through six.
 */
namespace HidSharp
{
    public enum UnitKind : int
    {
        Length = 1,
        Mass = 2,
        Time = 3,
        Temperature = 4,
        Current = 5,
        LuminousIntensity = 6,
    }
}

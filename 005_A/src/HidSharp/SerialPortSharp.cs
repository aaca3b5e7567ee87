/*
 * Serial parity and stop-bit settings; in both, None is 0 and so the default.
 */
namespace HidSharp
{
    public enum Parity
    {
        None = 0,
        Even = 1,
        Mark = 2,
        Odd = 3,
        Space = 4,
    }

    public enum StopBits : byte
    {
        None = 0,
        One = 1,
        Onepointfive = 2,
        Two = 3,
    }
}

/*
 * Serial parity modes, with None at zero, then Even and Odd.
 */
namespace HidSharp
{
    public enum SerialParity
    {
        None = 0,
        Even = 1,
        Odd = 2,
    }
}

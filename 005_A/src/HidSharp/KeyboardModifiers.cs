/*
 * The eight modifier keys, packed one per bit into a byte. Bit n lines up with Usage 0x000700E0 +
 * n; for example, LeftAlt is bit 2 and usage 0xE2.
 */
using System;
namespace HidSharp
{
    [Flags]
    public enum KeyboardModifiers : byte
    {
        None            = 0,

        LeftControl     = 1 << 0,
        LeftShift       = 1 << 1,
        LeftAlt         = 1 << 2,
        LeftGui         = 1 << 3,
        RightControl    = 1 << 4,
        RightShift      = 1 << 5,
        RightAlt        = 1 << 6,
        RightGui        = 1 << 7,
    }
}

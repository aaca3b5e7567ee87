/*
 * Defines DNW, a byte flags enum: II is zero, eight members one bit each.
 */
namespace A {
[System.Flags]
public enum DNW : byte
{
    II = 0x00,
    AI = 0x01,
    FI = 0x02,
    SI = 0x04,
    MI = 0x08,
    GI = 0x10,
    XI = 0x20,
    DI = 0x40,
    TI = 0x80,
}
}

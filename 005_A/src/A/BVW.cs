/*
 * Defines BVW, a uint flags enum: II is zero, nine members single bits 1–256.
 */
namespace A {
[System.Flags]
public enum BVW : uint
{
    II = 0,
    AI = 1,
    FI = 2,
    SI = 4,
    MI = 8,
    GI = 16,
    XI = 32,
    DI = 64,
    TI = 128,
    ZI = 256,
}
}

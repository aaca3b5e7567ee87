/*
 * Uint-backed flags enum with a zero member and nine single-bit members from 0x1 to 0x100, so all
 * of them OR together to 0x1FF.
 */
namespace A
{
    using System;
    
    [Flags]
    public enum XXL : uint
    {
        SN = 0,
        NN = 1,
        KN = 2,
        XN = 4,
        JN = 8,
        QN = 0x10,
        AN = 0x20,
        CN = 0x40,
        ZN = 0x80,
        YN = 0x100
    }
}

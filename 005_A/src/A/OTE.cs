/*
 * Byte-backed flags enum with a zero member and one member for each of the eight bits, so any byte
 * value is a combination.
 */
namespace A
{
    using System;
    
    [Flags]
    public enum OTE : byte
    {
        SN = 0,
        NN = 1,
        KN = 2,
        XN = 4,
        JN = 8,
        QN = 0x10,
        AN = 0x20,
        CN = 0x40,
        ZN = 0x80
    }
}

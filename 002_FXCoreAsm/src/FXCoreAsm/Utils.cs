/*
 * Declares plain enums with no logic; none sets explicit values, so each member's integer is its
 * zero-based position and reordering members changes those numbers.
 */
using System.Numerics;

namespace FXCoreAsm
{
    public enum readwrite {R, W, RW, N };

    public enum valtype
    { 
        INT, DEC, EQU, HEX, BIN
    };

    public enum regtypes
    {
        creg, mreg, sreg
    }
    public enum paramfield
    {
        r, m
    }
    public enum forcetype
    {
        NONE, INT
    }
    /// <summary>
    /// Since none is the first member and equals zero, a default-initialized paramtypes value reads
    /// as none.
    /// </summary>
    public enum paramtypes
    {
        none,
        creg,
        mreg,
        sfr,
        addr,
        imm1,
        imm4,
        imm5,
        imm6,
        imm16,
        imm8d,
        imm16d,
        addroffset,
        lf0,
        rmp,
    };
}

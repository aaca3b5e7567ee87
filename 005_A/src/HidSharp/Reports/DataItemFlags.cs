/*
 * Byte-backed flags with None at zero; the eight flags use every bit of the byte, one each.
 */
using System;

namespace HidSharp.Reports
{
    [Flags]
    public enum DataItemFlags : byte
    {
        None = 0,
        Constant = 1,
        Variable = 2,
        Relative = 4,
        Wrap = 8,
        Nonlinear = 16,
        NoPreferred = 32,
        NullState = 64,
        Volatile = 128,
    }
}

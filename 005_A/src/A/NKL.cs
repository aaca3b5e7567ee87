/*
 * Ushort-backed flags enum with a zero member and bits 1 and 2, combinable to 3.
 */
namespace A
{
    using System;
    
    [Flags]
    public enum NKL : ushort
    {
        SN = 0,
        NN = 1,
        KN = 2
    }
}

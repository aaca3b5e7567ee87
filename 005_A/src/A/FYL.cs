/*
 * Flags enum with a zero member and three single-bit values, combinable by OR.
 */
namespace A
{
    using System;
    
    [Flags]
    public enum FYL
    {
        SN = 0,
        NN = 1,
        KN = 2,
        XN = 4
    }
}

/*
 * Flags enum with a zero member SN and a single bit NN = 1.
 */
namespace A
{
    using System;
    
    [Flags]
    public enum YYL
    {
        SN = 0,
        NN = 1
    }
}

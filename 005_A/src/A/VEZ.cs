/*
 * Flags enumeration stored as ushort with implicit values, so RI is 0, II is 1 and BI is 2.
 */
using System;

namespace A
{
    [Flags]
    public enum VEZ : ushort
    {
        RI, II, BI
    }
}

/*
 * Flag set stored as uint, where RI = 0 means no bits set and the other nine members are single
 * bits from 1 to 256.
 */
using System;

namespace A
{
    [Flags]
    public enum MHZ : uint
    {
        RI = 0u, II = 1u, BI = 2u, QI = 4u, WI = 8u, KI = 16u, OI = 32u, NI = 64u, GI = 128u, XI = 256u
    }
}

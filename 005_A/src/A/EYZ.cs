/*
 * Flag set with RI, II and BI as bits 1, 2 and 4, so combinations range from 0 to 7.
 */
using System;

namespace A
{
    [Flags]
    public enum EYZ
    {
        RI = 1, II = 2, BI = 4
    }
}

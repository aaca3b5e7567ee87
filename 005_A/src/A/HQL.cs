/*
 * Flags enum of bits 1, 2 and 4 with no zero member, so default(HQL) has no name.
 */
namespace A
{
    using System;
    
    [Flags]
    public enum HQL
    {
        SN = 1,
        NN = 2,
        KN = 4
    }
}

/*
 * Flags enum for open options: None is zero and each option is its own bit.
 */
using System;

namespace HidSharp
{
    [Flags]
    public enum OpenOptionFlags
    {
        None = 0,
        Exclusive = 1,
        Interruptible = 2,
        Transient = 4,
    }
}

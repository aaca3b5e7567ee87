using System;
namespace HidSharp
{
    [Flags]
    public enum OpenOptions
    {
        None         = 0,

        Priority     = 1 << 0,
        /// <summary>
        /// Exclusive and NonExclusive are separate bits, so a value can carry both or neither.
        /// </summary>
        Exclusive    = 1 << 1,
        NonExclusive = 1 << 2,
    }

#if OPENOPTION_REPEAT // OpenPriority.cs holds the OpenPriority that is built.
    public enum OpenPriority
    {
        Idle     = -2,
        Low      = -1,
        Normal   = 0,
        High     = 1,
        VeryHigh = 2,
        Highest  = 3,
    }
#endif

    [Flags]
    public enum StreamFlags
    {
        None        = 0,
        NonBlocking = 1 << 0,
    }
}

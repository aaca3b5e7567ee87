/*
 * Names the link a device is attached through (unknown, USB, Bluetooth, I2C or SPI) and defines a
 * set of capability hints that can be combined.
 */
using System;
namespace HidSharp
{
    public enum BusType
    {
        Unknown = 0,
        USB = 1,
        Bluetooth = 2,
        I2C = 3,
        SPI = 4,
    }

    /// <summary>
    /// Each hint is its own bit, so hints combine with | and are tested with &amp;; None, at 0,
    /// means no hint is set.
    /// </summary>
    [Flags]
    public enum CapacityHints : uint
    {
        None     = 0,
        EitherDataDirection = 1 << 0,
        InputData  = 1 << 1,
        OutputData = 1 << 2,
        InputTransferSizeHint  = 1 << 3,
        OutputTransferSizeHint = 1 << 4,
        InputValueRangeHint    = 1 << 5,
        OutputValueRangeHint   = 1 << 6,
        InputQueueSize  = 1 << 7,
        OutputQueueSize = 1 << 8,
    }
}

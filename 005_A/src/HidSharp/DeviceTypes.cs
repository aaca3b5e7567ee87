/*
 * Flags enum of device kinds; each value is its own bit, so kinds can combine.
 */
using System;

namespace HidSharp
{
    [Flags]
    public enum DeviceTypes
    {
        Hid = 1,
        Serial = 2,
        Ble = 4,
    }
}

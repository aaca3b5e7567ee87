/*
 * Small enums for native device kind, USB node kind, change events, byte order and connection
 * state. Where a None, LittleEndian or Disconnected member exists, it is 0 and so the default.
 */
namespace HidSharp
{
    public enum NativeDeviceType
    {
        None = 0,
        Hid = 1,
        Serial = 2,
    }

    /// <summary>
    /// Members take implicit values, so Hub is 0 and is the default.
    /// </summary>
    public enum USBDeviceType
    {
        Hub,
        Device
    }

    public enum DeviceChangeType
    {
        None = 0,
        Added = 1,
        Removed = 2,
    }

    public enum ByteOrder
    {
        LittleEndian = 0,
        BigEndian = 1,
    }

    public enum ConnectionState
    {
        Disconnected = 0,
        Connected = 1,
    }
}

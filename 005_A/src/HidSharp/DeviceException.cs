using System;
using System.IO;
using System.Runtime.InteropServices;
using HidAccess;

namespace HidSharp
{
    /// <summary>
    /// An exception that names the device it is about.
    /// </summary>
    public interface IDeviceHolder
    {
        Device Device { get; }
    }

    /// <summary>
    /// Builds the exceptions a device throws; each carries the device (see <see cref="IDeviceHolder"/>).
    /// </summary>
    static class DeviceException
    {
        public static IOException CreateIOException(Device device, string message)
        {
            return new PathIOException(device, message);
        }

        /// <summary>
        /// For a failed OS call: the error number of the last P/Invoke call goes into the exception.
        /// </summary>
        public static IOException CreateFromOSError(Device device, string message)
        {
            int error = Marshal.GetLastPInvokeError();
            return new PathIOException(device, message + " (error " + error + ")", error);
        }

        public static UnauthorizedAccessException CreateUnauthorizedAccessException(Device device, string message)
        {
            return new HidDeviceAccessException(device, message);
        }
    }
}

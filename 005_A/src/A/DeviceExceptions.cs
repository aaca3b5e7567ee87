/*
 * Factory helpers that wrap a device and a message into NVT or OBT exceptions, which are returned
 * as IOException or UnauthorizedAccessException. GetDevice reads the device back from a ZRT
 * exception.
 */
using System;
using System.IO;

namespace A
{
    public static class DeviceExceptions
    {
        public static IOException/*!*/ CreateIOException (YZT device, string/*!*/ message)
        {
            return new NVT (device, message);
        }

        public static IOException/*!*/ CreateIOException (YZT device, string/*!*/ message, int errorCode)
        {
            return new NVT (device, message, errorCode);
        }

        public static IOException/*!*/ CreateIOException (YZT device)
        {
            // With only a device, this takes its message and error code from tables.
            return CreateIOException (device, PUT.YY (6456), CUT.YY (2656));
        }

        public static UnauthorizedAccessException/*!*/ CreateUnauthorizedAccessException (YZT device, string/*!*/ message)
        {
            return new OBT (device, message);
        }

        public static YZT GetDevice (Exception/*!*/ exception)
        {
            var deviceException = exception as ZRT;
            // Any exception that isn't a ZRT yields null rather than throwing.
            if (deviceException == null) {
                return null;
            }

            return deviceException.YY;
        }
    }
}

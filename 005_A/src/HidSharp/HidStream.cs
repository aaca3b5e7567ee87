/*
 * Provides the abstract stream for a HID device. Subclasses implement the offset-based feature,
 * read and write calls. The whole-buffer overloads here reject a null buffer and forward with
 * offset zero and the full length. The constructor seeds the read and write timeouts from the
 * shared constant table, and Flush does nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace HidSharp
{
    [ComVisible(true), Guid("0C263D05-0D58-4c6c-AEA7-EB9E0C5338A2")]
    public abstract class HidStream : DeviceStream
    {
        public abstract void GetFeature(byte[] buffer, int offset, int count);
        public abstract void SetFeature(byte[] buffer, int offset, int count);

        protected HidStream(HidDevice device) : base(device)
        {
            ReadTimeout = ConstantTable.Get(732);
            WriteTimeout = ConstantTable.Get(736);
        }

        public override void Flush()
        {
        }

        public void GetFeature(byte[] buffer)
        {
            Throw.If.Null(buffer, StringTable.Get(3144));
            GetFeature(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Allocates a buffer of the device's maximum input report length, reads once, then trims
        /// the buffer to the byte count returned. For example, a 65-byte buffer that receives 9
        /// bytes comes back as a 9-byte array.
        /// </summary>
        public byte[] Read()
        {
            byte[] buffer = new byte[Device.GetMaxInputReportLength()];
            int bytes = Read(buffer);
            Array.Resize(ref buffer, bytes);
            return buffer;
        }

        public int Read(byte[] buffer)
        {
            Throw.If.Null(buffer, StringTable.Get(3144));
            return Read(buffer, 0, buffer.Length);
        }

        public void SetFeature(byte[] buffer)
        {
            Throw.If.Null(buffer, StringTable.Get(3144));
            SetFeature(buffer, 0, buffer.Length);
        }

        public void Write(byte[] buffer)
        {
            Throw.If.Null(buffer, StringTable.Get(3144));
            Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Hides the base Device with a HidDevice-typed view; the cast holds because the
        /// constructor only accepts a HidDevice.
        /// </summary>
        public new HidDevice Device
        {
            get { return (HidDevice)base.Device; }
        }
    }
}

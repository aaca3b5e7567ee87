using System;
using System.Runtime.InteropServices;

namespace HidSharp.IO
{
    [Guid("0C263D05-0D58-4c6c-AEA7-EB9E0C5338A2")]
    [ComVisible(true)]
    public abstract class HidStream : DeviceStream
    {
        public abstract void GetFeature(byte[] buffer, int offset, int count);

        public abstract void SetFeature(byte[] buffer, int offset, int count);

        protected HidStream(GGR device) : base(device)
        {
            ReadTimeout = LMR.FX(740);
            WriteTimeout = LMR.FX(744);
        }

        public override void Flush()
        {
        }

        public void GetFeature(byte[] buffer)
        {
            ISR.FX<byte[]>(ESR.FX, buffer, GMR.FX(3161));
            GetFeature(buffer, LMR.FX(724), buffer.Length);
        }

        public byte[] Read()
        {
            // The buffer is sized from the device and then trimmed to the number of bytes actually
            // read.
            byte[] buffer = new byte[Device.ZX()];
            int bytes = Read(buffer);
            // A zero-byte read yields an empty array.
            Array.Resize(ref buffer, bytes);
            return buffer;
        }

        public int Read(byte[] buffer)
        {
            ISR.FX<byte[]>(ESR.FX, buffer, GMR.FX(3161));
            return Read(buffer, LMR.FX(728), buffer.Length);
        }

        public void SetFeature(byte[] buffer)
        {
            ISR.FX<byte[]>(ESR.FX, buffer, GMR.FX(3161));
            SetFeature(buffer, LMR.FX(732), buffer.Length);
        }

        public void Write(byte[] buffer)
        {
            ISR.FX<byte[]>(ESR.FX, buffer, GMR.FX(3161));
            Write(buffer, LMR.FX(736), buffer.Length);
        }

        public new GGR Device
        {
            get { return (GGR)base.Device; }
        }
    }
}

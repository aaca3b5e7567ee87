namespace A
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(true), Guid("0C263D05-0D58-4c6c-AEA7-EB9E0C5338A2")]
    public abstract class HidStream : AYH
    {
        public abstract void GetFeature(byte[] buffer, int offset, int count);
        public abstract void SetFeature(byte[] buffer, int offset, int count);

        protected HidStream(IYH device) : base(device)
        {
        }

        /// <summary>
        /// There is nothing to flush here. Each report is passed to the overloads that take an
        /// offset and count.
        /// </summary>
        public override void Flush()
        {
        }

        /// <summary>
        /// The buffer is checked for null before its Length is read.
        /// </summary>
        public void GetFeature(byte[] buffer)
        {
            SUH validation = VEH.V<byte[]>(SUH.V, buffer, YVL.V(0x628));
            this.GetFeature(buffer, NVL.V(0x1cc), buffer.Length);
        }

        /// <summary>
        /// The buffer is sized from the device. It is then trimmed to the byte count actually read,
        /// so a short report returns a shorter array.
        /// </summary>
        public byte[] Read()
        {
            byte[] buffer = new byte[this.Device.O()];
            int count = this.Read(buffer);
            Array.Resize<byte>(ref buffer, count);
            return buffer;
        }

        public int Read(byte[] buffer)
        {
            SUH validation = VEH.V<byte[]>(SUH.V, buffer, YVL.V(0x628));
            return this.Read(buffer, NVL.V(0x1d0), buffer.Length);
        }

        public void SetFeature(byte[] buffer)
        {
            SUH validation = VEH.V<byte[]>(SUH.V, buffer, YVL.V(0x628));
            this.SetFeature(buffer, NVL.V(0x1d4), buffer.Length);
        }

        public void Write(byte[] buffer)
        {
            SUH validation = VEH.V<byte[]>(SUH.V, buffer, YVL.V(0x628));
            this.Write(buffer, NVL.V(0x1d8), buffer.Length);
        }

        public IYH Device
        {
            get
            {
                return (IYH) base.I;
            }
        }
    }
}

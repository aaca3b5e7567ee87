/*
 * Abstract stream base whose constructor sets default read and write timeouts. Its byte-array
 * overloads check the buffer with BFP.ZH and then call the offset-and-count form over the whole
 * array. Flush does nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace A
{
    [ComVisible(true)]
    [Guid("0C263D05-0D58-4c6c-AEA7-EB9E0C5338A2")]
    public abstract class WVP : OVP
    {
        protected WVP(KRP device) : base(device)
        {
            this.ReadTimeout = GDO.ZH(632);
            this.WriteTimeout = GDO.ZH(636);
        }

        public override void Flush()
        {
        }

        public void BH(byte[] buffer)
        {
            BFP.ZH<byte[]>(DFP.ZH, buffer, CDO.ZH(2604));
            this.BH(buffer, 0, buffer.Length);
        }

        public byte[] VH()
        {
            // Allocates the size that Device.WH() gives and trims the array to the count read; for
            // example, a 65-byte buffer filled with 9 bytes comes back 9 long.
            byte[] array = new byte[this.Device.WH()];
            int num = this.VH(array);
            Array.Resize<byte>(ref array, num);
            return array;
        }

        public int VH(byte[] buffer)
        {
            BFP.ZH<byte[]>(DFP.ZH, buffer, CDO.ZH(2604));
            return this.Read(buffer, 0, buffer.Length);
        }

        public void NH(byte[] buffer)
        {
            BFP.ZH<byte[]>(DFP.ZH, buffer, CDO.ZH(2604));
            this.NH(buffer, 0, buffer.Length);
        }

        public void adj(byte[] buffer)
        {
            BFP.ZH<byte[]>(DFP.ZH, buffer, CDO.ZH(2604));
            this.Write(buffer, 0, buffer.Length);
        }

        public abstract void BH(byte[] buffer, int offset, int count);

        public abstract void NH(byte[] buffer, int offset, int count);

        public KRP Device
        {
            get
            {
                return (KRP)base.VH;
            }
        }
    }
}

/*
 * Defines a COM-visible abstract report stream with read and write primitives OF and NF that take
 * a buffer, an offset and a count. The overloads here pass a whole array through to them or to
 * Read and Write. The constructor sets default timeouts, and Flush does nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace HidSharp.Platform.OSX
{
    [Guid("0C263D05-0D58-4c6c-AEA7-EB9E0C5338A2")]
    [ComVisible(true)]
    public abstract class JOW : SOW
    {
        abstract public void OF(byte[] p0, int p1, int p2);

        abstract public void NF(byte[] p0, int p1, int p2);

        protected JOW(LWW b) : base(b)
        {
            ReadTimeout = PAO.FI(740);
            WriteTimeout = PAO.FI(744);
        }

        public override void Flush()
        {
        }

        public void OF(byte[] b)
        {
            TYW f = ZYW.FI(TYW.get_II(), b, YAO.AI(3161));
            OF(b, PAO.FI(724), b.Length);
        }

        new public LWW get_RS()
        {
            return (LWW)(object)base.get_RS();
        }

        public byte[] IM()
        {
            // The buffer is sized from the device's XF value and then trimmed to the number of
            // bytes actually read.
            byte[] b = new byte[get_RS().XF()];
            int c = IM(b);
            Array.Resize<byte>(ref b, c);
            return b;
        }

        public int IM(byte[] b)
        {
            TYW f = ZYW.FI(TYW.get_II(), b, YAO.AI(3161));
            return Read(b, PAO.FI(728), b.Length);
        }

        public void NF(byte[] b)
        {
            TYW f = ZYW.FI(TYW.get_II(), b, YAO.AI(3161));
            NF(b, PAO.FI(732), b.Length);
        }

        public void AM(byte[] b)
        {
            TYW f = ZYW.FI(TYW.get_II(), b, YAO.AI(3161));
            Write(b, PAO.FI(736), b.Length);
        }
    }
}

/*
 * Wraps a native handle opened by name, with four settings kept in VI. Each setter passes the lock
 * NI and the pending flag YI to VI. UM later pushes those settings under the same lock by reading
 * the native state, overwriting its fields, writing it back and then calling FD. Flush and the
 * final release both go through the GOW use counting. LI is a second handle created in the
 * constructor, and WF closes it together with HI.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace HidSharp.Platform.OSX
{
    sealed class XOW : GOW
    {
        IntPtr HI;
        IntPtr LI;
        UOW VI;
        bool YI;
        int BI;
        int KI;
        object NI = new object();

        internal XOW(PNW b) : base(b)
        {
            LI = EUO.LS();
        }

        /// <summary>
        /// Opens the handle named by b and checks it with AD before storing it. HS is called only
        /// after HI is assigned, so the use counting starts with a valid handle.
        /// </summary>
        internal void KS(string b)
        {
            IntPtr c = EUO.OX(b, (EUO.IKW)(uint)PAO.FI(540), (EUO.AKW)(uint)PAO.FI(544));
            int d;
            if (c == (IntPtr)PAO.FI(548))
            {
                d = Marshal.GetHRForLastWin32Error();
                throw XLW.II((HWW)get_RS(), YAO.AI(2579) + b + YAO.AI(2640), d);
            }
            EUO.CEW e;
            e = default(EUO.CEW);
            e.II = (uint)PAO.FI(552);
            e.FI = (uint)PAO.FI(556);
            e.AI = (uint)PAO.FI(560);
            if (!EUO.AD(c, out e))
            {
                int f = Marshal.GetHRForLastWin32Error();
                // The freshly opened handle is closed before throwing, because it has not yet been
                // stored in HI.
                bool t = EUO.NX(c);
                throw XLW.II((HWW)get_RS(), YAO.AI(2645), f);
            }
            HI = c;
            HS();
        }

        /// <summary>
        /// The finalizer closes the stream and then LI directly.
        /// </summary>
        ~XOW()
        {
            Close();
            bool b = EUO.NX(LI);
        }

        /// <summary>
        /// LS lets only one caller proceed with disposal, so DD and PS run once per stream.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!LS())
            {
                return;
            }
            bool c = EUO.DD(LI);
            PS();
            AFO.AI(this, disposing);
        }

        internal override void WF()
        {
            bool b = EUO.NX(ref HI);
            bool c = EUO.NX(ref LI);
        }

        public override void Flush()
        {
            YS();
            try
            {
                bool b = EUO.SD(HI);
            }
            finally
            {
                PS();
            }
        }

        static void ES(ref EUO.REW b)
        {
            b.FI = (uint)PAO.FI(596);
            b.set_OI(PAO.FI(600) != 0);
        }

        /// <summary>
        /// Applies the pending settings atomically under NI, and does nothing when YI shows that
        /// nothing is pending.
        /// </summary>
        void UM()
        {
            EUO.REW b;
            int c, d;
            UIO e;
            int f, g;
            uint h;
            object i;
            Monitor.Enter(i = NI);
            try
            {
                if (!YI)
                {
                    return;
                }
                YI = PAO.FI(604) != 0;
                b = default(EUO.REW);

                // The structure's size is written into its first field before the read, as the
                // native call requires.
                b.II = Marshal.SizeOf(typeof(EUO.REW));
                if (!EUO.BX(HI, ref b))
                {
                    c = Marshal.GetHRForLastWin32Error();
                    throw XLW.II((HWW)get_RS(), YAO.AI(2733), c);
                }

                d = VI.AI;
                e = VI.SI;
                f = VI.MI;
                ES(ref b);
                // The checked conversion throws OverflowException for a negative value instead of
                // wrapping it to a huge unsigned number.
                b.AI = checked((uint)d);
                // The checked conversion throws for values outside 0..255. For example, 300 fails
                // instead of becoming 44.
                b.XI = checked((byte)VI.FI);
                // Maps the three-way UIO value onto one of three native codes, with anything else
                // falling into the last code.
                b.DI = (byte)((int)e == PAO.FI(608) ? PAO.FI(624) : (int)e == PAO.FI(612) ? PAO.FI(620) : PAO.FI(616));
                b.TI = (byte)(f == PAO.FI(628) ? PAO.FI(636) : PAO.FI(632));

                if (!EUO.KX(HI, ref b))
                {
                    g = Marshal.GetHRForLastWin32Error();
                    throw XLW.II((HWW)get_RS(), YAO.AI(2788), g);
                }
                // FD is called with a fixed flag value only after the state was written
                // successfully.
                h = (uint)PAO.FI(640);
                if (!EUO.FD(HI, h))
                {
                    int k = Marshal.GetHRForLastWin32Error();
                    throw XLW.II((HWW)get_RS(), YAO.AI(2843), k);
                }
            }
            finally
            {
                Monitor.Exit(i);
            }
        }

        public sealed override int DF
        {
            get
            {
                return VI.AI;
            }
            // The setter only records the value in VI and marks it pending through YI. The native
            // state changes only when UM runs.
            set
            {
                VI.GI(value, NI, ref YI);
            }
        }

        public sealed override int TF
        {
            get
            {
                return VI.FI;
            }
            set
            {
                VI.XI(value, NI, ref YI);
            }
        }

        public sealed override UIO ZF
        {
            get
            {
                return VI.SI;
            }
            set
            {
                VI.DI(value, NI, ref YI);
            }
        }

        public sealed override int JF
        {
            get
            {
                return VI.MI;
            }
            set
            {
                VI.TI(value, NI, ref YI);
            }
        }

        public sealed override int ReadTimeout
        {
            get
            {
                return BI;
            }
            set
            {
                BI = value;
            }
        }

        public sealed override int WriteTimeout
        {
            get
            {
                return KI;
            }
            set
            {
                KI = value;
            }
        }
    }
}

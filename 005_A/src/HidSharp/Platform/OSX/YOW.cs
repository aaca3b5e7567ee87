/*
 * Wraps an int descriptor opened from the device path. The constructor opens it, runs SG with
 * OWW.RA, saves the original attributes in UA and copies them into IA for editing, then applies
 * settings through UM. Each native call goes through OWW.CG, and its result is checked against a
 * threshold, with a failure becoming an exception. Dispose restores UA, runs SG with OWW.CA and
 * closes the descriptor under the lock NI. HI is then replaced, so Flush and UM skip the native
 * calls.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace HidSharp.Platform.OSX
{
    sealed class YOW : MOW
    {
        object NI;
        /// <summary>
        /// Attributes as read at open time, written back during Dispose.
        /// </summary>
        OWW.ZWW UA;
        /// <summary>
        /// Working copy of the attributes that UM edits and applies.
        /// </summary>
        OWW.ZWW IA;
        UOW VI;
        bool YI;
        int HI;
        int BI;
        int KI;

        internal YOW(BNW b) : base(b)
        {
            NI = new object();
            VI = UOW.II;
            YI = PAO.FI(1012) != 0;
            string c = b.KA();
            int a = OWW.CG(() => OWW.EM(c, (OWW.VQW)PAO.FI(7252)));
            if (a < PAO.FI(1016))
            {
                OWW.LQW d = (OWW.LQW)Marshal.GetLastWin32Error();
                // One specific error code is reported through XLW.FI, and every other code through
                // XLW.II.
                if ((int)d == PAO.FI(1020))
                {
                    throw XLW.FI(b, YAO.AI(3618) + c + YAO.AI(3697));
                }
                throw XLW.II((HWW)b, YAO.AI(2579) + d + YAO.AI(2640));
            }
            if (OWW.CG(() => OWW.SG(a, OWW.RA)) < PAO.FI(1024))
            {
                // Later failures undo the earlier steps before closing, so a failed open leaves no
                // descriptor behind.
                OWW.CG(() => OWW.MG(a));
                throw new IOException(YAO.AI(3700));
            }
            if (OWW.CG(() => OWW.DG(a, out UA)) < PAO.FI(1028))
            {
                // The SG step done with RA is reversed with CA before the descriptor is closed.
                OWW.CG(() => OWW.SG(a, OWW.CA));
                OWW.CG(() => OWW.MG(a));
                throw new IOException(YAO.AI(3783));
            }
            IA = UA;
            OWW.GG(ref IA);
            HI = a;
            XM();
            UM();
        }

        /// <summary>
        /// Exceptions during teardown are swallowed, so disposal always reaches AFO.AI. CF runs
        /// only if the teardown branch completed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            bool b = (byte)PAO.FI(768) != 0;
            try
            {
                lock ((object)NI)
                {
                    // The exchange takes the descriptor out of HI, so later calls read the
                    // replacement value.
                    int a = Interlocked.Exchange(ref HI, PAO.FI(772));
                    if (a >= PAO.FI(776))
                    {
                        OWW.CG(() => OWW.TG(a, PAO.FI(7256), ref UA));
                        OWW.CG(() => OWW.SG(a, OWW.CA));
                        OWW.CG(() => OWW.MG(a));
                        b = (byte)PAO.FI(780) != 0;
                    }
                }
            }
            catch
            {
            }
            if (b)
            {
                CF();
            }
            AFO.AI(this, disposing);
        }

        public override void Flush()
        {
            // The descriptor is copied into a local so the lambda uses one value even if Dispose
            // swaps HI at the same time.
            int a = HI;
            if (a >= PAO.FI(784))
            {
                OWW.CG(() => OWW.ZG(a));
            }
        }

        /// <summary>
        /// Turns a start tick b and a timeout c into a wait. A timeout below the threshold yields a
        /// fixed wait. Otherwise the result is the time left, capped, and it throws
        /// TimeoutException once it falls below a floor. For example, start 1000, timeout 500 and
        /// now 1300 leave 200 before the cap.
        /// </summary>
        static int FM(int b, int c)
        {
            int d;
            if (c < PAO.FI(788))
            {
                d = PAO.FI(792);
            }
            else
            {
                d = Math.Min(PAO.FI(796), b + c - Environment.TickCount);
                if (d < PAO.FI(800))
                {
                    throw new TimeoutException(YAO.AI(3260));
                }
            }
            return d;
        }

        /// <summary>
        /// Applies the pending settings only while the descriptor passes the validity check and YI
        /// is set.
        /// </summary>
        void UM()
        {
            lock ((object)NI)
            {
                int a = HI;
                if (a >= PAO.FI(944))
                {
                    if (YI)
                    {
                        int b = VI.AI;
                        int c = VI.FI;
                        UIO e = VI.SI;
                        int d = VI.MI;
                        // Math.Max keeps the value passed to XG at or above a lower bound.
                        if (OWW.CG(() => OWW.XG(ref IA, (UIntPtr)(ulong)Math.Max(PAO.FI(7268), b))) < PAO.FI(948))
                        {
                            throw new IOException(YAO.AI(3515));
                        }
                        // Each group of flag bits is first cleared with a mask and then set from
                        // c, e or d, so earlier settings do not leave stale bits.
                        ulong g = (ulong)(UIntPtr)IA.FI;
                        g &= (ulong)PAO.FI(952);
                        if (c == PAO.FI(956))
                        {
                            g |= (ulong)PAO.FI(960);
                        }
                        else
                        {
                            g |= (ulong)PAO.FI(964);
                        }
                        g &= (ulong)PAO.FI(968);
                        if ((int)e == PAO.FI(972))
                        {
                            g |= (ulong)PAO.FI(976);
                        }
                        else if ((int)e == PAO.FI(980))
                        {
                            g |= (ulong)PAO.FI(984);
                        }
                        g &= (ulong)PAO.FI(988);
                        if (d == PAO.FI(992))
                        {
                            g |= (ulong)PAO.FI(996);
                        }
                        IA.FI = (UIntPtr)g;
                        if (OWW.CG(() => OWW.TG(a, PAO.FI(7260), ref IA)) < PAO.FI(1000))
                        {
                            throw new IOException(YAO.AI(3552));
                        }
                        if (OWW.CG(() => OWW.JG(a, PAO.FI(7264))) < PAO.FI(1004))
                        {
                            throw new IOException(YAO.AI(3587));
                        }
                        // YI is reset only after TG and JG have both succeeded. A failure throws
                        // first and leaves YI unchanged.
                        YI = PAO.FI(1008) != 0;
                    }
                }
            }
        }

        public sealed override int DF
        {
            get
            {
                return VI.AI;
            }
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

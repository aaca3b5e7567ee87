/*
 * Opens a serial port on macOS through a numeric file handle kept in dn and applies line settings
 * to it. The constructor opens the path, runs a call with UIK.ac, saves the current settings in dk
 * and edits a copy in WW, then applies the wanted settings through RW. Dispose hands dk back,
 * undoes the UIK.ac step with UIK.ad and closes the handle. IW is the lock shared by RW, Dispose
 * and the setters.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace HidSharp.Platform.MacOS
{
    sealed partial class AWK : SIK
    {
        internal AWK(ECK device) : base(device)
        {
            IW = new object();
            dl = RIK.cj;
            dm = TUK.IW(932) != 0;

            string path = device.GW();
            int handle = UIK.IW(() => UIK.IW(path, (UIK.LSG)TUK.IW(7024)));
            // The last Win32 error is read at once so no later call can change it, and one error
            // value gets its own exception from WKK.aea.
            if (handle < TUK.IW(936))
            {
                var error = (UIK.BSG)Marshal.GetLastWin32Error();
                if ((int)error == TUK.IW(940))
                    { throw WKK.aea(device, PUK.IW(3227) + path + PUK.IW(3306)); }
                throw WKK.IW(device, PUK.IW(2188) + error.ToString() + PUK.IW(2249));
            }

            // Failures before dn is set close the handle here, since Dispose cannot reach it yet.
            int result = UIK.IW(() => UIK.WW(handle, UIK.ac));
            if (result < TUK.IW(944))
            {
                UIK.IW(() => UIK.VW(handle));
                throw new IOException(PUK.IW(3309));
            }

            result = UIK.IW(() => UIK.IW(handle, out dk));
            if (result < TUK.IW(948))
            {
                UIK.IW(() => UIK.WW(handle, UIK.ad));
                UIK.IW(() => UIK.VW(handle));
                throw new IOException(PUK.IW(3392));
            }

            // WW is edited in place while dk stays as it was read at open, so Dispose can hand it
            // back.
            WW = dk;
            UIK.IW(ref WW);
            dn = handle;
            try
            {
                XW();
                RW();
            }
            catch
            {
                Close();
                throw;
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                lock (IW)
                {
                    // Interlocked.Exchange takes the handle out of dn in one step, and teardown
                    // runs only when the taken value passes the handle check.
                    int handle = Interlocked.Exchange(ref dn, TUK.IW(696));
                    if (handle >= TUK.IW(700))
                    {
                        UIK.IW(() => UIK.IW(handle, TUK.IW(7028), ref dk));
                        UIK.IW(() => UIK.WW(handle, UIK.ad));
                        UIK.IW(() => UIK.VW(handle));
                    }
                }
            }
            catch { }
            // Teardown errors are swallowed so NUK.IW still runs.
            NUK.IW(this, disposing);
        }

        public override void Flush()
        {
            // dn is read once so the check and the call use the same handle.
            int handle = dn;
            if (handle >= TUK.IW(704))
            {
                UIK.IW(() => UIK.FW(handle));
            }
        }

        /// <summary>
        /// A timeout below the threshold yields a fixed value. Otherwise the rest is start plus
        /// timeout minus TickCount, capped by Math.Min: start 1000, timeout 500 and TickCount 1200
        /// leave 300 before the cap. A TimeoutException follows once the rest drops below the
        /// limit.
        /// </summary>
        static int XW(int startTime, int timeout)
        {
            if (timeout < TUK.IW(708))
            {
                return TUK.IW(712);
            }
            else
            {
                int remaining = Math.Min(TUK.IW(716), startTime + timeout - Environment.TickCount);
                if (remaining < TUK.IW(720))
                    { throw new TimeoutException(PUK.IW(2869)); }
                return remaining;
            }
        }

        void RW()
        {
            lock (IW)
            {
                int handle = dn;
                if (handle >= TUK.IW(864))
                {
                    // Settings are pushed only while dm is set, and dm is reset only after both
                    // calls succeed, so a failure leaves it unchanged.
                    if (dm)
                    {
                        int baudRate = dl.ck;
                        int dataBits = dl.cl;
                        NMK parity = dl.cm;
                        int stopBits = dl.cn;

                        int result = UIK.IW(() => UIK.IW(ref WW, (UIntPtr)(ulong)Math.Max(TUK.IW(7040), baudRate)));
                        if (result < TUK.IW(868))
                            { throw new IOException(PUK.IW(3124)); }

                        // Each field of the flags word is masked clear before its bits are ORed
                        // in, and a parity matching neither case leaves that field cleared.
                        ulong flags = (ulong)WW.CW;
                        flags &= (ulong)TUK.IW(872);
                        if (dataBits == TUK.IW(876))
                        {
                            flags |= (ulong)TUK.IW(880);
                        }
                        else
                        {
                            flags |= (ulong)TUK.IW(884);
                        }

                        flags &= (ulong)TUK.IW(888);
                        if ((int)parity == TUK.IW(892))
                        {
                            flags |= (ulong)TUK.IW(896);
                        }
                        else if ((int)parity == TUK.IW(900))
                        {
                            flags |= (ulong)TUK.IW(904);
                        }

                        flags &= (ulong)TUK.IW(908);
                        if (stopBits == TUK.IW(912))
                        {
                            flags |= (ulong)TUK.IW(916);
                        }
                        WW.CW = (UIntPtr)flags;

                        result = UIK.IW(() => UIK.IW(handle, TUK.IW(7032), ref WW));
                        if (result < TUK.IW(920))
                            { throw new IOException(PUK.IW(3161)); }

                        result = UIK.IW(() => UIK.WW(handle, TUK.IW(7036)));
                        if (result < TUK.IW(924))
                            { throw new IOException(PUK.IW(3196)); }

                        dm = TUK.IW(928) != 0;
                    }
                }
            }
        }

        public sealed override int get_IW() { return dl.ck; }
        public sealed override void set_IW(int value) { dl.IW(value, IW, ref dm); }
        public sealed override int get_WW() { return dl.cl; }
        public sealed override void set_WW(int value) { dl.WW(value, IW, ref dm); }
        public sealed override NMK get_CW() { return dl.cm; }
        public sealed override void set_CW(NMK value) { dl.IW(value, IW, ref dm); }
        public sealed override int GW { get { return dl.cn; } set { dl.CW(value, IW, ref dm); } }

        public sealed override int ReadTimeout { get { return dp; } set { dp = value; } }
        public sealed override int WriteTimeout { get { return CW; } set { CW = value; } }
    }
}

/*
 * Opens a device by path through OLC calls and keeps the resulting integer handle in OY. It
 * applies line settings from LY under the lock object AY. The constructor runs a series of steps
 * and unwinds the earlier ones if a later one fails. The FLC value DY read at open is kept and
 * written back through JH whenever the handle is given up, while RY is the working copy that AV
 * edits. Dispose swaps OY with a sentinel, so only the caller that receives the live handle closes
 * it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace A
{
    internal sealed partial class NIC : YIC
    {
        private object AY;

        private OLC.FLC DY;

        private OLC.FLC RY;

        private XLC LY;

        /// <summary>
        /// Set by the LY setters through a ref argument; AV applies settings only while it is set,
        /// then resets it.
        /// </summary>
        private bool IY;

        private int OY;

        private int KY;

        private int BY;

        internal NIC(IKC device)
            : base(device)
        {
            AY = new object();
            LY = XLC.JY;
            IY = ZVW.TY(888) != 0;
            string path = device.VT();
            // The open goes through OLC.QH with the path and fixed flags; a result below
            // ZVW.TY(892) counts as failure.
            int handle = OLC.QH((Func<int>)delegate
            {
                return OLC.NQ(path, (OLC.UNC)ZVW.TY(6976));
            });
            if (handle < ZVW.TY(892))
            {
                // Reads the last Win32 error; one specific code gets a message naming the path,
                // and any other code gets a generic message that includes the error.
                OLC.BNC error = (OLC.BNC)Marshal.GetLastWin32Error();
                if ((int)error == ZVW.TY(896))
                {
                    throw TUC.TY(device, PVW.YY(3061) + path + PVW.YY(3140));
                }
                throw TUC.JY((LLC)device, PVW.YY(2188) + error.ToString() + PVW.YY(2249));
            }
            int result = OLC.QH((Func<int>)delegate
            {
                // If this second step fails, the handle is closed before the exception is thrown.
                return OLC.UQ(handle, OLC.QT);
            });
            if (result < ZVW.TY(900))
            {
                OLC.QH((Func<int>)delegate
                {
                    return OLC.DQ(handle);
                });
                throw new IOException(PVW.YY(3143));
            }
            result = OLC.QH((Func<int>)delegate
            {
                // Reads the settings into DY. On failure the step above is undone with HT and the
                // handle is closed, in the reverse order of setup.
                return OLC.GQ(handle, out DY);
            });
            if (result < ZVW.TY(904))
            {
                OLC.QH((Func<int>)delegate
                {
                    return OLC.UQ(handle, OLC.HT);
                });
                OLC.QH((Func<int>)delegate
                {
                    return OLC.DQ(handle);
                });
                throw new IOException(PVW.YY(3226));
            }
            // RY starts from DY and is then changed by XQ, which leaves DY as the value handed
            // back through JH later.
            RY = DY;
            OLC.XQ(ref RY);
            OY = handle;
            try
            {
                UV();
                AV();
            }
            catch
            {
                // On failure the sentinel goes in first so no other code uses the handle while it
                // is being torn down. DY is then written back, the handle is released and closed,
                // and the exception is rethrown.
                Interlocked.Exchange(ref OY, ZVW.TY(652));
                OLC.QH((Func<int>)(() => OLC.JH(handle, ZVW.TY(6980), ref DY)));
                OLC.QH((Func<int>)(() => OLC.UQ(handle, OLC.HT)));
                OLC.QH((Func<int>)(() => OLC.DQ(handle)));
                throw;
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                object syncRoot;
                Monitor.Enter((object)(syncRoot = AY));
                try
                {
                    // The exchange makes the handle close at most once; a second Dispose sees the
                    // sentinel and skips the teardown.
                    int handle = Interlocked.Exchange(ref OY, ZVW.TY(652));
                    if (handle >= ZVW.TY(656))
                    {
                        OLC.QH((Func<int>)(() => OLC.JH(handle, ZVW.TY(6980), ref DY)));
                        OLC.QH((Func<int>)(() => OLC.UQ(handle, OLC.HT)));
                        OLC.QH((Func<int>)(() => OLC.DQ(handle)));
                    }
                }
                finally
                {
                    Monitor.Exit((object)syncRoot);
                }
            }
            catch
            {
            }
            AVW.YY(this, disposing);
        }

        public override void Flush()
        {
            // Reads OY once so the check and the call use the same handle.
            int handle = OY;
            if (handle >= ZVW.TY(660))
            {
                OLC.QH((Func<int>)(() => OLC.YH(handle)));
            }
        }

        private static int LV(int startTime, int timeout)
        {
            int result;
            // A timeout below ZVW.TY(664) yields the fixed result from ZVW.TY(668).
            if (timeout < ZVW.TY(664))
            {
                result = ZVW.TY(668);
            }
            else
            {
                // Gives the remaining time capped at ZVW.TY(672); e.g. startTime 1000, timeout
                // 500, TickCount 1200 gives 300 before the cap, and a result below ZVW.TY(676)
                // throws.
                result = Math.Min(ZVW.TY(672), startTime + timeout - Environment.TickCount);
                if (result < ZVW.TY(676))
                {
                    throw new TimeoutException(PVW.YY(2703));
                }
            }
            return result;
        }

        private void AV()
        {
            object syncRoot;
            Monitor.Enter((object)(syncRoot = AY));
            try
            {
                int handle = OY;
                // Does nothing unless the handle is valid and IY says settings are pending.
                if (handle >= ZVW.TY(820) && IY)
                {
                    int baudRate = LY.YY;
                    int dataBits = LY.TY;
                    ATW parity = LY.SY;
                    int stopBits = LY.VY;
                    // The speed passed on is never below ZVW.TY(6992).
                    int result = OLC.QH((Func<int>)(() => OLC.RQ(ref RY, (UIntPtr)(ulong)Math.Max(ZVW.TY(6992), baudRate))));
                    if (result < ZVW.TY(824))
                    {
                        throw new IOException(PVW.YY(2958));
                    }
                    ulong controlFlags = (ulong)RY.TY;
                    // Each group of control bits is first cleared with a mask and then set from
                    // one setting: data bits here, then parity, then stop bits.
                    controlFlags &= (ulong)ZVW.TY(828);
                    if (dataBits == ZVW.TY(832))
                    {
                        controlFlags |= (ulong)ZVW.TY(836);
                    }
                    else
                    {
                        controlFlags |= (ulong)ZVW.TY(840);
                    }
                    controlFlags &= (ulong)ZVW.TY(844);
                    if ((int)parity == ZVW.TY(848))
                    {
                        controlFlags |= (ulong)ZVW.TY(852);
                    }
                    else if ((int)parity == ZVW.TY(856))
                    {
                        controlFlags |= (ulong)ZVW.TY(860);
                    }
                    controlFlags &= (ulong)ZVW.TY(864);
                    // Stop bits only ever add bits; any value other than ZVW.TY(868) leaves the
                    // group cleared.
                    if (stopBits == ZVW.TY(868))
                    {
                        controlFlags |= (ulong)ZVW.TY(872);
                    }
                    RY.TY = (UIntPtr)controlFlags;
                    // Writes the edited RY back to the handle; the TH call that follows must also
                    // succeed before IY is reset.
                    result = OLC.QH((Func<int>)(() => OLC.JH(handle, ZVW.TY(6984), ref RY)));
                    if (result < ZVW.TY(876))
                    {
                        throw new IOException(PVW.YY(2995));
                    }
                    result = OLC.QH((Func<int>)(() => OLC.TH(handle, ZVW.TY(6988))));
                    if (result < ZVW.TY(880))
                    {
                        throw new IOException(PVW.YY(3030));
                    }
                    IY = (ZVW.TY(884) != 0);
                }
            }
            finally
            {
                Monitor.Exit((object)syncRoot);
            }
        }

        public sealed override int RT
        {
            get
            {
                return LY.YY;
            }
            set
            {
                // The setter passes the lock object and IY by reference, so LY can flag the
                // change; the new value takes effect on the next AV run.
                LY.QY(value, AY, ref IY);
            }
        }

        public sealed override int GT
        {
            get
            {
                return LY.TY;
            }
            set
            {
                LY.HY(value, AY, ref IY);
            }
        }

        public sealed override ATW YS
        {
            get
            {
                return LY.SY;
            }
            set
            {
                LY.PY(value, AY, ref IY);
            }
        }

        public sealed override int TS
        {
            get
            {
                return LY.VY;
            }
            set
            {
                LY.ZY(value, AY, ref IY);
            }
        }

        public sealed override int ReadTimeout
        {
            get
            {
                return KY;
            }
            set
            {
                // The timeouts are only stored here; this class does not read them.
                KY = value;
            }
        }

        public sealed override int WriteTimeout
        {
            get
            {
                return BY;
            }
            set
            {
                BY = value;
            }
        }
    }
}

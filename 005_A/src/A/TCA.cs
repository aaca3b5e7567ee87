/*
 * A stream over a device path opened through BUA. The constructor opens the path, calls JN, reads
 * the current settings into ZB, derives a working copy QT with VN, and then runs GM and LM. Line
 * settings live in XB; the QE, BE, TE and EE setters hand them to XB together with the lock UB and
 * the flag JB. LM applies the settings to QT and pushes them to the handle. Dispose restores ZB
 * and closes the handle. Every native call goes through BUA.EH.
 */
using A;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace A
{
    sealed partial class TCA : OUA
    {
        object UB;
        BUA.VFA ZB;
        BUA.VFA QT;
        RUA XB;
        bool JB;
        int CB;
        int YB;
        int WB;

        internal TCA(MGA device)
            : base(device)
        {
            UB = new object();
            XB = RUA.QB;
            JB = ATL.EB(892) != 0;

            var path = device.IT();
            // A result below the ATL.EB threshold means the open failed, and the last Win32 error
            // decides which exception is thrown.
            var handle = BUA.EH(() => BUA.FN(path, (BUA.SFA)ATL.EB(6832)));
            if (handle < ATL.EB(896))
            {
                var error = (BUA.HFA)Marshal.GetLastWin32Error();
                // One specific error code gets a message that names the path; any other code
                // reports the error's enum name.
                if ((int)error == ATL.EB(900))
                    throw KXA.BB(device, RTL.BB(3104) + path + RTL.BB(3183));
                else
                    throw KXA.QB((EUA)device, RTL.BB(2231) + error.ToString() + RTL.BB(2292));
            }

            var result = BUA.EH(() => BUA.JN(handle, BUA.RT));
            if (result < ATL.EB(904))
            {
                // Each failure path undoes only the steps that have succeeded so far, in reverse
                // order. Here only the handle is closed; a failure after DN calls JN with AT
                // before closing.
                BUA.EH(() => BUA.YN(handle));
                throw new IOException(RTL.BB(3186));
            }

            result = BUA.EH(() => BUA.DN(handle, out ZB));
            if (result < ATL.EB(908))
            {
                BUA.EH(() => BUA.JN(handle, BUA.AT));
                BUA.EH(() => BUA.YN(handle));
                throw new IOException(RTL.BB(3269));
            }

            // QT is the settings object LM edits, while ZB is what Dispose and the failure path
            // write back with ZN.
            QT = ZB;
            BUA.VN(ref QT);

            // CB must hold the handle before LM runs, because LM reads it from CB. If GM or LM
            // throws, CB is reset to the sentinel first and the original settings are restored
            // before the handle is closed.
            CB = handle;
            try
            {
                GM();
                LM();
            }
            catch
            {
                CB = ATL.EB(656);
                BUA.EH(() => BUA.ZN(handle, ATL.EB(6836), ref ZB));
                BUA.EH(() => BUA.JN(handle, BUA.AT));
                BUA.EH(() => BUA.YN(handle));
                throw;
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                lock (UB)
                {
                    // Interlocked.Exchange takes the handle and leaves the sentinel in one step,
                    // so only the first Dispose gets the real handle to clean up.
                    var handle = Interlocked.Exchange(ref CB, ATL.EB(656));
                    if (handle >= ATL.EB(660))
                    {
                        BUA.EH(() => BUA.ZN(handle, ATL.EB(6836), ref ZB));
                        BUA.EH(() => BUA.JN(handle, BUA.AT));
                        BUA.EH(() => BUA.YN(handle));
                    }
                }
            }
            catch
            {
            }

            // Exceptions during cleanup are swallowed above so that UTL.BB is still reached.
            UTL.BB(this, disposing);
        }

        public override void Flush()
        {
            // The handle is read once into a local, without the lock, so the check and the call
            // use the same value.
            var handle = CB;
            if (handle >= ATL.EB(664))
            {
                BUA.EH(() => BUA.QH(handle));
            }
        }

        /// <summary>
        /// A timeout below the threshold gives a fixed wait from ATL.EB. Otherwise the time left is
        /// startTime plus timeout minus Environment.TickCount, capped by a constant. For example,
        /// start 1000, timeout 500 and tick 1200 give 300 before the cap, and a result below the
        /// limit throws TimeoutException.
        /// </summary>
        static int KM(int startTime, int timeout)
            {
            int remaining;
            if (timeout < ATL.EB(668))
                remaining = ATL.EB(672);
            else
            {
            remaining = Math.Min(ATL.EB(676), startTime + timeout - Environment.TickCount);
            if (remaining < ATL.EB(680))
                throw new TimeoutException(RTL.BB(2746));
            }

            return remaining;
            }

        void LM()
            {
            // Uses the same lock UB that the setters hand to XB. JB is rewritten only after WN, ZN
            // and BH all succeed, so an exception leaves JB as it was.
            lock (UB)
            {
            var handle = CB;
            if (handle >= ATL.EB(824))
                {
                if (JB)
                    {
                        var baudRate = XB.BB;
                        var dataBits = XB.EB;
                        var parity = XB.MB;
                        var stopBits = XB.NB;

                        // The baud rate is raised to at least a floor from ATL.EB before WN stores
                        // it in QT.
                        var result = BUA.EH(() => BUA.WN(ref QT, (UIntPtr)(ulong)Math.Max(ATL.EB(6848), baudRate)));
                        if (result < ATL.EB(828))
                            throw new IOException(RTL.BB(3001));

                        var flags = (ulong)QT.EB;
                        // Each group of flag bits is masked off and then set again, so no earlier
                        // setting lingers. A parity that matches neither case, or a stop-bit count
                        // other than the tested one, leaves those bits clear.
                        flags &= (ulong)ATL.EB(832);
                        if (dataBits == ATL.EB(836))
                            flags |= (ulong)ATL.EB(840);
                        else
                            flags |= (ulong)ATL.EB(844);

                        flags &= (ulong)ATL.EB(848);
                        if ((int)parity == ATL.EB(852))
                            flags |= (ulong)ATL.EB(856);
                        else if ((int)parity == ATL.EB(860))
                            flags |= (ulong)ATL.EB(864);

                        flags &= (ulong)ATL.EB(868);
                        if (stopBits == ATL.EB(872))
                            flags |= (ulong)ATL.EB(876);
                        QT.EB = (UIntPtr)flags;

                        // ZN writes the edited QT to the handle, and BH is called only after that
                        // write succeeds.
                        result = BUA.EH(() => BUA.ZN(handle, ATL.EB(6840), ref QT));
                        if (result < ATL.EB(880))
                            throw new IOException(RTL.BB(3038));

                        result = BUA.EH(() => BUA.BH(handle, ATL.EB(6844)));
                        if (result < ATL.EB(884))
                            throw new IOException(RTL.BB(3073));

                        JB = ATL.EB(888) != 0;
                    }
                }
            }
            }

        /// <summary>
        /// The setters give XB the lock UB and a reference to JB, while the getters read XB without
        /// taking the lock.
        /// </summary>
        public sealed override int QE { get { return XB.BB; } set { XB.HB(value, UB, ref JB); } }
        public sealed override int BE { get { return XB.EB; } set { XB.SB(value, UB, ref JB); } }
        public sealed override XQL TE { get { return XB.MB; } set { XB.IB(value, UB, ref JB); } }
        public sealed override int EE { get { return XB.NB; } set { XB.RB(value, UB, ref JB); } }
        public sealed override int ReadTimeout { get { return YB; } set { YB = value; } }
        public sealed override int WriteTimeout { get { return WB; } set { WB = value; } }
    }
}

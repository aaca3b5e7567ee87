/*
 * Opens a HID device path through MXV, reads its attributes and capabilities into FE, derives HE
 * from FE, and keeps the handle in DE. The HQ, WQ, RQ and BS settings live in the RXV value ME,
 * whose setters receive the lock PE and a reference to the flag NE. VC pushes the pending settings
 * to the handle only while NE is set. Dispose swaps DE to -1 atomically so the handle is released
 * once.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace A
{
    internal sealed partial class XGV : SGV
    {
        /// <summary>
        /// Lock object shared by ME's setters, VC and Dispose.
        /// </summary>
        private object PE;
        private MXV.IXV FE;
        private MXV.IXV HE;
        private RXV ME;
        /// <summary>
        /// Pending-settings flag: VC applies settings only while it is true and clears it after
        /// both device calls succeed.
        /// </summary>
        private bool NE;
        /// <summary>
        /// Open handle, or -1 once disposed; negative values mean no handle.
        /// </summary>
        private int DE;
        private int XE;
        private int GE;
        public sealed override int HQ
        {
            get
            {
                return this.ME.EE;
            }
            set
            {
                this.ME.JE(value, this.PE, ref this.NE);
            }
        }
        public sealed override int WQ
        {
            get
            {
                return this.ME.QE;
            }
            set
            {
                this.ME.KE(value, this.PE, ref this.NE);
            }
        }
        public sealed override HCP RQ
        {
            get
            {
                return this.ME.SE;
            }
            set
            {
                this.ME.UE(value, this.PE, ref this.NE);
            }
        }
        public sealed override int BS
        {
            get
            {
                return this.ME.CE;
            }
            set
            {
                this.ME.AE(value, this.PE, ref this.NE);
            }
        }
        public sealed override int ReadTimeout
        {
            get
            {
                return this.XE;
            }
            set
            {
                this.XE = value;
            }
        }
        public sealed override int WriteTimeout
        {
            get
            {
                return this.GE;
            }
            set
            {
                this.GE = value;
            }
        }
        internal XGV(YYV device) : base(device)
        {
            this.PE = new object();
            this.ME = RXV.BE;
            this.NE = false;
            string path = device.OQ();
            // A negative result from the open call means failure, and the Win32 error is read
            // immediately afterwards.
            int handle = MXV.CK(() => MXV.ZJ(path, MXV.HNV.CF | MXV.HNV.RF));
            if (handle < 0)
            {
                int error = Marshal.GetLastWin32Error();
                // Error code 1 gets a message about exclusive overlapped access; any other code is
                // reported by its FNV name.
                if (error == 1)
                {
                    throw JHV.QE(device, string.Concat("The HID file \"", path, "\" either is not a valid device, or did not permit exclusive, overlapped read and write, which HidSharp demands."));
                }
                throw JHV.BE(device, "Could not open the device for reading and writing: Win32 error " + ((MXV.FNV)error).ToString() + ".");
            }
            // Each failure undoes the earlier steps before throwing: an attribute failure only
            // closes the handle, while a capability failure also calls YJ with JQ first.
            if (MXV.CK(() => MXV.YJ(handle, MXV.CQ)) < 0)
            {
                MXV.CK(() => MXV.FJ(handle));
                throw new IOException("Could not get HID attributes.");
            }
            if (MXV.CK(() => MXV.RJ(handle, out this.FE)) < 0)
            {
                MXV.CK(() => MXV.YJ(handle, MXV.JQ));
                MXV.CK(() => MXV.FJ(handle));
                throw new IOException("Could not get HID capabilities.");
            }
            // HE starts from FE and is then adjusted by HJ; VC edits and sends HE, while Dispose
            // sends FE back.
            this.HE = this.FE;
            MXV.HJ(ref this.HE);
            this.DE = handle;
            // If FC or VC throws, Dispose releases the handle before the exception is rethrown.
            try
            {
                this.FC();
                this.VC();
            }
            catch
            {
                this.Dispose();
                throw;
            }
        }
        protected override void Dispose(bool disposing)
        {
            try
            {
                lock (this.PE)
                {
                    // Exchange makes any later Dispose see -1 and skip the release calls.
                    int handle = Interlocked.Exchange(ref this.DE, -1);
                    if (handle >= 0)
                    {
                        MXV.CK(() => MXV.BK(handle, 0, ref this.FE));
                        MXV.CK(() => MXV.YJ(handle, MXV.JQ));
                        MXV.CK(() => MXV.FJ(handle));
                    }
                }
            }
            catch
            {
            }
            // Runs even when releasing failed, because the try above swallows every exception.
            WKP.EE(this, disposing);
        }
        public override void Flush()
        {
            // Reads DE once into a local; after Dispose it is -1 and Flush does nothing.
            int handle = this.DE;
            if (handle >= 0)
            {
                MXV.CK(() => MXV.EK(handle));
            }
        }
        /// <summary>
        /// Returns the milliseconds left, or -1 for a negative timeout. Example: startTime 1000,
        /// timeout 500, TickCount 1200 gives 300; at TickCount 1600 the result would be -100, so it
        /// throws TimeoutException.
        /// </summary>
        private static int MC(int startTime, int timeout)
        {
            if (timeout < 0)
            {
                return -1;
            }
            int remaining = Math.Min(2147483647, startTime + timeout - Environment.TickCount);
            if (remaining < 0)
            {
                throw new TimeoutException("Timeout reached.");
            }
            return remaining;
        }
        private void VC()
        {
            lock (this.PE)
            {
                int handle = this.DE;
                // Does nothing when the handle is closed or no setting has changed since the last
                // apply.
                if (handle >= 0 && this.NE)
                {
                    int baudRate = this.ME.EE;
                    int dataBits = this.ME.QE;
                    HCP parity = this.ME.SE;
                    int stopBits = this.ME.CE;
                    // Baud rate is raised to at least 1, so 0 or a negative value is sent as 1.
                    if (MXV.CK(() => MXV.WJ(ref this.HE, (UIntPtr)(ulong)Math.Max(1, baudRate))) < 0) throw new IOException("Could not set output report.");
                    // The low four bits of HE.QE are preserved across this update.
                    ulong flags = (ulong)this.HE.QE;
                    flags &= 15uL;
                    if (dataBits == 1)
                    {
                        flags |= 16uL;
                    }
                    else
                    {
                        flags |= 32uL;
                    }
                    flags &= 15uL;
                    if (parity == HCP.Even)
                    {
                        flags |= 16uL;
                    }
                    else if (parity == HCP.Odd)
                    {
                        flags |= 32uL;
                    }
                    flags &= 15uL;
                    if (stopBits == -1)
                    {
                        flags |= 16uL;
                    }
                    this.HE.QE = (UIntPtr)flags;
                    if (MXV.CK(() => MXV.BK(handle, 0, ref this.HE)) < 0) throw new IOException("Could not free preparsed data.");
                    if (MXV.CK(() => MXV.QK(handle, 2)) < 0) throw new IOException("Could not allocate buffers.");
                    // NE is cleared only after both calls succeed, so a failure leaves the
                    // settings pending for the next VC.
                    this.NE = false;
                }
            }
        }
    }
}

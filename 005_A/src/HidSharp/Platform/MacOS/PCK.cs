/*
 * Runs a macOS HID stream with two background threads. Input reports arrive through the report
 * callback into the IW queue, and writes go through the ec queue. The threads are built in the
 * constructor but started only by XW(service) once the device is open. Dispose wakes both queues,
 * stops the run loop in WW until the read thread exits, then joins the write thread.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace HidSharp.Platform.MacOS
{
    sealed partial class PCK : VWK
    {
        internal PCK(KKK device) : base(device)
        {
            IW = new Queue<byte[]>(); ec = new Queue<VWK.TWK>();
            Thread readThread = new Thread(this.XW); readThread.IsBackground = TUK.IW(1484) != 0; readThread.Name = PUK.IW(4205);
            ee = readThread;
            Thread writeThread = new Thread(RW); writeThread.IsBackground = TUK.IW(1488) != 0; writeThread.Name = PUK.IW(4226);
            ef = writeThread;
        }

        internal void XW(UIK.PIK service)
        {
            // Opening is retried: each failure releases the device, logs and sleeps, and the loop
            // throws once the counter reaches maxAttempts exactly.
            IntPtr device; int attempt = TUK.IW(1348), maxAttempts = TUK.IW(1352);

            while (true)
            {
                UIK.PIK currentService = service.IW();
                using (var entry = UIK.IW(UIK.IW(TUK.IW(1356), ref currentService)))
                {
                    string message;
                    if (entry.get_WW())
                    {
                        device = UIK.IW(IntPtr.Zero, UIK.MIK.WW(entry));
                        if (device != IntPtr.Zero)
                        {
                            var result = UIK.IW(device, (UIK.WIK)TUK.IW(1360));
                            if (result == 0) { break; }
                            UIK.KW(device);
                            message = string.Format(PUK.IW(3906), currentService.ToString(), result);
                        }
                        else { message = string.Format(PUK.IW(4003), currentService.ToString()); }
                    }
                    else { message = string.Format(PUK.IW(4066), currentService.ToString()); }

                    if ((attempt = attempt + TUK.IW(1364)) == maxAttempts)
                        { throw WKK.IW(get_XW(), message); }

                    OMK.IW(PUK.IW(4139), message); Thread.Sleep(TUK.IW(1368));
                }
            }

            ed = device;
            base.XW(); ee.Start(); ef.Start();
        }

        protected override void Dispose(bool disposing)
        {
            if (!adl()) { return; }
            eg = TUK.IW(1372) != 0;

            IntPtr runLoop;
            try
            {
                lock (IW)
                { Monitor.PulseAll(IW); }
            }
            catch { }
            try
            {
                lock (ec)
                { Monitor.PulseAll(ec); }
            }
            catch { }
            // WW is rechecked on every pass since it may still be zero, and the timed join lets
            // the loop try again until the read thread ends.
            while (true)
            {
                runLoop = WW;
                if (runLoop != IntPtr.Zero) { UIK.GW(runLoop); }
                try { if (ee.Join(TUK.IW(1376))) { break; } }
                catch { break; }
            }

            try { ef.Join(); }
            catch { }
            QW(); NUK.IW(this, disposing);
        }

        internal override void TW()
        {
            UIK.KW(ed); ed = IntPtr.Zero;
        }

        void XW(IntPtr context, UIK.KIK result, IntPtr sender, UIK.GIK type, uint reportID, IntPtr report, IntPtr reportLength)
        {
            // Only successful input-type reports with a nonzero length are kept. The buffer holds
            // reportLength plus offset bytes with the report copied after offset, so reportLength
            // 8 and offset 1 give 9 bytes with data in 1 through 8.
            if (result == 0)
            {
                if (reportLength != IntPtr.Zero && type == 0)
                {
                    bool hasReportIDs = ((KKK)get_XW()).get_GC();
                    int offset = hasReportIDs ? TUK.IW(1384) : TUK.IW(1380);

                    var buffer = new byte[(int)reportLength + offset];
                    Marshal.Copy(report, buffer, offset, (int)reportLength);
                    var queue = IW;
                    lock (queue)
                    {
                        // When the queue is at its limit the report is dropped; otherwise PulseAll
                        // wakes readers waiting on it.
                        if (queue.Count < TUK.IW(1388)) { queue.Enqueue(buffer); Monitor.PulseAll(queue); }
                    }
                }
            }
        }

        void XW(IntPtr context, UIK.KIK result, IntPtr sender)
        {
            XW(IW);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return XW(buffer, offset, count, IW);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Write and FW share ec and differ only in the flag and in the length taken from MW or
            // NW.
            XW(buffer, offset, count, ec, TUK.IW(1476) != 0, get_XW().MW());
        }

        public override void FW(byte[] buffer, int offset, int count)
        {
            XW(buffer, offset, count, ec, TUK.IW(1480) != 0, get_XW().NW());
        }
    }
}

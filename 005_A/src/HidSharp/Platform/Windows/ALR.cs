/*
 * Runs a device stream on two background threads fed by queues. MX(JGR.KPR) retries opening the
 * device until a check on it returns 0, then stores the device, calls the base MX and starts both
 * threads. OnInputReport copies each report into a new array and enqueues it under the queue lock;
 * Read, Write and LX hand buffers to base helpers along with the matching queue. Dispose sets
 * _shutdown, wakes both queues and waits for both threads.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace HidSharp.Platform.Windows
{
    sealed class ALR : XLR
    {
        Queue<byte[]> _inputQueue;
        Queue<XLR.FLR> _outputQueue;
        Thread _readThread;
        Thread _writeThread;
        bool _shutdown;
        nint _device;
        nint _readRunLoop;

        internal ALR(IYR s) : base(s)
        {
            _inputQueue = new Queue<byte[]>();
            _outputQueue = new Queue<XLR.FLR>();

            Thread readThread = new Thread(new ThreadStart(MX));
            readThread.IsBackground = LMR.FX(1588) != 0;
            readThread.Name = GMR.FX(4653);
            _readThread = readThread;

            Thread writeThread = new Thread(new ThreadStart(KX));
            writeThread.IsBackground = LMR.FX(1592) != 0;
            writeThread.Name = GMR.FX(4674);
            _writeThread = writeThread;
        }

        internal void MX(JGR.KPR s)
        {
            nint device;
            // The counter starts at LMR.FX(1452) and grows by LMR.FX(1468) per failed attempt; the
            // loop throws only when it equals maxAttempts exactly.
            int attempt = LMR.FX(1452);
            int maxAttempts = LMR.FX(1456);

            while (true)
            {
                JGR.KPR entry = s.FX();
                // The using block disposes path on every pass, including the pass that breaks out
                // of the loop.
                using (JGR.CGR path = JGR.FX(JGR.FX(LMR.FX(1460), ref entry)))
                {
                    string message;
                    if (path.XX)
                    {
                        device = JGR.FX(IntPtr.Zero, JGR.CGR.XX(path));
                        if (device != IntPtr.Zero)
                        {
                            JGR.MPR result = JGR.FX(device, (JGR.WPR)LMR.FX(1464));
                            if (result == 0)
                                break;

                            // A device whose check failed is passed to JGR.BX before retrying, so
                            // only the successful one leaves the loop.
                            JGR.BX(device);
                            message = string.Format(GMR.FX(4354), entry.ToString(), result);
                        }
                        else
                            message = string.Format(GMR.FX(4451), entry.ToString());
                    }
                    else
                        message = string.Format(GMR.FX(4514), entry.ToString());

                    if ((attempt += LMR.FX(1468)) == maxAttempts)
                        throw MYR.FX((PGR)Device, message);

                    QHR.FX(GMR.FX(4587), message);
                    Thread.Sleep(LMR.FX(1472));
                }
            }

            _device = device;
            base.MX();

            // The threads start only after the device and base state are set up.
            _readThread.Start();
            _writeThread.Start();
        }

        protected override void Dispose(bool disposing)
        {
            if (!afa())
                return;

            // _shutdown is set before the pulses so that threads woken from a queue wait can see
            // it.
            _shutdown = LMR.FX(1476) != 0;

            try
            {
                lock (_inputQueue) { Monitor.PulseAll(_inputQueue); }
            }
            catch { }

            try
            {
                lock (_outputQueue) { Monitor.PulseAll(_outputQueue); }
            }
            catch { }

            // Repeatedly stops the read run loop and waits a short time for the read thread, since
            // the run loop may not exist yet on the first pass.
            while (true)
            {
                nint runLoop = _readRunLoop;
                if (runLoop != IntPtr.Zero)
                    JGR.OX(runLoop);

                try
                {
                    // If MX never ran, the read thread was never started and Join throws
                    // ThreadStateException; the catch then ends the loop.
                    if (_readThread.Join(LMR.FX(1480)))
                        break;
                }
                catch { break; }
            }

            try { _writeThread.Join(); }
            catch { }

            EX();
            DMR.FX(this, disposing);
        }

        internal override void PX()
        {
            JGR.BX(_device);
            _device = IntPtr.Zero;
        }

        private void OnInputReport(nint context, JGR.MPR result, nint sender, JGR.TPR reportType, uint reportId, nint report, nint reportLength)
        {
            if (result != 0)
                return;

            if (reportLength != IntPtr.Zero && reportType == 0)
            {
                bool reportsUseId = ((IYR)(object)Device).OC;
                // The offset, chosen by IYR.OC, leaves leading zero bytes before the data. For
                // example, a reportLength of 8 with an offset of 1 gives a 9-byte array with the
                // report at indexes 1 to 8; the checked sum throws rather than wraps.
                int offset = reportsUseId ? LMR.FX(1488) : LMR.FX(1484);

                byte[] reportBytes = new byte[checked((int)reportLength + offset)];
                Marshal.Copy(report, reportBytes, offset, (int)reportLength);

                Queue<byte[]> queue = _inputQueue;
                lock (queue)
                {
                    // When the queue already holds LMR.FX(1492) reports, the new one is dropped
                    // instead of blocking the callback.
                    if (queue.Count < LMR.FX(1492))
                    {
                        queue.Enqueue(reportBytes);
                        Monitor.PulseAll(queue);
                    }
                }
            }
        }

        private void OnRemoved(nint context, JGR.MPR result, nint sender)
        {
            MX(_inputQueue);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return MX(buffer, offset, count, _inputQueue);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Write and LX share one path and differ only in the flag and the size limit:
            // Device.YX() versus Device.UX().
            MX(buffer, offset, count, _outputQueue, LMR.FX(1580) != 0, Device.YX());
        }

        public override void LX(byte[] s, int offset, int count)
        {
            MX(s, offset, count, _outputQueue, LMR.FX(1584) != 0, Device.UX());
        }
    }
}

/*
 * Opens a macOS HID device and moves reports between it and two queues. NativeInit retries until
 * the registry entry can be found, wrapped and opened, keeps the device handle, and only then
 * starts the read and write threads built in the constructor. Input reports arrive through
 * ReportCallback, which appends them to _inputQueue, and Read takes them from that queue. Write
 * and SetFeature both place reports on _outputQueue. Dispose sets _shutdown, wakes both queues,
 * stops the read run loop and joins both threads before the handle is released.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace HidSharp.Platform.MacOS
{
    sealed partial class MacHidStream : SysHidStream
    {
        Queue<byte[]> _inputQueue = new Queue<byte[]>();
        Queue<CommonOutputReport> _outputQueue = new Queue<CommonOutputReport>();
        IntPtr _handle;
        IntPtr _readRunLoop;
        Thread _readThread, _writeThread;
        bool _shutdown;

        internal MacHidStream(MacHidDevice device)
            : base(device)
        {
            // Both threads are only created here, and NativeInit starts them after _handle is set,
            // so they never run without an opened device.
            _readThread = new Thread(ReadThread) { IsBackground = Numbers.Get(1576) != 0, Name = Texts.Get(4636) };
            _writeThread = new Thread(WriteThread) { IsBackground = Numbers.Get(1580) != 0, Name = Texts.Get(4657) };
        }

        internal void NativeInit(MacNative.IOString path)
        {
            IntPtr handle;
            int retryCount = Numbers.Get(1440);
            int maxRetries = Numbers.Get(1444);

            while (true)
            {
                // The registry call takes the path by ref, so each attempt gets a fresh clone
                // rather than a path changed by an earlier pass.
                var newPath = path.Clone();
                // The using block releases the service object at the end of every pass, whether
                // that pass succeeds or fails.
                using (var service = MacNative.WrapIOObject(MacNative.IORegistryEntryFromPath(Numbers.Get(1448), ref newPath)))
                {
                    string error;
                    if (service.IsSet)
                    {
                        handle = MacNative.IOHIDDeviceCreate(IntPtr.Zero, MacNative.IOObject.GetHandle(service));
                        if (handle != IntPtr.Zero)
                        {
                            var ret = MacNative.IOHIDDeviceOpen(handle, (MacNative.IOOptionBits)Numbers.Get(1452));
                            // On success the loop exits with handle still held; on failure it is
                            // released just below, so only the final handle is kept.
                            if (ret == MacNative.IOReturn.Success) { break; }

                            MacNative.CFRelease(handle);
                            error = string.Format(Texts.Get(4337), newPath.ToString(), ret);
                        }
                        else
                        {
                            error = string.Format(Texts.Get(4434), newPath.ToString());
                        }
                    }
                    else
                    {
                        error = string.Format(Texts.Get(4497), newPath.ToString());
                    }

                    // The count moves on after each failed attempt, and once it equals maxRetries
                    // the last error message is thrown instead of sleeping again.
                    if ((retryCount += Numbers.Get(1456)) == maxRetries)
                    {
                        throw DeviceException.CreateIOException(Device, error);
                    }

                    HidTrace.Write(Texts.Get(4570), error);
                    Thread.Sleep(Numbers.Get(1460));
                }
            }

            _handle = handle;
            base.NativeInit();

            _readThread.Start();
            _writeThread.Start();
        }

        protected override void Dispose(bool disposing)
        {
            // Only the call for which HandleClose returns true goes on to shut the stream down.
            if (!HandleClose()) { return; }

            _shutdown = Numbers.Get(1464) != 0;
            // Pulsing both queues wakes any thread blocked on them, so it can see _shutdown and
            // leave.
            try { lock (_inputQueue) { Monitor.PulseAll(_inputQueue); } } catch { }
            try { lock (_outputQueue) { Monitor.PulseAll(_outputQueue); } } catch { }

            while (true)
            {
                // _readRunLoop is read again on every pass, so a run loop that appears after the
                // first check is still stopped before the next timed Join.
                IntPtr runLoop = _readRunLoop;
                if (runLoop != IntPtr.Zero) { MacNative.CFRunLoopStop(runLoop); }

                try
                {
                    if (_readThread.Join(Numbers.Get(1468))) { break; }
                }
                catch
                {
                    // Join throws if the thread was never started, and that also ends the wait.
                    break;
                }
            }

            // The write thread is joined with no timeout before HandleRelease, so the handle is
            // not released while it may still be using it.
            try { _writeThread.Join(); } catch { }

            HandleRelease();

            DisposeHelper.DisposeBase(this, disposing);
        }

        internal override void NativeClose()
        {
            MacNative.CFRelease(_handle);
            _handle = IntPtr.Zero;
        }

        void ReportCallback(IntPtr context, MacNative.IOReturn result, IntPtr sender,
                            MacNative.IOHIDReportType type, uint reportID, IntPtr report, IntPtr reportLength)
        {
            // Only successful input reports with a nonzero length are queued; any other report is
            // ignored.
            if (result == MacNative.IOReturn.Success && reportLength != IntPtr.Zero && type == MacNative.IOHIDReportType.Input)
            {
                bool reportsUseID = ((MacHidDevice)Device).ReportsUseID;
                int offset = reportsUseID ? Numbers.Get(1476) : Numbers.Get(1472);
                // The array is allocated offset bytes longer and filled after them, so the leading
                // bytes stay zero; checked throws rather than wrapping if the length overflows
                // int.
                byte[] inputReport = new byte[checked((int)reportLength + offset)];
                Marshal.Copy(report, inputReport, offset, (int)reportLength);

                var queue = _inputQueue;
                lock (queue)
                {
                    // When the queue is full the new report is dropped, and the reports already
                    // queued are kept.
                    if (queue.Count < Numbers.Get(1480))
                    {
                        queue.Enqueue(inputReport);
                        Monitor.PulseAll(queue);
                    }
                }
            }
        }

        void RemovalCallback(IntPtr context, MacNative.IOReturn result, IntPtr sender)
        {
            CommonDisconnected(_inputQueue);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return CommonRead(buffer, offset, count, _inputQueue);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Write and SetFeature share the output queue and differ only in the flag and the
            // length limit passed to CommonWrite.
            CommonWrite(buffer, offset, count, _outputQueue, Numbers.Get(1568) != 0, Device.GetMaxOutputReportLength());
        }

        public override void SetFeature(byte[] buffer, int offset, int count)
        {
            CommonWrite(buffer, offset, count, _outputQueue, Numbers.Get(1572) != 0, Device.GetMaxFeatureReportLength());
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace HidSharp.Platform.Linux
{
    /// <summary>
    /// A stream over a Linux hidraw node. A reader thread queues each input report (with its report
    /// ID at [0], 0 when the device uses no IDs); a writer thread sends the queued output and
    /// feature reports. GetFeature runs on the caller's thread.
    /// </summary>
    sealed class HidrawStream : SysHidStream
    {
        const int PollTimeout = 100;
        const int MaxQueuedReports = 128;

        readonly Queue<byte[]> _inputQueue = new Queue<byte[]>();
        readonly Queue<CommonOutputReport> _outputQueue = new Queue<CommonOutputReport>();
        int _handle = -1;
        volatile bool _shutdown;
        Thread _readThread, _writeThread;

        internal HidrawStream(LinuxHidDevice device) : base(device)
        {
        }

        /// <summary>
        /// Opens the hidraw node of the device at the udev syspath <paramref name="path"/>.
        /// </summary>
        internal static int DeviceHandleFromPath(string path, HidDevice hidDevice, NativeMethods.OpenFlags oflag)
        {
            string devnode = GetDevnode(path);
            if (devnode == null) { throw new FileNotFoundException("The device has no node.", path); }

            int handle = NativeMethods.Retry(() => NativeMethods.open(devnode, oflag));
            if (handle < 0)
            {
                var error = (NativeMethods.CErr)Marshal.GetLastPInvokeError();
                if (error == NativeMethods.CErr.EACCES || error == NativeMethods.CErr.EPERM)
                {
                    throw DeviceException.CreateUnauthorizedAccessException(hidDevice, "Not permitted to open the device.");
                }
                throw DeviceException.CreateIOException(hidDevice, "Unable to open the device (error " + (int)error + ").");
            }
            return handle;
        }

        static string GetDevnode(string syspath)
        {
            var udevLib = NativeLibraryInstance.Instance;
            if (udevLib == null) { return null; }

            IntPtr udev = udevLib.udev_new();
            if (IntPtr.Zero == udev) { return null; }
            try
            {
                IntPtr device = udevLib.udev_device_new_from_syspath(udev, syspath);
                if (IntPtr.Zero == device) { return null; }
                try
                {
                    return udevLib.udev_device_get_devnode(device);
                }
                finally
                {
                    udevLib.udev_device_unref(device);
                }
            }
            finally
            {
                udevLib.udev_unref(udev);
            }
        }

        internal void Init(string path)
        {
            _handle = DeviceHandleFromPath(path, Device, NativeMethods.OpenFlags.O_RDWR | NativeMethods.OpenFlags.O_NONBLOCK);
            HandleInitAndOpen();

            _readThread = new Thread(ReadThread) { IsBackground = true, Name = "HidSharp hidraw reader" };
            _writeThread = new Thread(WriteThread) { IsBackground = true, Name = "HidSharp hidraw writer" };
            _readThread.Start();
            _writeThread.Start();
        }

        internal override void HandleFree()
        {
            int handle = Interlocked.Exchange(ref _handle, -1);
            if (handle >= 0) { NativeMethods.Retry(() => NativeMethods.close(handle)); }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (HandleClose())
                {
                    _shutdown = true;
                    lock (_outputQueue) { Monitor.PulseAll(_outputQueue); }
                    SignalReadClosed(_inputQueue);
                    // Gives back the reference taken at open; the node is closed once the worker
                    // threads have given back theirs.
                    HandleRelease();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return CommonRead(buffer, offset, count, _inputQueue);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            CommonWrite(buffer, offset, count, _outputQueue, false, Device.GetMaxOutputReportLength());
        }

        public override void SetFeature(byte[] buffer, int offset, int count)
        {
            CommonWrite(buffer, offset, count, _outputQueue, true, Device.GetMaxFeatureReportLength());
        }

        /// <summary>
        /// Linux convention, chosen on purpose: buffer[offset] keeps the report ID the caller set,
        /// and the report the kernel returns (its report ID, then the data) follows from
        /// buffer[offset + 1]. So on Linux the feature data starts one byte later than on the
        /// other platforms, where it follows the report ID at [1]; 002_FXCoreAsm reads the FT260
        /// status at [2] on Linux and [1] elsewhere, and relies on this.
        /// </summary>
        public override void GetFeature(byte[] buffer, int offset, int count)
        {
            Throw.If.OutOfRange(buffer, offset, count);
            if (count < 2) { return; }

            HandleAcquireIfOpenOrFail();
            try
            {
                var report = new byte[count - 1];
                report[0] = buffer[offset];
                int length = IoctlFeature(NativeMethods.HIDIOCGFEATURE(report.Length), report);
                if (length < 0) { throw DeviceException.CreateFromOSError(Device, "GetFeature failed."); }
                Array.Copy(report, 0, buffer, offset + 1, Math.Min(length, report.Length));
            }
            finally
            {
                HandleRelease();
            }
        }

        int IoctlFeature(UIntPtr request, byte[] report)
        {
            var pinned = GCHandle.Alloc(report, GCHandleType.Pinned);
            try
            {
                IntPtr address = pinned.AddrOfPinnedObject();
                return NativeMethods.Retry(() => NativeMethods.ioctl(_handle, request, address));
            }
            finally
            {
                pinned.Free();
            }
        }

        void ReadThread()
        {
            if (!HandleAcquire()) { return; }
            try
            {
                bool reportsUseID = ((LinuxHidDevice)Device).ReportsUseID;
                int maxLength = Math.Max(Device.GetMaxInputReportLength(), 2);
                var buffer = new byte[maxLength];

                while (!_shutdown)
                {
                    var fd = new NativeMethods.pollfd() { fd = _handle, events = NativeMethods.pollev.IN };
                    int ret = NativeMethods.Retry(() => NativeMethods.poll(ref fd, (IntPtr)1, PollTimeout));
                    if (ret < 0) { break; }
                    if (ret == 0) { continue; }
                    if ((fd.revents & (NativeMethods.pollev.ERR | NativeMethods.pollev.HUP | NativeMethods.pollev.NVAL)) != 0) { break; }
                    if ((fd.revents & NativeMethods.pollev.IN) == 0) { continue; }

                    // A device without report IDs sends the data alone: it goes in after a 0 ID.
                    int start = reportsUseID ? 0 : 1;
                    int length = ReadNode(buffer, start, buffer.Length - start);
                    if (length < 0)
                    {
                        if ((NativeMethods.CErr)Marshal.GetLastPInvokeError() == NativeMethods.CErr.EAGAIN) { continue; }
                        break;
                    }
                    if (length == 0) { break; }

                    var report = new byte[start + length];
                    Array.Copy(buffer, start, report, start, length);
                    lock (_inputQueue)
                    {
                        // The oldest report gives way when nobody reads.
                        if (_inputQueue.Count >= MaxQueuedReports) { _inputQueue.Dequeue(); }
                        _inputQueue.Enqueue(report);
                        Monitor.PulseAll(_inputQueue);
                    }
                }

                SignalReadClosed(_inputQueue);
            }
            finally
            {
                HandleRelease();
            }
        }

        unsafe int ReadNode(byte[] buffer, int offset, int count)
        {
            fixed (byte* pointer = buffer)
            {
                var address = (IntPtr)(pointer + offset);
                return (int)NativeMethods.Retry(() => NativeMethods.read(_handle, address, (UIntPtr)count));
            }
        }

        unsafe int WriteNode(byte[] buffer)
        {
            fixed (byte* pointer = buffer)
            {
                var address = (IntPtr)pointer;
                return (int)NativeMethods.Retry(() => NativeMethods.write(_handle, address, (UIntPtr)buffer.Length));
            }
        }

        void WriteThread()
        {
            if (!HandleAcquire()) { return; }
            try
            {
                while (true)
                {
                    CommonOutputReport outputReport;
                    lock (_outputQueue)
                    {
                        while (!_shutdown && _outputQueue.Count == 0) { Monitor.Wait(_outputQueue); }
                        if (_shutdown) { break; }
                        outputReport = _outputQueue.Peek();
                    }

                    // The report goes out as given: report ID (0 when unused) at [0], data after.
                    bool ok = outputReport.Feature
                        ? IoctlFeature(NativeMethods.HIDIOCSFEATURE(outputReport.Bytes.Length), outputReport.Bytes) >= 0
                        : WriteNode(outputReport.Bytes) == outputReport.Bytes.Length;

                    lock (_outputQueue)
                    {
                        _outputQueue.Dequeue();
                        outputReport.DoneOK = ok;
                        outputReport.Done = true;
                        Monitor.PulseAll(_outputQueue);
                    }
                }
            }
            finally
            {
                HandleRelease();
            }
        }
    }
}

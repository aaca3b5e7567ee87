/*
 * Streams HID reports from a native handle that delivers them through a registered callback. Open
 * opens the device, keeps the report infos that are input or output, packs their descriptors into
 * a stack buffer behind a count header and registers OnReport. ReadReport waits on two
 * manual-reset events, the ready event and the close wait handle, and dequeues from _readyQueue
 * under _readyQueueLock. Dispose closes the registration and signals the wait handle before
 * Release, so blocked readers wake and throw the closed exception.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace HidSharp.Platform.Linux
{
    sealed partial class LinuxHidStream : HidStream
    {
        /// <summary>
        /// Signalled by Dispose; ReadReport treats it as the closed signal.
        /// </summary>
        IntPtr _waitHandle;
        IntPtr _handle;
        IntPtr _notifyHandle;
        /// <summary>
        /// Manual-reset event that ReadReport resets once the queue is empty, so waits block until
        /// new reports arrive.
        /// </summary>
        IntPtr _readyEvent;
        /// <summary>
        /// Kept in a field so the delegate stays referenced while native code holds the callback.
        /// </summary>
        NativeMethods.ReportCallback _callback;
        int _readTimeout;
        int _writeTimeout;
        object _writeLock = new object();
        object _readLock = new object();
        object _readyQueueLock = new object();

        Queue<HidReadState> _readyQueue;
        /// <summary>
        /// Maps each registered report ID to its info; a later report with the same ID overwrites
        /// an earlier one.
        /// </summary>
        Dictionary<ushort, HidApiPrimitives._HidApiReportInfo> _reports;

        private static int _addref;

        internal LinuxHidStream(DeviceItem deviceItem, DeviceMode deviceMode)
            : base(deviceItem, deviceMode)
        {
            _waitHandle = NativeMethods.CreateManualResetEventOrThrow();
            _readyEvent = NativeMethods.CreateManualResetEventOrThrow();
            _readyQueue = new Queue<HidReadState>();
            _reports = new Dictionary<ushort, HidApiPrimitives._HidApiReportInfo>();
        }

        ~LinuxHidStream()
        {
            Close();
            NativeMethods.CloseHandle(_waitHandle);
        }

        internal unsafe void Open(string deviceID)
        {
            IntPtr handle = NativeMethods.OpenDevice(deviceID, (NativeMethods.FileAccessRights)ConstantTable.Get(6640), (NativeMethods.FileShareMode)ConstantTable.Get(6644));
            if (handle == (IntPtr)ConstantTable.Get(6648))
                throw DeviceException.CreateFromOSError(Device, String.Format("Could not open HID device '{0}'.", deviceID));
            _handle = handle;
            InitializeHandle();

            var reports = new List<NativeReport>();
            HidApiPrimitives._HidApiReportInfo[] reportInfos = Device.GetReportInfos();
            // Reports that are neither input nor output are skipped and never registered.
            for (int i = ConstantTable.Get(6652); i < reportInfos.Length; i += ConstantTable.Get(6656))
            {
                var reportInfo = reportInfos[i];
                if (!reportInfo.IsInput && !reportInfo.IsOutput)
                    continue;
                reports.Add((NativeReport)reportInfo);
            }

            if (reports.Count > ConstantTable.Get(6660))
            {
                // Size is header plus one entry per report; for three reports that is the header
                // plus three entries. Checked arithmetic throws OverflowException instead of
                // wrapping.
                byte* buffer = stackalloc byte[checked(ConstantTable.Get(6664) + ConstantTable.Get(6668) * reports.Count)];
                var list = (NativeMethods.ReportList*)buffer;
                list->Count = (ushort)reports.Count;
                // Moves past the header so the descriptor entries follow the count.
                buffer += ConstantTable.Get(6672);

                for (int i = ConstantTable.Get(6676); i < reports.Count; i += ConstantTable.Get(6688))
                {
                    var report = reports[i];
                    // Each descriptor is marshalled at the current position, and the position then
                    // advances by one entry.
                    Marshal.StructureToPtr(report.Descriptor, (IntPtr)buffer, ConstantTable.Get(6680) != 0);
                    buffer += ConstantTable.Get(6684);
                    _reports[report.Descriptor.ReportId] = report;
                }

                _callback = new NativeMethods.ReportCallback(OnReport);
                int error = NativeMethods.RegisterReportCallback(handle, (NativeMethods.RegisterFlags)ConstantTable.Get(6692), list, _callback, IntPtr.Zero, out _notifyHandle, ConstantTable.Get(6696));
                // A non-zero error clears _notifyHandle, so Dispose skips CloseRegistration; the
                // stream stays open without a callback.
                if (error != 0)
                    _notifyHandle = IntPtr.Zero;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only the first successful TryClose continues, so teardown runs once.
            if (!TryClose())
                return;

            if (_notifyHandle != IntPtr.Zero)
                NativeMethods.CloseRegistration(_notifyHandle, ConstantTable.Get(6700));

            // Signalled before Release so any ReadReport waiting on it returns with the closed
            // exception.
            NativeMethods.SetEvent(_waitHandle);
            Release();
            Disposable.Dispose(this, disposing);
        }

        internal override void UnmanagedDispose()
        {
            NativeMethods.CloseHandle(ref _handle);
            NativeMethods.CloseHandle(ref _waitHandle);
            NativeMethods.CloseHandle(ref _readyEvent);
        }

        public override bool HasReadyReports()
        {
            lock (_readyQueueLock)
            {
                return _readyQueue.Count > ConstantTable.Get(6952);
            }
        }

        public override unsafe HidReadState ReadReport()
        {
            AcquireOrFail();
            try
            {
                while (true)
                {
                    IntPtr* handles = stackalloc IntPtr[ConstantTable.Get(6956)];
                    // The wait result is the index of the signalled handle, so 0 means a report is
                    // ready and 1 means the stream is closing.
                    handles[0] = _readyEvent;
                    handles[1] = _waitHandle;

                    // The timeout comes from ReadTimeout through GetTimeout.
                    uint result = NativeMethods.WaitForMultipleObjects((uint)ConstantTable.Get(6960), handles, ConstantTable.Get(6964) != 0, NativeMethods.GetTimeout(ReadTimeout));
                    switch (result)
                    {
                        case 0:
                            lock (_readyQueueLock)
                            {
                                // A signalled event with an empty queue is reset and the wait
                                // repeats instead of returning nothing.
                                if (_readyQueue.Count == 0)
                                {
                                    NativeMethods.ResetEvent(_readyEvent);
                                    continue;
                                }

                                var state = _readyQueue.Dequeue();
                                // The event stays set while items remain. With two queued, the
                                // first call leaves one and the event stays set; the second
                                // empties the queue and resets it.
                                if (_readyQueue.Count == 0)
                                    NativeMethods.ResetEvent(_readyEvent);
                                return state;
                            }

                        case 1:
                            throw CommonException.CreateClosedException();

                        // Any other result, including a timeout, becomes a TimeoutException.
                        default:
                            throw new TimeoutException();
                    }
                }
            }
            finally
            {
                Release();
            }
        }

        /// <summary>
        /// Starts from a base flag value and ORs in one native flag for each of two option bits
        /// present; other option bits have no effect.
        /// </summary>
        static NativeMethods.ReportFlags GetReportFlags(OpenOptionFlags flags)
        {
            var result = (NativeMethods.ReportFlags)ConstantTable.Get(6968);
            if (((int)flags & ConstantTable.Get(6972)) != 0)
                result |= (NativeMethods.ReportFlags)ConstantTable.Get(6976);
            if (((int)flags & ConstantTable.Get(6980)) != 0)
                result |= (NativeMethods.ReportFlags)ConstantTable.Get(6984);
            return result;
        }

        public sealed override int ReadTimeout
        {
            get { return _readTimeout; }
            set { _readTimeout = value; }
        }

        public sealed override int WriteTimeout
        {
            get { return _writeTimeout; }
            set { _writeTimeout = value; }
        }
    }
}

/*
 * Opens a Windows serial device with CreateFile and keeps the handle, together with a manual-reset
 * event that each stream owns from construction. NativeInit opens the path and runs
 * InitializeOverlappedEx before the handle is stored and passed to SysSerialStream. Dispose
 * signals the close event and releases the handle, and NativeClose closes both the device handle
 * and the event. Flush holds the handle while it flushes. Serial settings are recorded through
 * SerialSettings, and timeouts are stored as given.
 */
using System;
using System.Runtime.InteropServices;
using NativeWin = HidSharp.Platform.Win32.NativeMethods;

namespace HidSharp.Platform.Win32
{
    sealed class Win32Stream : SysSerialStream
    {
        object _lock = new object();
        IntPtr _handle;
        IntPtr _closeEventHandle = NativeWin.CreateManualResetEventOrThrow();
        SerialSettings _settings;
        bool _settingsChanged;
        int _readTimeout, _writeTimeout;

        internal Win32Stream(Win32SerialDevice device)
            : base(device)
        {
        }

        ~Win32Stream()
        {
            Close();
            bool closed = NativeWin.CloseHandle(_closeEventHandle);
        }

        internal void NativeInit(string path)
        {
            IntPtr handle = NativeWin.CreateFile(path, (NativeWin.AccessRights)(uint)Numbers.Get(532), (NativeWin.FileShareMode)(uint)Numbers.Get(536));
            // CreateFile signals failure with the invalid-handle value; the HRESULT of the last
            // Win32 error is attached to the exception.
            if (handle == (IntPtr)Numbers.Get(540))
            {
                int error = Marshal.GetHRForLastWin32Error();
                throw DeviceException.CreateIOException(Device, "Failed opening device '" + path + "'.", error);
            }

            NativeWin.OverlappedEx overlapped;
            overlapped = default(NativeWin.OverlappedEx);
            overlapped.Internal = (uint)Numbers.Get(544);
            overlapped.InternalHigh = (uint)Numbers.Get(548);
            overlapped.Offset = (uint)Numbers.Get(552);
            if (!NativeWin.InitializeOverlappedEx(handle, out overlapped))
            {
                int error = Marshal.GetHRForLastWin32Error();
                // The handle is closed before throwing, so a failed setup never leaves it open or
                // stores it in _handle.
                bool closed = NativeWin.CloseHandle(handle);
                throw DeviceException.CreateIOException(Device, "Windows API InitializeOverlappedEx() failed.", error);
            }

            // _handle is set only after every step has succeeded, just before base.NativeInit
            // takes over.
            _handle = handle;
            base.NativeInit();
        }

        protected override void Dispose(bool disposing)
        {
            if (!HandleClose()) { return; }

            // Only the call for which HandleClose returns true gets here; it signals the close
            // event so waiting operations can stop, then releases the handle.
            bool set = NativeWin.SetEvent(_closeEventHandle);
            HandleRelease();

            DisposeHelper.DisposeBase(this, disposing);
        }

        internal override void NativeClose()
        {
            // The ref overloads take the field itself, so both the device handle and the event
            // handle are closed in the same step.
            bool closed = NativeWin.CloseHandle(ref _handle);
            bool closedEvent = NativeWin.CloseHandle(ref _closeEventHandle);
        }

        public override void Flush()
        {
            // Acquiring the handle before the flush keeps it from being closed during
            // FlushFileBuffers, and the finally block releases it again even if the call throws.
            HandleAcquireIfOpenOrFail();
            try
            {
                bool flushed = NativeWin.FlushFileBuffers(_handle);
            }
            finally
            {
                HandleRelease();
            }
        }

        static void InitializeDcb(ref NativeWin.Dcb dcb)
        {
            // Only the structure length and the binary flag are set here; every other DCB field is
            // left as the caller passed it.
            dcb.Length = (uint)Numbers.Get(588);
            dcb.Binary = Numbers.Get(592) != 0;
        }

        public sealed override int BaudRate
        {
            get { return _settings.BaudRate; }
            // Setters record the change under _lock through SerialSettings and set
            // _settingsChanged; they do not write to the device themselves.
            set { _settings.SetBaudRate(value, _lock, ref _settingsChanged); }
        }

        public sealed override int DataBits
        {
            get { return _settings.DataBits; }
            set { _settings.SetDataBits(value, _lock, ref _settingsChanged); }
        }

        public sealed override SerialParity Parity
        {
            get { return _settings.Parity; }
            set { _settings.SetParity(value, _lock, ref _settingsChanged); }
        }

        public sealed override int StopBits
        {
            get { return _settings.StopBits; }
            set { _settings.SetStopBits(value, _lock, ref _settingsChanged); }
        }

        public sealed override int ReadTimeout
        {
            get { return _readTimeout; }
            // Timeouts are plain fields with no range check.
            set { _readTimeout = value; }
        }

        public sealed override int WriteTimeout
        {
            get { return _writeTimeout; }
            set { _writeTimeout = value; }
        }
    }
}

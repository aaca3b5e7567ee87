/*
 * Wraps a serial device handle. The constructor prepares a lock and a manual-reset close event,
 * Open obtains and configures the handle, and Dispose tears it down. Open stores _handle only
 * after the timeouts are set, so the handle is usable only once Open has succeeded. Dispose
 * signals the close event so that waiting operations can wake, and UnmanagedDispose closes both
 * native handles.
 */
using System;
using System.Runtime.InteropServices;

namespace HidSharp.Platform.Linux
{
    sealed partial class LinuxDevice : SysSerialStream
    {
        internal LinuxDevice(SerialDevice item)
            : base(item)
        {
            _lock = new object();
            _closeEventHandle = NativeMethods.CreateManualResetEventOrThrow();
        }

        /// <summary>
        /// Opens deviceID and applies the read timeouts. Only then does it store the handle and
        /// call base.InitializeHandle, so a failed open leaves the object without a handle.
        /// </summary>
        internal void Open(string deviceID)
        {
            IntPtr handle = NativeMethods.OpenDevice(deviceID, (NativeMethods.FileAccessRights)ConstantTable.Get(468), (NativeMethods.FileShareMode)ConstantTable.Get(472));
            if (handle == (IntPtr)ConstantTable.Get(476))
                throw DeviceException.CreateFromOSError(Device, "Could not open HID device '" + deviceID + "'", Marshal.GetHRForLastWin32Error());

            NativeMethods.CommTimeouts nDeviceInfo;
            nDeviceInfo.ReadIntervalTimeout = (uint)ConstantTable.Get(480);
            nDeviceInfo.ReadTotalTimeoutConstant = (uint)ConstantTable.Get(484);
            nDeviceInfo.ReadTotalTimeoutMultiplier = (uint)ConstantTable.Get(488);
            if (!NativeMethods.SetCommTimeouts(handle, out nDeviceInfo))
            {
                // The error code is captured before CloseHandle, which could otherwise replace the
                // last error that the exception reports.
                int hr = Marshal.GetHRForLastWin32Error();
                NativeMethods.CloseHandle(handle);
                throw DeviceException.CreateFromOSError(Device, "Could not initialize HID info", hr);
            }

            _handle = handle;
            base.InitializeHandle();
        }

        ~LinuxDevice()
        {
            Close();
            NativeMethods.CloseHandle(_closeEventHandle);
        }

        protected override void Dispose(bool disposing)
        {
            // TryClose lets only one call proceed, so signalling, Release and the final dispose
            // each happen once.
            if (!TryClose())
                return;

            // Setting the close event wakes anything waiting on it before the handle is released.
            NativeMethods.SetEvent(_closeEventHandle);
            Release();
            Disposable.Dispose(this, disposing);
        }

        internal override void UnmanagedDispose()
        {
            NativeMethods.CloseHandle(ref _handle);
            NativeMethods.CloseHandle(ref _closeEventHandle);
        }

        /// <summary>
        /// Fills only the length and binary-mode fields of the control block; every other field
        /// keeps the caller's value.
        /// </summary>
        static void InitializeDcb(ref NativeMethods.Dcb dcb)
        {
            dcb.DCBlength = (uint)ConstantTable.Get(524);
            dcb.Binary = ConstantTable.Get(528) != 0;
        }

        /// <summary>
        /// The setter stores the value through _settings under _lock and passes _settingsChanged by
        /// reference, so that object can update the flag.
        /// </summary>
        public sealed override int BaudRate
        {
            get { return _settings.BaudRate; }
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

        /// <summary>
        /// Both timeouts are plain stored values; nothing in this class applies them to the handle.
        /// </summary>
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

/*
 * Handles serial I/O on Windows. Init opens the port file, sets read timeouts from table values
 * and stores the handle. The settings properties only record changes under _lock. Dispose sets a
 * manual-reset close event and then releases the handle, and HandleFree closes both handles. Flush
 * holds the handle acquired for the duration of the native call.
 */
namespace HidSharp
{
    using System;

    internal sealed partial class WinSerialStream : SysSerialStream 
    {
        internal WinSerialStream(WinSerialDevice device) : base(device) 
        {
            _lock = new object();
            _closeEventHandle = WinNativeMethods.CreateManualResetEventOrThrow();
        }

        internal void Init(string path) 
        {
            IntPtr handle = WinNativeMethods.CreateFileFromDevice(path, (WinNativeMethods.EFileAccess)ConstantTable.Get(540), (WinNativeMethods.EFileAttributes)ConstantTable.Get(544));
            if (handle == (IntPtr)ConstantTable.Get(548))
            {
                // The HRESULT is captured right after the failed open, before any other call can
                // change the last Win32 error.
                int openError = System.Runtime.InteropServices.Marshal.GetHRForLastWin32Error();
                throw DeviceException.CreateIOException(((SerialStream)this).Device, string.Concat(StringTable.Get(2579), path, StringTable.Get(2640)), openError);
            }

            // Only the three read timeout fields get table values. The write fields keep the zeros
            // from default.
            WinNativeMethods.COMMTIMEOUTS timeouts = default(WinNativeMethods.COMMTIMEOUTS);
            timeouts.ReadIntervalTimeout = (uint)ConstantTable.Get(552);
            timeouts.ReadTotalTimeoutConstant = (uint)ConstantTable.Get(556);
            timeouts.ReadTotalTimeoutMultiplier = (uint)ConstantTable.Get(560);
            if (!WinNativeMethods.SetCommTimeouts(handle, out timeouts))
            {
                // The error is read before CloseHandle, so closing the handle cannot overwrite it.
                int configureError = System.Runtime.InteropServices.Marshal.GetHRForLastWin32Error();
                WinNativeMethods.CloseHandle(handle);
                throw DeviceException.CreateIOException(((SerialStream)this).Device, StringTable.Get(2645), configureError);
            }

            _handle = handle;
            base.HandleInitAndOpen();
        }

        /// <summary>
        /// The finalizer runs Close and then closes the event handle itself. The finalizer works on
        /// the stored field, not the ref overload.
        /// </summary>
        ~WinSerialStream() 
        {
            Close();
            WinNativeMethods.CloseHandle(_closeEventHandle);
        }

        protected override void Dispose(bool disposing) 
        {
            if (!HandleClose()) 
            {
                return;
            }

            // The close event is set first, so waiters are released before HandleRelease may free
            // the handles.
            WinNativeMethods.SetEvent(_closeEventHandle);
            HandleRelease();
            DisposeHelper.Finish(this, disposing);
        }

        internal override void HandleFree() 
        {
            WinNativeMethods.CloseHandle(ref _handle);
            WinNativeMethods.CloseHandle(ref _closeEventHandle);
        }

        /// <summary>
        /// The handle is acquired, or the call fails, before flushing. It is released in finally
        /// even if FlushFileBuffers throws, so it cannot be freed in the middle of the flush.
        /// </summary>
        public override void Flush() 
        {
            HandleAcquireIfOpenOrFail();
            try 
            {
                WinNativeMethods.FlushFileBuffers(_handle);
            }
            finally 
            {
                HandleRelease();
            }
        }

        /// <summary>
        /// All DCB flags are reset to a table value before Binary is set, so no earlier flag bits
        /// survive.
        /// </summary>
        private static void InitializeDcb(ref WinNativeMethods.DCB dcb) 
        {
            dcb.Flags = (uint)ConstantTable.Get(596);
            dcb.Binary = ConstantTable.Get(600) != 0;
        }

        /// <summary>
        /// As with the other settings, the setter only passes the value, lock and change flag to
        /// the settings helper.
        /// </summary>
        public override int BaudRate 
        {
            get 
            {
                return _settings.BaudRate;
            }
            set 
            {
                _settings.SetBaudRate(value, _lock, ref _settingsChanged);
            }
        }

        public override int DataBits 
        {
            get 
            {
                return _settings.DataBits;
            }
            set 
            {
                _settings.SetDataBits(value, _lock, ref _settingsChanged);
            }
        }

        public override SerialParity Parity 
        {
            get 
            {
                return _settings.Parity;
            }

            set 
            {
                _settings.SetParity(value, _lock, ref _settingsChanged);
            }
        }

        public override int StopBits 
        {
            get 
            {
                return _settings.StopBits;
            }
            set 
            {
                _settings.SetStopBits(value, _lock, ref _settingsChanged);
            }
        }

        /// <summary>
        /// The read and write timeouts are stored as given, with no validation.
        /// </summary>
        public override int ReadTimeout 
        {
            get 
            {
                return _readTimeout;
            }
            set 
            {
                _readTimeout = value;
            }
        }

        public override int WriteTimeout 
        {
            get 
            {
                return _writeTimeout;
            }
            set 
            {
                _writeTimeout = value;
            }
        }
    }
}

/*
 * Runs a Windows serial port over a file handle that Initialize opens. Initialize also sets the
 * port's comm timeouts and marks the stream open. Dispose sets a manual-reset event, and
 * HandleFree closes both the port handle and the event handle. Property setters record settings
 * under _lock, and UpdateSettings reads the port's DCB, overlays baud rate, byte size, parity and
 * stop bits, writes it back and purges the port.
 */
using System;
using System.Runtime.InteropServices;

namespace HidSharp.Platform.Windows
{
    sealed class WinSerialStream : SysSerialStream
    {
        IntPtr _handle;
        /// <summary>
        /// A manual-reset event created in the constructor and set by Dispose.
        /// </summary>
        IntPtr _closeEventHandle;
        SerialSettings _settings;
        bool _settingsChanged;
        int _readTimeout;
        int _writeTimeout;
        object _lock = new object();

        internal WinSerialStream(WinSerialDevice device) : base(device)
        {
            _closeEventHandle = NativeMethods.CreateManualResetEventOrThrow();
        }

        /// <summary>
        /// The handle is stored and the stream marked open only after CreateFile and
        /// SetCommTimeouts both succeed. If setting the timeouts fails, the handle is closed before
        /// throwing.
        /// </summary>
        internal void Initialize(string path)
        {
            IntPtr handle = NativeMethods.CreateFileFromDevice(path,
                (NativeMethods.EFileAccess)ConstantTable.Get(532),
                (NativeMethods.EFileShare)ConstantTable.Get(536));
            // A handle equal to the table failure value means CreateFile did not open the port.
            // The HRESULT then comes from the last Win32 error.
            if (handle == (IntPtr)ConstantTable.Get(540))
            {
                int hr = Marshal.GetHRForLastWin32Error();
                throw DeviceException.CreateIOException(Device, StringTable.Get(2562) + path + StringTable.Get(2623), hr);
            }

            var timeouts = new NativeMethods.COMMTIMEOUTS();
            timeouts.ReadIntervalTimeout = (uint)ConstantTable.Get(544);
            timeouts.ReadTotalTimeoutMultiplier = (uint)ConstantTable.Get(548);
            timeouts.ReadTotalTimeoutConstant = (uint)ConstantTable.Get(552);
            if (!NativeMethods.SetCommTimeouts(handle, out timeouts))
            {
                int hr = Marshal.GetHRForLastWin32Error();
                NativeMethods.CloseHandle(handle);
                throw DeviceException.CreateIOException(Device, StringTable.Get(2628), hr);
            }

            _handle = handle;
            HandleInitAndOpen();
        }

        ~WinSerialStream()
        {
            Close();
            NativeMethods.CloseHandle(_closeEventHandle);
        }

        protected override void Dispose(bool disposing)
        {
            // Only when HandleClose returns true does disposal go on to set the close event and
            // call HandleRelease; otherwise it returns at once without reaching the base Dispose.
            if (!HandleClose()) { return; }

            NativeMethods.SetEvent(_closeEventHandle);
            HandleRelease();

            base.Dispose(disposing);
        }

        internal override void HandleFree()
        {
            NativeMethods.CloseHandle(ref _handle);
            NativeMethods.CloseHandle(ref _closeEventHandle);
        }

        public override void Flush()
        {
            // Holds a reference around FlushFileBuffers so _handle stays open during the call.
            HandleAcquireIfOpenOrFail();
            try
            {
                NativeMethods.FlushFileBuffers(_handle);
            }
            finally
            {
                HandleRelease();
            }
        }

        /// <summary>
        /// Replaces the DCB flags outright with a table value rather than merging them with what
        /// GetCommState returned, then sets Binary from another table value.
        /// </summary>
        static void InitializeDcb(ref NativeMethods.DCB dcb)
        {
            dcb.Flags = (uint)ConstantTable.Get(588);
            dcb.Binary = ConstantTable.Get(592) != 0;
        }

        void UpdateSettings()
        {
            lock (_lock)
            {
                if (!_settingsChanged) { return; }
                // The flag is cleared before the native calls. If one of them throws, the settings
                // are not sent again until a setter marks them changed.
                _settingsChanged = false;

                var dcb = new NativeMethods.DCB();
                // GetCommState expects DCBlength to hold the structure size.
                dcb.DCBlength = Marshal.SizeOf(typeof(NativeMethods.DCB));
                if (!NativeMethods.GetCommState(_handle, ref dcb))
                {
                    int hr = Marshal.GetHRForLastWin32Error();
                    throw DeviceException.CreateIOException(Device, StringTable.Get(2716), hr);
                }

                int baudRate = _settings.BaudRate;
                SerialParity parity = _settings.Parity;
                int stopBits = _settings.StopBits;

                InitializeDcb(ref dcb);
                // Checked casts throw OverflowException for a negative baud rate or a data-bit
                // count above 255 instead of wrapping.
                dcb.BaudRate = checked((uint)baudRate);
                dcb.ByteSize = checked((byte)_settings.DataBits);
                // Two parity values get their own table codes, and every other value gets a third.
                // Stop bits likewise map one value to its own code and all others to a default.
                dcb.Parity = (byte)((int)parity == ConstantTable.Get(600) ? ConstantTable.Get(616)
                                  : (int)parity == ConstantTable.Get(604) ? ConstantTable.Get(612)
                                  : ConstantTable.Get(608));
                dcb.StopBits = (byte)(stopBits == ConstantTable.Get(620) ? ConstantTable.Get(628) : ConstantTable.Get(624));
                if (!NativeMethods.SetCommState(_handle, ref dcb))
                {
                    int hr = Marshal.GetHRForLastWin32Error();
                    throw DeviceException.CreateIOException(Device, StringTable.Get(2771), hr);
                }

                uint purgeFlags = (uint)ConstantTable.Get(632);
                if (!NativeMethods.PurgeComm(_handle, purgeFlags))
                {
                    int hr = Marshal.GetHRForLastWin32Error();
                    throw DeviceException.CreateIOException(Device, StringTable.Get(2826), hr);
                }
            }
        }

        /// <summary>
        /// Setters pass _lock and the changed flag to SerialSettings and never touch the handle;
        /// only UpdateSettings applies the values.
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

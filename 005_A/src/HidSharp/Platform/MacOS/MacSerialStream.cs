/*
 * Opens and drives a macOS serial port through POSIX calls. The constructor opens the device file,
 * takes exclusive access, saves the current terminal settings, derives a raw-mode copy and applies
 * the chosen line settings. Dispose reverses this by restoring the saved settings, dropping
 * exclusivity and closing. Property setters only record changes in _settings and set
 * _settingsChanged under _lock, and UpdateSettings pushes them to the port when that flag is set.
 * Native calls are wrapped in retry.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace HidSharp.Platform.MacOS
{
    sealed partial class MacSerialStream : SerialStream
    {
        /// <summary>
        /// Guards settings changes and the handle swap in Dispose; the SerialSettings setters lock
        /// on it too.
        /// </summary>
        object _lock;
        /// <summary>
        /// Holds the terminal state found at open, which Dispose writes back; _newSettings is the
        /// raw-mode copy that UpdateSettings edits.
        /// </summary>
        NativeMethods.termios _oldSettings;
        NativeMethods.termios _newSettings;
        SerialSettings _settings;
        bool _settingsChanged;
        /// <summary>
        /// The file descriptor, or -1 once disposed. A negative value makes Flush and
        /// UpdateSettings do nothing.
        /// </summary>
        int _handle;
        int _readTimeout;
        int _writeTimeout;

        internal MacSerialStream(MacSerialDevice device) : base(device)
        {
            _lock = new object();
            _settings = SerialSettings.Default;
            // Starts as changed so the UpdateSettings call at the end of the constructor applies
            // the defaults.
            _settingsChanged = true;

            string fileSystemName = device.GetFileSystemName();
            int handle = NativeMethods.retry(() => NativeMethods.open(fileSystemName, (NativeMethods.oflag)ConstantTable.Get(7204)));
            // The error is read right after open. One table error code maps to
            // UnauthorizedAccessException, and any other code maps to an IOException that names
            // the error.
            if (handle < 0)
            {
                var error = (NativeMethods.error)Marshal.GetLastWin32Error();
                if ((int)error == ConstantTable.Get(1012))
                {
                    throw DeviceException.CreateUnauthorizedAccessException(device, string.Concat(StringTable.Get(3601), fileSystemName, StringTable.Get(3680)));
                }

                throw DeviceException.CreateIOException(device, string.Concat(StringTable.Get(2562), error.ToString(), StringTable.Get(2623)));
            }

            // Each later failure undoes the steps already done before throwing: here the file is
            // closed, and below exclusive access is also released.
            int result = NativeMethods.retry(() => NativeMethods.ioctl(handle, NativeMethods.TIOCEXCL));
            if (result < 0)
            {
                NativeMethods.retry(() => NativeMethods.close(handle));
                throw new IOException(StringTable.Get(3683));
            }

            result = NativeMethods.retry(() => NativeMethods.tcgetattr(handle, out _oldSettings));
            if (result < 0)
            {
                NativeMethods.retry(() => NativeMethods.ioctl(handle, NativeMethods.TIOCNXCL));
                NativeMethods.retry(() => NativeMethods.close(handle));
                throw new IOException(StringTable.Get(3766));
            }

            // Because _newSettings starts as a copy of the saved state, fields that neither
            // cfmakeraw nor UpdateSettings touch keep their values from open.
            _newSettings = _oldSettings;
            NativeMethods.cfmakeraw(ref _newSettings);

            // The handle is stored only after every native step has succeeded, so Close in the
            // catch below tears down through Dispose with a fully set-up port.
            _handle = handle;
            try
            {
                HandleInitAndOpen();
                UpdateSettings();
            }
            catch
            {
                Close();
                throw;
            }
        }

        /// <summary>
        /// Interlocked.Exchange swaps in -1, so the teardown runs once even across repeated calls.
        /// Exceptions from teardown are swallowed, and OnClosed fires only when this call was the
        /// one that closed the handle.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            bool closed = false;

            try
            {
                lock (_lock)
                {
                    int handle = Interlocked.Exchange(ref _handle, -1);
                    if (handle >= 0)
                    {
                        NativeMethods.retry(() => NativeMethods.tcsetattr(handle, ConstantTable.Get(7208), ref _oldSettings));
                        NativeMethods.retry(() => NativeMethods.ioctl(handle, NativeMethods.TIOCNXCL));
                        NativeMethods.retry(() => NativeMethods.close(handle));
                        closed = true;
                    }
                }
            }
            catch
            {

            }

            if (closed)
            {
                OnClosed();
            }

            base.Dispose(disposing);
        }

        public override void Flush()
        {
            int handle = _handle;
            if (handle >= 0)
            {
                NativeMethods.retry(() => NativeMethods.tcdrain(handle));
            }
        }

        /// <summary>
        /// Returns the wait left before a deadline. A timeout below a table threshold gives a fixed
        /// table value. Otherwise the remainder since startTime is capped by a table value, and a
        /// remainder below a table floor throws. For example, startTime 1000 with timeout 500 at
        /// tick 1200 leaves 300 before the cap.
        /// </summary>
        static int GetTimeout(int startTime, int timeout)
        {
            int remaining;
            if (timeout < ConstantTable.Get(780))
            {
                remaining = ConstantTable.Get(784);
            }
            else
            {
                remaining = Math.Min(ConstantTable.Get(788), startTime + timeout - Environment.TickCount);
                if (remaining < ConstantTable.Get(792)) { throw new TimeoutException(StringTable.Get(3243)); }
            }
            return remaining;
        }

        void UpdateSettings()
        {
            lock (_lock)
            {
                int handle = _handle;
                if (handle >= 0 && _settingsChanged)
                {
                    int baudRate = _settings.BaudRate;
                    int dataBits = _settings.DataBits;
                    SerialParity parity = _settings.Parity;
                    int stopBits = _settings.StopBits;

                    // The baud rate is raised to at least a table minimum before it is passed to
                    // cfsetspeed.
                    int result = NativeMethods.retry(() => NativeMethods.cfsetspeed(ref _newSettings, (UIntPtr)(ulong)Math.Max(ConstantTable.Get(7220), baudRate)));
                    if (result < 0) { throw new IOException(StringTable.Get(3498)); }

                    ulong cflag = (ulong)_newSettings.c_cflag;

                    // Each line setting is changed by first clearing its bits with a table mask
                    // and then OR-ing in the new bits. The same pattern repeats for parity and
                    // stop bits.
                    cflag &= (ulong)ConstantTable.Get(944);
                    // Only one data-bit count gets its own flag; every other value gets the same
                    // alternative flag.
                    if (dataBits == ConstantTable.Get(948))
                    {
                        cflag |= (ulong)ConstantTable.Get(952);
                    }
                    else
                    {
                        cflag |= (ulong)ConstantTable.Get(956);
                    }

                    cflag &= (ulong)ConstantTable.Get(960);
                    // Two parity values each set a flag; any other parity value leaves these bits
                    // cleared.
                    if ((int)parity == ConstantTable.Get(964))
                    {
                        cflag |= (ulong)ConstantTable.Get(968);
                    }
                    else if ((int)parity == ConstantTable.Get(972))
                    {
                        cflag |= (ulong)ConstantTable.Get(976);
                    }

                    cflag &= (ulong)ConstantTable.Get(980);
                    // Only one stop-bit value sets a flag; otherwise the cleared bits stand.
                    if (stopBits == ConstantTable.Get(984))
                    {
                        cflag |= (ulong)ConstantTable.Get(988);
                    }

                    _newSettings.c_cflag = (UIntPtr)cflag;

                    result = NativeMethods.retry(() => NativeMethods.tcsetattr(handle, ConstantTable.Get(7212), ref _newSettings));
                    if (result < 0) { throw new IOException(StringTable.Get(3535)); }

                    result = NativeMethods.retry(() => NativeMethods.tcflush(handle, ConstantTable.Get(7216)));
                    if (result < 0) { throw new IOException(StringTable.Get(3570)); }

                    // The flag is cleared only after tcsetattr and tcflush both succeed, so a
                    // failure leaves it set and the next call tries again.
                    _settingsChanged = false;
                }
            }
        }

        /// <summary>
        /// Setters pass _lock and the changed flag to SerialSettings and do not touch the port. The
        /// change reaches the port only through UpdateSettings.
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
        /// Timeouts are plain fields here and are not sent to the port.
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

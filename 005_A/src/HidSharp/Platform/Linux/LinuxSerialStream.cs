/*
 * Opens a serial port node through libc, puts it in exclusive mode, saves its original terminal
 * attributes, switches a working copy to raw mode and applies the current settings. The property
 * setters only record settings and mark them changed; UpdateSettings pushes them to the port under
 * _lock when the handle is valid and a change is pending. Construction failures undo completed
 * steps in reverse order. Dispose swaps the handle out atomically, restores the saved attributes,
 * releases exclusivity and closes the descriptor.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace HidSharp.Platform.Linux
{
    sealed partial class LinuxSerialStream : SerialStream
    {
        internal LinuxSerialStream(LinuxSerialDevice device)
            : base(device)
        {
            _lock = new object();
            _settings = SerialSettings.Default;
            _settingsChanged = ConstantTable.Get(896) != 0;

            string portName = device.GetFileSystemName();
            int handle = libc.retry(() => libc.open(portName, (libc.oflag)ConstantTable.Get(7028)));
            if (handle < ConstantTable.Get(900))
            {
                var error = (libc.error)Marshal.GetLastWin32Error();
                // One error code becomes an unauthorized-access exception naming the port; any
                // other is reported with the error's name.
                if ((int)error == ConstantTable.Get(904))
                    throw DeviceException.CreateUnauthorizedAccessException(device, StringTable.Get(3061) + portName + StringTable.Get(3140));
                throw DeviceException.CreateFromOSError(device, StringTable.Get(2188) + error.ToString() + StringTable.Get(2249));
            }

            // TIOCEXCL makes further opens of the terminal fail; if it fails here, the descriptor
            // is closed before throwing.
            int ret = libc.retry(() => libc.ioctl(handle, libc.TIOCEXCL));
            if (ret < ConstantTable.Get(908))
            {
                libc.retry(() => libc.close(handle));
                throw new IOException(StringTable.Get(3143));
            }

            // The original attributes are saved for restoring in Dispose. If reading them fails,
            // exclusivity is released and the descriptor closed, in reverse order.
            ret = libc.retry(() => libc.tcgetattr(handle, out _originalTermios));
            if (ret < ConstantTable.Get(912))
            {
                libc.retry(() => libc.ioctl(handle, libc.TIOCNXCL));
                libc.retry(() => libc.close(handle));
                throw new IOException(StringTable.Get(3226));
            }

            // Raw mode is applied only to the working copy, leaving _originalTermios intact for
            // the restore.
            _termios = _originalTermios;
            libc.cfmakeraw(ref _termios);
            // Until this assignment, failures clean up the local handle by hand; after it, Close
            // and Dispose own the cleanup.
            _handle = handle;
            try
            {
                InitializeHandle();
                // Runs after InitializeHandle so the initial settings reach the port when a change
                // is already pending.
                UpdateSettings();
            }
            catch
            {
                Close();
                throw;
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                lock (_lock)
                {
                    // The exchange puts a sentinel in _handle, so only the first Dispose sees a
                    // valid descriptor and later calls skip the cleanup.
                    int handle = Interlocked.Exchange(ref _handle, ConstantTable.Get(660));
                    if (handle >= ConstantTable.Get(664))
                    {
                        // Restores the saved attributes, drops exclusivity and closes the
                        // descriptor, undoing the constructor's steps in reverse.
                        libc.retry(() => libc.tcsetattr(handle, ConstantTable.Get(7032), ref _originalTermios));
                        libc.retry(() => libc.ioctl(handle, libc.TIOCNXCL));
                        libc.retry(() => libc.close(handle));
                    }
                }
            }
            catch
            {
            }

            // Runs even if the native cleanup above threw, since that exception is swallowed.
            Disposable.Dispose(this, disposing);
        }

        public override void Flush()
        {
            // _handle is read once into a local, so a concurrent Dispose cannot change it between
            // the check and tcdrain, which waits until queued output has been sent.
            int handle = _handle;
            if (handle >= ConstantTable.Get(668))
                libc.retry(() => libc.tcdrain(handle));
        }

        /// <summary>
        /// A timeout below a threshold yields a fixed result. Otherwise the remaining time is
        /// startTime + timeout − TickCount, capped by a constant: with start 1000, timeout 500 and
        /// TickCount 1200, the remainder is 300 before the cap. A remainder below the limit throws
        /// TimeoutException.
        /// </summary>
        static int GetTimeout(int startTime, int timeout)
        {
            int result;
            if (timeout < ConstantTable.Get(672))
            {
                result = ConstantTable.Get(676);
            }
            else
            {
                result = Math.Min(ConstantTable.Get(680), startTime + timeout - Environment.TickCount);
                if (result < ConstantTable.Get(684))
                    throw new TimeoutException(StringTable.Get(2703));
            }
            return result;
        }

        /// <summary>
        /// Applies the pending settings to the port under _lock, and does nothing when the handle
        /// is invalid or no change is pending.
        /// </summary>
        void UpdateSettings()
        {
            lock (_lock)
            {
                int handle = _handle;
                if (handle >= ConstantTable.Get(828) && _settingsChanged)
                {
                    int baudRate = _settings.BaudRate;
                    int dataBits = _settings.DataBits;
                    SerialParity parity = _settings.Parity;
                    int stopBits = _settings.StopBits;

                    // Math.Max keeps the requested speed at or above a floor.
                    int ret = libc.retry(() => libc.cfsetspeed(ref _termios, (UIntPtr)(ulong)Math.Max(ConstantTable.Get(7044), baudRate)));
                    if (ret < ConstantTable.Get(832))
                        throw new IOException(StringTable.Get(2958));

                    ulong cflag = (ulong)_termios.c_cflag;

                    // Clears the character-size field, then sets one of two sizes depending on
                    // whether dataBits equals a given count.
                    cflag &= (ulong)ConstantTable.Get(836);
                    if (dataBits == ConstantTable.Get(840))
                        cflag |= (ulong)ConstantTable.Get(844);
                    else
                        cflag |= (ulong)ConstantTable.Get(848);

                    // After the parity bits are cleared, each of two parity values adds its own
                    // flag, and any other parity adds none.
                    cflag &= (ulong)ConstantTable.Get(852);
                    if ((int)parity == ConstantTable.Get(856))
                        cflag |= (ulong)ConstantTable.Get(860);
                    else if ((int)parity == ConstantTable.Get(864))
                        cflag |= (ulong)ConstantTable.Get(868);

                    // Adds the stop-bit flag only when stopBits equals a specific count.
                    cflag &= (ulong)ConstantTable.Get(872);
                    if (stopBits == ConstantTable.Get(876))
                        cflag |= (ulong)ConstantTable.Get(880);

                    _termios.c_cflag = (UIntPtr)cflag;

                    ret = libc.retry(() => libc.tcsetattr(handle, ConstantTable.Get(7036), ref _termios));
                    if (ret < ConstantTable.Get(884))
                        throw new IOException(StringTable.Get(2995));

                    // tcflush discards data still pending in the port after the attributes change.
                    ret = libc.retry(() => libc.tcflush(handle, ConstantTable.Get(7040)));
                    if (ret < ConstantTable.Get(888))
                        throw new IOException(StringTable.Get(3030));

                    // Cleared last, so a failure at any step above leaves the change pending for
                    // the next call.
                    _settingsChanged = ConstantTable.Get(892) != 0;
                }
            }
        }

        /// <summary>
        /// These setters only record the value and mark a change under _lock; the port sees it the
        /// next time UpdateSettings runs.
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
        /// The timeouts are stored values that GetTimeout-style callers read per operation.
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

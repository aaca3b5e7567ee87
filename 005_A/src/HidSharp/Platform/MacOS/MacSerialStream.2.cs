/*
 * Opens a macOS serial device file as a raw, exclusive terminal and restores it when the stream
 * closes. The constructor opens the file, takes exclusive access with TIOCEXCL, saves the current
 * termios in _oldSettings and builds a raw copy in _newSettings. It then calls UpdateSettings to
 * apply the baud rate, data bits, parity and stop bits. The property setters only record changes
 * through SerialSettings, and UpdateSettings writes them to the terminal when it runs. Dispose,
 * under the same lock, puts back _oldSettings, releases exclusive access and closes the file.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace HidSharp.Platform.MacOS
{
    sealed class MacSerialStream : SerialStream
    {
        object _lock = new object();
        SerialSettings _settings = SerialSettings.Default;
        bool _settingsChanged = Numbers.Get(1004) != 0;
        int _handle;
        MacNative.Termios _oldSettings, _newSettings;
        int _readTimeout, _writeTimeout;

        internal MacSerialStream(MacSerialDevice device)
            : base(device)
        {
            string fileSystemName = device.GetFileSystemName();
            int handle = MacNative.Retry(() => MacNative.Open(fileSystemName, (MacNative.OpenFlags)Numbers.Get(7204)));
            if (handle < Numbers.Get(1008))
            {
                var error = (MacNative.Error)Marshal.GetLastWin32Error();
                // One specific error code is reported as an access problem; every other failure
                // becomes an IOException that carries the error name.
                if ((int)error == Numbers.Get(1012))
                {
                    throw DeviceException.CreateUnauthorizedAccessException(device, Texts.Get(3601) + fileSystemName + Texts.Get(3680));
                }

                throw DeviceException.CreateIOException(device, "Failed opening device '" + error.ToString() + "'.");
            }

            // TIOCEXCL puts the terminal into exclusive mode, so later attempts to open it are
            // refused; if this fails, the file is closed before throwing.
            int result = MacNative.Retry(() => MacNative.Ioctl(handle, MacNative.TIOCEXCL));
            if (result < Numbers.Get(1016))
            {
                MacNative.Retry(() => MacNative.Close(handle));
                throw new IOException(Texts.Get(3683));
            }

            result = MacNative.Retry(() => MacNative.Tcgetattr(handle, out _oldSettings));
            if (result < Numbers.Get(1020))
            {
                // Each failure path undoes the steps already taken, in reverse order: first
                // exclusive mode, then the open file.
                MacNative.Retry(() => MacNative.Ioctl(handle, MacNative.TIOCNXCL));
                MacNative.Retry(() => MacNative.Close(handle));
                throw new IOException(Texts.Get(3766));
            }

            _newSettings = _oldSettings;
            // The raw settings start as a copy of the saved ones, so fields that UpdateSettings
            // does not touch keep the device's current values.
            MacNative.Cfmakeraw(ref _newSettings);

            _handle = handle;
            try
            {
                NativeInit();
                UpdateSettings();
            }
            catch
            {
                // Close runs Dispose, which puts back _oldSettings and closes the handle, so a
                // failed setup does not leave the terminal changed.
                Close();
                throw;
            }
        }

        protected override void Dispose(bool disposing)
        {
            bool closed = Numbers.Get(760) != 0;

            try
            {
                lock (_lock)
                {
                    // The exchange takes the handle and leaves the replacement value in the field
                    // in one step, so a later Dispose or Flush reads that value instead of the
                    // handle.
                    int handle = Interlocked.Exchange(ref _handle, Numbers.Get(764));
                    if (handle >= Numbers.Get(768))
                    {
                        MacNative.Retry(() => MacNative.Tcsetattr(handle, Numbers.Get(7208), ref _oldSettings));
                        MacNative.Retry(() => MacNative.Ioctl(handle, MacNative.TIOCNXCL));
                        MacNative.Retry(() => MacNative.Close(handle));
                        closed = Numbers.Get(772) != 0;
                    }
                }
            }
            catch
            {
            }

            // OnClosed runs only when this call closed the handle; errors during the close are
            // swallowed above.
            if (closed) { OnClosed(); }

            DisposeHelper.DisposeBase(this, disposing);
        }

        public override void Flush()
        {
            int handle = _handle;
            if (handle >= Numbers.Get(776))
            {
                // tcdrain waits until queued output has been sent; the handle is read once into a
                // local so a concurrent Dispose cannot swap it mid-call.
                MacNative.Retry(() => MacNative.Tcdrain(handle));
            }
        }

        static int GetTimeout(int startTime, int timeout)
        {
            int remaining;
            if (timeout < Numbers.Get(780))
            {
                remaining = Numbers.Get(784);
            }
            else
            {
                // For example, startTime 1000, timeout 500 and TickCount 1300 give 200 before the
                // cap; the int arithmetic is unchecked, so a TickCount wrap still gives the right
                // difference.
                remaining = Math.Min(Numbers.Get(788), startTime + timeout - Environment.TickCount);
                if (remaining < Numbers.Get(792)) { throw new TimeoutException(Texts.Get(3243)); }
            }

            return remaining;
        }

        void UpdateSettings()
        {
            lock (_lock)
            {
                int handle = _handle;
                // Without an open handle or a recorded change, nothing is written to the terminal.
                if (handle < Numbers.Get(936) || !_settingsChanged) { return; }

                int baudRate = _settings.BaudRate;
                int dataBits = _settings.DataBits;
                SerialParity parity = _settings.Parity;
                int stopBits = _settings.StopBits;

                // The speed is raised to at least a fixed floor before it is applied, so a very
                // small BaudRate is never passed on.
                int result = MacNative.Retry(() => MacNative.Cfsetspeed(ref _newSettings, (UIntPtr)(ulong)Math.Max(Numbers.Get(7220), baudRate)));
                if (result < Numbers.Get(940)) { throw new IOException(Texts.Get(3498)); }

                ulong cflag = (ulong)_newSettings.ControlFlags;

                // Each group of control flags is cleared before its new bits are ORed in, so bits
                // from an earlier setting do not stay behind.
                cflag &= (ulong)Numbers.Get(944);
                if (dataBits == Numbers.Get(948))
                {
                    cflag |= (ulong)Numbers.Get(952);
                }
                else
                {
                    cflag |= (ulong)Numbers.Get(956);
                }

                cflag &= (ulong)Numbers.Get(960);
                // Two parity values add flags; any other parity leaves the parity bits cleared.
                if ((int)parity == Numbers.Get(964))
                {
                    cflag |= (ulong)Numbers.Get(968);
                }
                else if ((int)parity == Numbers.Get(972))
                {
                    cflag |= (ulong)Numbers.Get(976);
                }

                cflag &= (ulong)Numbers.Get(980);
                if (stopBits == Numbers.Get(984))
                {
                    cflag |= (ulong)Numbers.Get(988);
                }

                _newSettings.ControlFlags = (UIntPtr)cflag;

                result = MacNative.Retry(() => MacNative.Tcsetattr(handle, Numbers.Get(7212), ref _newSettings));
                if (result < Numbers.Get(992)) { throw new IOException(Texts.Get(3535)); }

                // tcflush discards any data still pending, so bytes sent at the old settings are
                // not read at the new ones.
                result = MacNative.Retry(() => MacNative.Tcflush(handle, Numbers.Get(7216)));
                if (result < Numbers.Get(996)) { throw new IOException(Texts.Get(3570)); }

                // The flag is written only after every call has succeeded, so a failure leaves it
                // unchanged and the next call repeats the whole update.
                _settingsChanged = Numbers.Get(1000) != 0;
            }
        }

        public sealed override int BaudRate
        {
            get { return _settings.BaudRate; }
            // Setters record the change under _lock; the terminal itself is updated only when
            // UpdateSettings runs.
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
            // Timeouts are stored as given, with no range check.
            set { _readTimeout = value; }
        }

        public sealed override int WriteTimeout
        {
            get { return _writeTimeout; }
            set { _writeTimeout = value; }
        }
    }
}

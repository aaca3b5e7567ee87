/*
 * Drives a serial port on macOS through POSIX calls. The constructor opens the device file, takes
 * exclusive access with TIOCEXCL, saves the original termios, makes a raw copy and applies the
 * current settings. The property setters only record a change under _lock. UpdateSettings turns
 * the pending settings into speed and control flags in _newTermios, writes them and flushes.
 * Dispose takes the handle out atomically, restores the saved termios, releases exclusive access
 * and closes. Each native call is a parameterless method on a small state object, so it can be
 * passed to Retry.
 */
namespace HidSharp
{
    using System;

    internal sealed partial class MacSerialStream : SerialStream 
    {
        internal MacSerialStream(MacSerialDevice device) : base(device) 
        {
            _lock = new object();
            _settings = SerialSettings.Default;
            // The initial value of the pending-change flag comes from a table constant, and
            // UpdateSettings at the end of the constructor reads it.
            _settingsChanged = ConstantTable.Get(1012) != 0;

            int result;
            OpenState state = new OpenState();
            state.Stream = this;
            state.Path = device.GetFileSystemName();
            state.Handle = MacNativeMethods.Retry(state.Open);
            // A handle below the table threshold means open failed. The errno value then picks the
            // exception: one specific error becomes an unauthorized-access exception naming the
            // path, and any other becomes an IO exception naming the error.
            if (state.Handle < ConstantTable.Get(1016)) 
            {
                MacNativeMethods.Error error = (MacNativeMethods.Error)System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                if ((int)error == ConstantTable.Get(1020))
                {
                    throw DeviceException.CreateUnauthorizedAccessException(device, string.Concat(StringTable.Get(3618), state.Path, StringTable.Get(3697)));
                }

                throw DeviceException.CreateIOException(device, string.Concat(StringTable.Get(2579), error.ToString(), StringTable.Get(2640)));
            }

            // Each failure undoes exactly the steps done so far. A lock failure only closes the
            // file. An attribute failure also releases exclusive access before closing.
            result = MacNativeMethods.Retry(state.Lock);
            if (result < ConstantTable.Get(1024)) 
            {
                MacNativeMethods.Retry(state.CloseAfterLockFailure);
                throw new System.IO.IOException(StringTable.Get(3700));
            }

            result = MacNativeMethods.Retry(state.GetAttributes);
            if (result < ConstantTable.Get(1028)) 
            {
                MacNativeMethods.Retry(state.Unlock);
                MacNativeMethods.Retry(state.Close);
                throw new System.IO.IOException(StringTable.Get(3783));
            }

            // _newTermios starts from the saved attributes and is then made raw, so later flag
            // edits build on raw mode while _oldTermios stays as read for Dispose to restore.
            _newTermios = _oldTermios;
            MacNativeMethods.Cfmakeraw(ref _newTermios);
            _handle = state.Handle;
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
        /// Interlocked.Exchange swaps in a table sentinel, so only one caller gets the real handle
        /// and later calls skip the native steps. HandleClosed runs only when this call did the
        /// closing. Exceptions are swallowed so that DisposeHelper.Finish always runs.
        /// </summary>
        protected override void Dispose(bool disposing) 
        {
            bool closed = (byte)ConstantTable.Get(768) != 0;
            try 
            {
                lock (_lock) 
                {
                    CloseState state = new CloseState();
                    state.Stream = this;
                    state.Handle = System.Threading.Interlocked.Exchange(ref _handle, ConstantTable.Get(772));
                    if (state.Handle >= ConstantTable.Get(776)) 
                    {
                        MacNativeMethods.Retry(state.RestoreAttributes);
                        MacNativeMethods.Retry(state.Unlock);
                        MacNativeMethods.Retry(state.Close);
                        closed = (byte)ConstantTable.Get(780) != 0;
                    }
                }
            }
            catch 
            {
            }

            if (closed) 
            {
                HandleClosed();
            }

            DisposeHelper.Finish(this, disposing);
        }

        /// <summary>
        /// Waits with tcdrain until queued output is sent. It works on a snapshot of the handle and
        /// does nothing when the handle is already below the validity threshold.
        /// </summary>
        public override void Flush() 
        {
            DrainState state = new DrainState();
            state.Handle = _handle;
            if (state.Handle >= ConstantTable.Get(784)) 
            {
                MacNativeMethods.Retry(state.Drain);
            }
        }

        /// <summary>
        /// A timeout below the threshold returns a fixed table value. Otherwise the remaining time
        /// is the deadline minus TickCount, capped by a table maximum, and a result below the
        /// threshold throws TimeoutException. For example, start 1000, timeout 500 and current tick
        /// 1200 give 300 before the cap is applied.
        /// </summary>
        private static int GetTimeout(int startTime, int timeout) 
        {
            int remaining;
            if (timeout < ConstantTable.Get(788)) 
            {
                remaining = ConstantTable.Get(792);
            }
            else 
            {
                remaining = Math.Min(ConstantTable.Get(796), startTime + timeout - Environment.TickCount);
                if (remaining < ConstantTable.Get(800)) 
                {
                    throw new System.TimeoutException(StringTable.Get(3260));
                }
            }

            return remaining;
        }

        /// <summary>
        /// Does nothing when the handle is invalid or no change is pending. The pending flag is
        /// cleared only after the speed, attribute and flush steps all succeed, so any failure
        /// leaves it set for the next call.
        /// </summary>
        private void UpdateSettings() 
        {
            lock (_lock) 
            {
                ApplyState state = new ApplyState();
                state.Stream = this;
                state.Handle = _handle;
                if (state.Handle >= ConstantTable.Get(944)) 
                {
                    if (_settingsChanged) 
                    {
                        // The settings are copied into locals while the lock is held, so all the
                        // flag edits below use one consistent set.
                        SpeedState speed = new SpeedState();
                        speed.Parent = state;
                        speed.BaudRate = _settings.BaudRate;
                        int dataBits = _settings.DataBits;
                        SerialParity parity = _settings.Parity;
                        int stopBits = _settings.StopBits;

                        int result = MacNativeMethods.Retry(speed.SetSpeed);
                        if (result < ConstantTable.Get(948)) 
                        {
                            throw new System.IO.IOException(StringTable.Get(3515));
                        }

                        // Each field is handled the same way: one table mask clears its bits, then
                        // the chosen bits are ORed in. For data bits, one value selects one
                        // pattern and every other value selects another. Parity adds bits only for
                        // two specific values and leaves them cleared otherwise. Stop bits add a
                        // bit only for one value.
                        ulong flags = (ulong)_newTermios.ControlFlags;
                        flags &= (ulong)ConstantTable.Get(952);
                        if (dataBits == ConstantTable.Get(956)) 
                        {
                            flags |= (ulong)ConstantTable.Get(960);
                        }
                        else 
                        {
                            flags |= (ulong)ConstantTable.Get(964);
                        }

                        flags &= (ulong)ConstantTable.Get(968);
                        if ((int)parity == ConstantTable.Get(972)) 
                        {
                            flags |= (ulong)ConstantTable.Get(976);
                        }
                        else if ((int)parity == ConstantTable.Get(980)) 
                        {
                            flags |= (ulong)ConstantTable.Get(984);
                        }

                        flags &= (ulong)ConstantTable.Get(988);
                        if (stopBits == ConstantTable.Get(992)) 
                        {
                            flags |= (ulong)ConstantTable.Get(996);
                        }

                        // This updates only the in-memory termios. The tcsetattr call below
                        // applies it to the port.
                        _newTermios.ControlFlags = (System.UIntPtr)flags;

                        result = MacNativeMethods.Retry(state.SetAttributes);
                        if (result < ConstantTable.Get(1000)) 
                        {
                            throw new System.IO.IOException(StringTable.Get(3552));
                        }

                        // After the new attributes are applied, tcflush discards data queued under
                        // the old settings, using a table selector.
                        result = MacNativeMethods.Retry(state.Flush);
                        if (result < ConstantTable.Get(1004)) 
                        {
                            throw new System.IO.IOException(StringTable.Get(3587));
                        }

                        _settingsChanged = ConstantTable.Get(1008) != 0;
                    }
                }
            }
        }

        /// <summary>
        /// The setters pass the value, the lock and the change flag to the shared settings helper
        /// instead of touching the port directly.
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
        /// Both timeouts are stored as given, with no range check here.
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

        private sealed partial class OpenState
        {
            /// <summary>
            /// Open, Lock, GetAttributes, Unlock and Close take no arguments and read Path and
            /// Handle from this object, so each can be passed to Retry directly. GetAttributes
            /// writes straight into the stream's _oldTermios.
            /// </summary>
            public int Open() 
            {
                return MacNativeMethods.Open(Path, (MacNativeMethods.OpenFlags)ConstantTable.Get(7288));
            }

            public int Lock() 
            {
                return MacNativeMethods.Ioctl(Handle, MacNativeMethods.TIOCEXCL);
            }

            public int CloseAfterLockFailure() 
            {
                return MacNativeMethods.Close(Handle);
            }

            public int GetAttributes() 
            {
                return MacNativeMethods.Tcgetattr(Handle, out Stream._oldTermios);
            }

            public int Unlock() 
            {
                return MacNativeMethods.Ioctl(Handle, MacNativeMethods.TIOCNXCL);
            }

            public int Close() 
            {
                return MacNativeMethods.Close(Handle);
            }
        }

        private sealed partial class CloseState
        {
            public int RestoreAttributes() 
            {
                // Writes back the termios saved at open time, using a table-selected action.
                return MacNativeMethods.Tcsetattr(Handle, ConstantTable.Get(7292), ref Stream._oldTermios);
            }

            public int Unlock() 
            {
                return MacNativeMethods.Ioctl(Handle, MacNativeMethods.TIOCNXCL);
            }

            public int Close() 
            {
                return MacNativeMethods.Close(Handle);
            }
        }

        private sealed partial class DrainState
        {
            public int Drain() 
            {
                return MacNativeMethods.Tcdrain(Handle);
            }
        }

        private sealed partial class ReadState
        {
            public System.IntPtr Read() 
            {
                // The checked conversion throws OverflowException for a negative Count instead of
                // passing a huge length to read.
                return MacNativeMethods.Read(Handle, Buffer, (System.UIntPtr)checked((ulong)Count));
            }
        }

        private sealed partial class WriteState
        {
            public System.IntPtr Write() 
            {
                // Same checked conversion as Read, so a negative Count throws before write is
                // called.
                return MacNativeMethods.Write(Handle, Buffer, (System.UIntPtr)checked((ulong)Count));
            }
        }

        private sealed partial class ApplyState
        {
            public int SetAttributes() 
            {
                return MacNativeMethods.Tcsetattr(Handle, ConstantTable.Get(7296), ref Stream._newTermios);
            }

            public int Flush() 
            {
                return MacNativeMethods.Tcflush(Handle, ConstantTable.Get(7300));
            }
        }

        private sealed partial class SpeedState
        {
            public int SetSpeed() 
            {
                // The baud rate passed to cfsetspeed is raised to at least a table minimum.
                return MacNativeMethods.Cfsetspeed(ref Parent.Stream._newTermios, (System.UIntPtr)(ulong)Math.Max(ConstantTable.Get(7304), BaudRate));
            }
        }
    }
}

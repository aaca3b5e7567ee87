/*
 * Drives a terminal-style device through termios. The constructor opens the path, calls JGR.XX
 * with JGR.ae and reads the current termios into _originalSettings. It then derives _rawSettings
 * and calls MX and UpdateSettings, undoing each completed step when a later one fails. Baud rate,
 * data bits, parity and stop bits live in _settings, and UpdateSettings writes any flagged change
 * to the device. Dispose takes the handle atomically and restores _originalSettings before tearing
 * the handle down.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace HidSharp.Platform.MacOS
{
    sealed class LLR : HGR
    {
        object _lock;
        DGR _settings;
        bool _settingsChanged;
        JGR.termios _originalSettings;
        JGR.termios _rawSettings;
        int _handle;
        int _readTimeout;
        int _writeTimeout;

        internal LLR(YZR s) : base(s)
        {
            _lock = new object();
            _settings = DGR.cx;
            // This starting flag decides whether the constructor's first UpdateSettings call
            // writes termios.
            _settingsChanged = LMR.FX(1012) != 0;

            string path = s.OX();
            int handle = JGR.FX(() => JGR.FX(path, (JGR.LPR)LMR.FX(7252)));
            if (handle < LMR.FX(1016))
            {
                JGR.GPR error = (JGR.GPR)Marshal.GetLastWin32Error();
                // One specific errno value gets its own MYR.afq exception; any other failure
                // reports the error name through MYR.FX.
                if ((int)error == LMR.FX(1020))
                    throw MYR.afq((PGR)s, string.Concat(GMR.FX(3618), path, GMR.FX(3697)));

                throw MYR.FX((PGR)s, string.Concat(GMR.FX(2579), error.ToString(), GMR.FX(2640)));
            }

            int result = JGR.FX(() => JGR.XX(handle, JGR.ae));
            if (result < LMR.FX(1024))
            {
                JGR.FX(() => JGR.PX(handle));
                throw new IOException(GMR.FX(3700));
            }

            result = JGR.FX(() => JGR.FX(handle, out _originalSettings));
            if (result < LMR.FX(1028))
            {
                // Both completed steps are undone in reverse order: JGR.XX with JGR.af, then
                // JGR.PX.
                JGR.FX(() => JGR.XX(handle, JGR.af));
                JGR.FX(() => JGR.PX(handle));
                throw new IOException(GMR.FX(3783));
            }

            // _rawSettings starts from the settings just read and is changed by JGR.FX(ref ...),
            // while _originalSettings stays as read so Dispose can restore it.
            _rawSettings = _originalSettings;
            JGR.FX(ref _rawSettings);
            // _handle is set before MX and UpdateSettings run, so the Close in the catch path
            // finds a handle to tear down.
            _handle = handle;
            try
            {
                MX();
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
            bool wasOpen = LMR.FX(768) != 0;

            try
            {
                lock (_lock)
                {
                    // Exchanging in the sentinel lets only one caller get the real handle. A
                    // repeated or concurrent Dispose then skips teardown, and a later Flush or
                    // UpdateSettings sees an invalid handle.
                    int handle = Interlocked.Exchange(ref _handle, LMR.FX(772));
                    if (handle >= LMR.FX(776))
                    {
                        JGR.FX(() => JGR.FX(handle, LMR.FX(7256), ref _originalSettings));
                        JGR.FX(() => JGR.XX(handle, JGR.af));
                        JGR.FX(() => JGR.PX(handle));
                        wasOpen = LMR.FX(780) != 0;
                    }
                }
            }
            catch { }

            // JX runs only when this call actually took a valid handle.
            if (wasOpen)
                JX();

            DMR.FX(this, disposing);
        }

        public override void Flush()
        {
            // The handle is read once into a local, so the check and the call use the same value
            // even if Dispose swaps it in between.
            int handle = _handle;

            if (handle >= LMR.FX(784))
                JGR.FX(() => JGR.GX(handle));
        }

        static int GetTimeout(int startTime, int timeout)
        {
            int remaining;

            if (timeout < LMR.FX(788))
                remaining = LMR.FX(792);
            else
            {
                remaining = Math.Min(LMR.FX(796), startTime + timeout - Environment.TickCount);
                if (remaining < LMR.FX(800))
                    throw new TimeoutException(GMR.FX(3260));
            }

            return remaining;
        }

        void UpdateSettings()
        {
            lock (_lock)
            {
                int handle = _handle;
                if (handle >= LMR.FX(944))
                {
                    if (_settingsChanged)
                    {
                        int baudRate = _settings.cy;
                        int dataBits = _settings.cz;
                        VHR parity = _settings.da;
                        int stopBits = _settings.db;

                        // The baud rate is raised to at least LMR.FX(7268) before it is put into
                        // _rawSettings.
                        int result = JGR.FX(() => JGR.FX(ref _rawSettings, (UIntPtr)(ulong)Math.Max(LMR.FX(7268), baudRate)));
                        if (result < LMR.FX(948))
                            throw new IOException(GMR.FX(3515));

                        ulong controlFlags = (ulong)_rawSettings.CX;
                        // Each field follows the same pattern: mask its bits out of the control
                        // flags, then OR in the bits for the requested value. A parity value that
                        // matches neither case leaves only the mask applied.
                        controlFlags &= (ulong)LMR.FX(952);
                        if (dataBits == LMR.FX(956))
                            controlFlags |= (ulong)LMR.FX(960);
                        else
                            controlFlags |= (ulong)LMR.FX(964);

                        controlFlags &= (ulong)LMR.FX(968);
                        if ((int)parity == LMR.FX(972))
                            controlFlags |= (ulong)LMR.FX(976);
                        else if ((int)parity == LMR.FX(980))
                            controlFlags |= (ulong)LMR.FX(984);

                        controlFlags &= (ulong)LMR.FX(988);
                        if (stopBits == LMR.FX(992))
                            controlFlags |= (ulong)LMR.FX(996);

                        _rawSettings.CX = (UIntPtr)controlFlags;

                        // The updated termios is written with the LMR.FX(7260) option, then JGR.XX
                        // is called with LMR.FX(7264). If either fails, the method throws with
                        // _settingsChanged still set.
                        result = JGR.FX(() => JGR.FX(handle, LMR.FX(7260), ref _rawSettings));
                        if (result < LMR.FX(1000))
                            throw new IOException(GMR.FX(3552));

                        result = JGR.FX(() => JGR.XX(handle, LMR.FX(7264)));
                        if (result < LMR.FX(1004))
                            throw new IOException(GMR.FX(3587));

                        // The flag is cleared only after every step has succeeded, so a failed
                        // update is tried again on the next call.
                        _settingsChanged = LMR.FX(1008) != 0;
                    }
                }
            }
        }

        public sealed override int FX
        {
            get => _settings.cy;
            // Setters pass the value, _lock and _settingsChanged (by reference) to _settings; the
            // device itself changes only when UpdateSettings runs.
            set => _settings.FX(value, _lock, ref _settingsChanged);
        }

        public sealed override int XX
        {
            get => _settings.cz;
            set => _settings.XX(value, _lock, ref _settingsChanged);
        }

        public sealed override VHR CX
        {
            get => _settings.da;
            set => _settings.FX(value, _lock, ref _settingsChanged);
        }

        public sealed override int OX
        {
            get => _settings.db;
            set => _settings.CX(value, _lock, ref _settingsChanged);
        }

        public sealed override int ReadTimeout
        {
            get => _readTimeout;
            set => _readTimeout = value;
        }

        public sealed override int WriteTimeout
        {
            get => _writeTimeout;
            set => _writeTimeout = value;
        }
    }
}

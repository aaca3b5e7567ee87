/*
 * Opens a device path as a TGR stream whose settings properties are backed by _settings under
 * _lock. MX checks the open result and calls SHR.XX with a timeouts value; on success it stores
 * the handle and calls the base MX. Dispose passes the handle created in the constructor to SHR.GX
 * before EX and DMR.FX, and PX hands both handles to SHR.FX by reference.
 */
using System;
using System.Runtime.InteropServices;

namespace HidSharp.Platform.Windows
{
    sealed class MGR : TGR
    {
        object _lock;
        nint _closeEventHandle;
        nint _handle;
        DGR _settings;
        bool _settingsChanged;
        int _readTimeout;
        int _writeTimeout;

        internal MGR(ZZR s) : base(s)
        {
            _lock = new object();
            _closeEventHandle = SHR.XX();
        }

        internal void MX(string s)
        {
            nint handle = SHR.FX(s, (SHR.DQR)(uint)LMR.FX(540), (SHR.QQR)(uint)LMR.FX(544));
            if (handle == (IntPtr)LMR.FX(548))
            {
                // The HRESULT is read right away, before any other native call can replace the
                // last error.
                int openError = Marshal.GetHRForLastWin32Error();
                throw MYR.FX((PGR)Device, string.Concat(GMR.FX(2579), s, GMR.FX(2640)), openError);
            }

            SHR.XWR timeouts = new SHR.XWR() { FX = (uint)LMR.FX(552), CX = (uint)LMR.FX(556), XX = (uint)LMR.FX(560) };

            if (!SHR.XX(handle, out timeouts))
            {
                // The error is captured before SHR.RX runs on the handle. The handle is not yet in
                // _handle, so PX would not reach it.
                int timeoutError = Marshal.GetHRForLastWin32Error();
                SHR.RX(handle);
                throw MYR.FX((PGR)Device, GMR.FX(2645), timeoutError);
            }

            _handle = handle;
            base.MX();
        }

        ~MGR()
        {
            Close(); // Can't close break pending from within Dispose(), because we might be using the underlying object.
            SHR.RX(_closeEventHandle);
        }

        protected override void Dispose(bool disposing)
        {
            if (!aew())
                return;

            SHR.GX(_closeEventHandle);
            EX();
            DMR.FX(this, disposing);
        }

        internal override void PX()
        {
            SHR.FX(ref _handle);
            SHR.FX(ref _closeEventHandle);
        }

        public override void Flush()
        {
            // aey and EX bracket the SHR.BX call, and the finally runs EX even when SHR.BX throws.
            aey();

            try
            {
                SHR.BX(_handle);
            }
            finally { EX(); }
        }

        static void InitializeControlBlock(ref SHR.FWR controlBlock)
        {
            controlBlock.XX = (uint)LMR.FX(596);
            controlBlock.FX = LMR.FX(600) != 0;
        }

        public sealed override int FX
        {
            get => _settings.cy;
            // Setters pass the value, _lock and _settingsChanged (by reference) to _settings.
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

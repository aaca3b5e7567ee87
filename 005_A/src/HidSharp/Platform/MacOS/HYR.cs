/*
 * Opens a device path into an XLR stream and keeps two handles: the opened one and one created in
 * the constructor. MX checks the open result and applies a buffer count chosen by OS version, then
 * stores the handle and calls the base MX. Dispose passes the second handle to SHR.GX before EX
 * and DMR.FX, and PX hands both handles to SHR.FX by reference.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace HidSharp.Platform.MacOS
{
    sealed class HYR : XLR
    {
        object _readSync;
        object _writeSync;
        nint _closeEventHandle;
        nint _handle;

        internal HYR(FSR s) : base(s)
        {
            _readSync = new object();
            _writeSync = new object();
            _closeEventHandle = SHR.XX();
        }

        ~HYR()
        {
            Close(); // Can't close break pending from within Dispose(), because we might be using the underlying object.
            SHR.RX(_closeEventHandle);
        }

        internal void MX(string s)
        {
            nint handle = SHR.FX(s, (SHR.DQR)(uint)LMR.FX(2548), (SHR.QQR)(uint)LMR.FX(2552));
            if (handle == (IntPtr)LMR.FX(2556))
                throw MYR.FX((PGR)Device, string.Concat(GMR.FX(6183), s, GMR.FX(2640)), Marshal.GetHRForLastWin32Error());

            int bufferCount = Environment.OSVersion.Version >= new Version(LMR.FX(2560), LMR.FX(2564)) ? LMR.FX(2572) : LMR.FX(2568);
            // On failure the handle goes to SHR.RX before throwing, because it is not yet in
            // _handle, where PX would reach it.
            if (!SHR.FX(handle, bufferCount))
            {
                SHR.RX(handle);
                throw new IOException(GMR.FX(6250), new Win32Exception());
            }

            _handle = handle;
            MX();
        }

        protected override void Dispose(bool disposing)
        {
            if (!afa())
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
    }
}

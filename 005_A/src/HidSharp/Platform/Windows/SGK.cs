/*
 * Opens a Windows HID device handle for a stream, sets a buffer count chosen by OS version, and
 * keeps the handle in ii. A second handle, ij, is made in the constructor; Dispose and the
 * finalizer release it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace HidSharp.Platform.Windows
{
    sealed partial class SGK : VWK
    {
        internal SGK(GPK device) : base(device)
        { IW = new object(); WW = new object(); ij = MMK.WW(); }

        ~SGK() { Close(); MMK.KW(ij); }

        internal void XW(string path)
        {
            var handle = MMK.IW(path, (MMK.BFK)(uint)TUK.IW(2424), (MMK.LFK)(uint)TUK.IW(2428));
            if (handle == new IntPtr(TUK.IW(2432)))
            { throw WKK.IW(get_XW(), PUK.IW(5735) + path + PUK.IW(2249), Marshal.GetHRForLastWin32Error()); }

            int bufferCount = Environment.OSVersion.Version >= new Version(TUK.IW(2436), TUK.IW(2440))
                ? TUK.IW(2448) : TUK.IW(2444);
            // If setting the buffer count fails, the handle is closed before throwing since ii
            // does not hold it yet.
            if (!MMK.IW(handle, bufferCount))
            { MMK.KW(handle); throw new IOException(PUK.IW(5802), new Win32Exception()); }

            ii = handle; XW();
        }

        protected override void Dispose(bool disposing)
        {
            if (!adl()) { return; }

            MMK.FW(ij);

            QW(); NUK.IW(this, disposing);
        }

        internal override void TW()
        {
            MMK.IW(ref ii);
            MMK.IW(ref ij);
        }
    }
}

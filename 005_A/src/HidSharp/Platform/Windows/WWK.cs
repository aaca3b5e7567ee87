/*
 * Opens and configures a Windows serial port handle kept in cw. WW is a second handle made in the
 * constructor and released by TW and the finalizer. Line settings live in cx, marked by cy and
 * guarded by the IW lock.
 */
using System;
using System.Runtime.InteropServices;

namespace HidSharp.Platform.Windows
{
    sealed partial class WWK : IWK
    {
        internal WWK(YCK device) : base(device) { IW = new object(); WW = MMK.WW(); }

        internal void XW(string path)
        {
            var handle = MMK.IW(path, (MMK.BFK)(uint)TUK.IW(468), (MMK.LFK)(uint)TUK.IW(472));
            if (handle == new IntPtr(TUK.IW(476)))
                { int hr = Marshal.GetHRForLastWin32Error(); throw WKK.IW(get_XW(), PUK.IW(2188) + path + PUK.IW(2249), hr); }

            var timeouts = new MMK.CDK();
            timeouts.IW = (uint)TUK.IW(480);
            timeouts.CW = (uint)TUK.IW(484);
            timeouts.WW = (uint)TUK.IW(488);
            // The HRESULT is read before closing the handle so the close cannot replace the last
            // error.
            if (!MMK.WW(handle, out timeouts))
                { int hr = Marshal.GetHRForLastWin32Error(); MMK.KW(handle); throw WKK.IW(get_XW(), PUK.IW(2254), hr); }

            cw = handle; base.XW();
        }
        ~WWK() { Close(); MMK.KW(WW); }

        protected override void Dispose(bool disposing)
        {
            if (!adh()) { return; }

            MMK.FW(WW);

            QW();
            NUK.IW(this, disposing);
        }

        internal override void TW()
        {
            MMK.IW(ref cw);
            MMK.IW(ref WW);
        }

        /// <summary>
        /// QW sits in finally so it always follows adj, even when the flush call throws.
        /// </summary>
        public override void Flush()
        {
            adj();

            try
            {
                MMK.TW(cw);
            }
            finally { QW(); }
        }

        static void XW(ref MMK.WDK state)
        {
            state.WW = (uint)TUK.IW(524);
            state.set_IW(TUK.IW(528) != 0);
        }

        /// <summary>
        /// Setters pass the IW lock and cy by reference to cx, which keeps the values.
        /// </summary>
        public sealed override int get_IW() { return cx.ck; }
        public sealed override void set_IW(int value) { cx.IW(value, IW, ref cy); }
        public sealed override int get_WW() { return cx.cl; }
        public sealed override void set_WW(int value) { cx.WW(value, IW, ref cy); }
        public sealed override NMK CW { get { return cx.cm; } set { cx.IW(value, IW, ref cy); } }
        public sealed override int GW { get { return cx.cn; } set { cx.CW(value, IW, ref cy); } }

        public sealed override int ReadTimeout { get { return cz; } set { cz = value; } }
        public sealed override int WriteTimeout { get { return da; } set { da = value; } }
    }
}

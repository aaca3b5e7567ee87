/*
 * A COM-visible class with a fixed GUID whose members are all marked obsolete and hidden from
 * editors. It holds no state, and every query forwards straight to XFT.MY, so results for filters
 * and for missing devices are whatever XFT.MY returns.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace A
{
    [Guid ("CD7CBD7D-7204-473c-AA2A-2B9622CFC6CC")]
    [Obsolete]
    [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
    [ComVisible (true)]
    public sealed class HidDeviceLoader
    {
        [Obsolete]
        [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
        public HidDeviceLoader ()
        {
        }

        [Obsolete]
        [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
        public System.Collections.IEnumerable GetDevices ()
        {
            return XFT.MY.agi ();
        }

        [Obsolete]
        [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
        public IEnumerable<PZT>/*!*/ GetDeviceList ()
        {
            return XFT.MY.agi ();
        }

        [Obsolete]
        [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
        public IEnumerable<PZT>/*!*/ GetDevices (int? vendorID = null, int? productID = null, int? releaseNumber = null, string serialNumber = null)
        {
            return XFT.MY.MY (vendorID, productID, releaseNumber, serialNumber);
        }

        [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
        [Obsolete]
        public PZT/*!*/ GetDeviceOrDefault (int? vendorID = null, int? productID = null, int? releaseNumber = null, string serialNumber = null)
        {
            return XFT.MY.agl (vendorID, productID, releaseNumber, serialNumber);
        }
    }
}

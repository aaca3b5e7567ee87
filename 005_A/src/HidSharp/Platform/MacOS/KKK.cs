/*
 * Builds a macOS device description from an IO service. It reads the service's properties,
 * requires vendor, product and version numbers, and collects three lengths, three strings and a
 * descriptor. It then walks the device's elements to learn which report kinds exist and whether iq
 * is set. A null result means the service is skipped. The getters serve these cached fields, and
 * WW opens a PCK stream on the stored service.
 */
using System;

namespace HidSharp.Platform.MacOS
{
    sealed partial class KKK : YIK
    {
        KKK() { }

        internal static KKK GC(UIK.PIK service)
        {
            var device = new KKK { it = service };

            // A failed property read, a missing vendor, product or version, or all three lengths
            // equal to zero each end in null rather than an exception.
            var properties = UIK.IW(UIK.IW(TUK.IW(2536), ref service));
            if (!properties.get_WW()) { return null; }

            using (properties)
            {
                int? vendorID, productID, version;
                vendorID = UIK.IW(UIK.MIK.WW(properties), UIK.ai);
                productID = UIK.IW(UIK.MIK.WW(properties), UIK.aj);
                version = UIK.IW(UIK.MIK.WW(properties), UIK.ak);
                if (!(vendorID != null && productID != null && version != null)) { return null; }
                device.il = vendorID.Value; device.im = productID.Value; device.io = version.Value;
                device.ip = UIK.IW(UIK.MIK.WW(properties), UIK.ap) ?? TUK.IW(2540);
                device.KW = UIK.IW(UIK.MIK.WW(properties), UIK.aq) ?? TUK.IW(2544);
                device.PW = UIK.IW(UIK.MIK.WW(properties), UIK.UW) ?? TUK.IW(2548);
                device.IW = UIK.acr(UIK.MIK.WW(properties), UIK.al); device.ik = UIK.acr(UIK.MIK.WW(properties), UIK.am);
                device.CW = UIK.acr(UIK.MIK.WW(properties), UIK.an); device.ir = UIK.acs(UIK.MIK.WW(properties), UIK.OW);
                if (device.ip == 0 && device.KW == 0 && device.PW == 0) { return null; }

                device.iq = TUK.IW(2552) != 0;
                bool hasInput = (TUK.IW(2556) != 0), hasOutput = (TUK.IW(2560) != 0), hasFeature = (TUK.IW(2564) != 0);
                // Each element's type is sorted: four consecutive type values from one base count
                // as input, and two single values mark output and feature. Any element with a
                // nonzero acl sets iq.
                using (var hidDevice = UIK.IW(UIK.IW(IntPtr.Zero, UIK.MIK.WW(properties)))) { if (!hidDevice.get_WW()) { return null; }
                using (var elements = UIK.IW(UIK.IW(UIK.NIK.WW(hidDevice), IntPtr.Zero, (UIK.WIK)TUK.IW(2568))))
                {
                    if (!elements.get_WW()) { return null; }
                    int elementCount = (int)UIK.abz(UIK.NIK.WW(elements));
                    for (int index = TUK.IW(2572); index < elementCount; index += TUK.IW(2604))
                    {
                        var element = UIK.CW(UIK.NIK.WW(elements), (IntPtr)index);
                        if (element == IntPtr.Zero) { continue; }
                        var elementType = UIK.acc(element);
                        int typeValue = (int)elementType;
                        int inputOffset = typeValue - TUK.IW(2576);
                        if (inputOffset >= 0 && inputOffset <= 3) { hasInput = (TUK.IW(2588) != 0); }
                        else if (typeValue == TUK.IW(2580)) { hasOutput = (TUK.IW(2592) != 0); }
                        else if (typeValue == TUK.IW(2584)) { hasFeature = (TUK.IW(2596) != 0); }
                        if (UIK.acl(element) != 0) { device.iq = TUK.IW(2600) != 0; }
                    }
                } }
                // Without iq, each nonzero length is raised by a fixed amount, and a zero length
                // stays zero.
                if (!device.iq)
                {
                    if (device.ip != 0) { device.ip += TUK.IW(2608); }
                    if (device.KW != 0) { device.KW += TUK.IW(2612); }
                    if (device.PW != 0) { device.PW += TUK.IW(2616); }
                }

                // A kind with no matching element gets a fixed length, whatever the properties
                // said.
                if (!hasInput) { device.ip = TUK.IW(2620); }
                if (!hasOutput) { device.KW = TUK.IW(2624); }
                if (!hasFeature) { device.PW = TUK.IW(2628); }
            }

            return device;
        }

        protected override ZIK WW(OGK config)
        {
            var stream = new PCK(this);
            // The stream is closed if opening fails, so no half-opened stream is returned.
            try { stream.XW(it); return stream; } catch { stream.Close(); throw; }
        }

        public override int DW() { return ip; }
        public override int MW() { return KW; }
        public override int NW() { return PW; }
        /// <summary>
        /// The string getters throw through WKK when the property was absent instead of returning
        /// null.
        /// </summary>
        public override string VW() { if (IW == null) { throw WKK.IW(this, PUK.IW(823)); } return IW; }
        public override string FW() { if (ik == null) { throw WKK.IW(this, PUK.IW(866)); } return ik; }
        public override string JW() { if (CW == null) { throw WKK.IW(this, PUK.IW(899)); } return CW; }
        public override string GW() { throw new NotSupportedException(); }
        /// <summary>
        /// The descriptor is cloned so callers cannot change the cached copy.
        /// </summary>
        public override byte[] UW() { var descriptor = ir; if (descriptor == null) { throw new NotSupportedException(PUK.IW(6051)); } return (byte[])descriptor.Clone(); }

        /// <summary>
        /// When the base check rejects the guid, it is compared against FKK.get_WW().
        /// </summary>
        public override bool TW(Guid guid) { if (!base.TW(guid)) { return guid == FKK.get_WW(); } return TUK.IW(2632) != 0; }

        public override string get_KW() { return it.ToString(); }
        public override int LW { get { return il; } }
        public override int YW { get { return im; } }
        public override int EW { get { return io; } }

        internal bool get_GC() { return iq; }
    }
}

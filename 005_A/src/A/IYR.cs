/*
 * Builds a device-description object from a handle by reading its property set, and turns that
 * handle into an open stream on request. OC reads three required numbers, three lengths and three
 * optional strings, and a byte array. It then walks the property set's elements to decide which
 * kinds are present and to adjust or replace the lengths. It returns null on any failed read. The
 * stored fields are then only read back by the getters, and XX passes the stored handle to a new
 * ALR.
 */
#region

using System;

#endregion

namespace A
{
    sealed partial class IYR : GGR
    {
        private IYR()
        {
        }

        #region Opening and Closing

        /// <summary>
        /// Returns null, not an exception, when the properties or element arrays are invalid, any
        /// of the three required numbers is missing, or all three lengths are zero.
        /// </summary>
        internal static IYR OC(JGR.KPR s)
        {
            var deviceInfo = new IYR() {jq = s};

            var properties = JGR.FX(JGR.FX(LMR.FX(2660), ref s));
            if (!properties.get_XX())
                return null;

            // The using and the two finally blocks release each handle even when a check inside
            // returns null early.
            using (properties)
            {
                var vendorId = JGR.FX(JGR.CGR.XX(properties), JGR.ak);
                var productId = JGR.FX(JGR.CGR.XX(properties), JGR.al);
                var versionNumber = JGR.FX(JGR.CGR.XX(properties), JGR.am);

                // All three required values must be present; one missing value rejects the whole
                // handle.
                if (!vendorId.HasValue || !productId.HasValue || !versionNumber.HasValue)
                    return null;

                deviceInfo.jk = vendorId.Value;
                deviceInfo.jl = productId.Value;
                deviceInfo.jm = versionNumber.Value;
                // Each length falls back to its own default through ?? when the property is
                // absent.
                deviceInfo.jn = JGR.FX(JGR.CGR.XX(properties), JGR.ar) ?? LMR.FX(2664);
                deviceInfo.RX = JGR.FX(JGR.CGR.XX(properties), JGR.at) ?? LMR.FX(2668);
                deviceInfo.JX = JGR.FX(JGR.CGR.XX(properties), JGR.SX) ?? LMR.FX(2672);
                deviceInfo.FX = JGR.aeh(JGR.CGR.XX(properties), JGR.an);
                deviceInfo.jj = JGR.aeh(JGR.CGR.XX(properties), JGR.ao);
                deviceInfo.CX = JGR.aeh(JGR.CGR.XX(properties), JGR.ap);
                deviceInfo.jp = JGR.aei(JGR.CGR.XX(properties), JGR.VX);

                // This check runs before the element scan, so the later adjustments and overrides
                // cannot rescue a handle whose three lengths are all zero.
                if (deviceInfo.jn == 0 && deviceInfo.RX == 0 && deviceInfo.JX == 0)
                    return null;

                deviceInfo.jo = LMR.FX(2676) != 0;

                bool hasInput = (byte)LMR.FX(2680) != 0;
                bool hasOutput = (byte)LMR.FX(2684) != 0;
                bool hasFeature = (byte)LMR.FX(2688) != 0;

                var elementArray = JGR.FX(JGR.FX(IntPtr.Zero, JGR.CGR.XX(properties)));
                try
                {
                    if (!elementArray.get_XX())
                        return null;

                    var elements = JGR.FX(JGR.FX(JGR.OGR.XX(elementArray), IntPtr.Zero, (JGR.WPR)LMR.FX(2692)));
                    try
                    {
                        if (!elements.get_XX())
                            return null;

                        var count = (int)(IntPtr)JGR.adp(JGR.OGR.XX(elements));
                        // The element count comes from JGR.adp cast through IntPtr to int; null
                        // entries are skipped instead of ending the loop.
                        for (int i = LMR.FX(2696); i < count; i += LMR.FX(2728))
                        {
                            var element = JGR.CX(JGR.OGR.XX(elements), (IntPtr)i);
                            if (element == IntPtr.Zero)
                                continue;

                            var elementType = JGR.ads(element);

                            // Four consecutive element types count as input: with base b, a type
                            // of b+2 gives offset 2, inside 0..3, while b+4 gives 4 and falls to
                            // the other checks.
                            int inputOffset = (int)elementType - LMR.FX(2700);
                            if (inputOffset >= 0 && inputOffset <= 3)
                                hasInput = (byte)LMR.FX(2712) != 0;
                            else if ((int)elementType == LMR.FX(2704))
                                hasOutput = (byte)LMR.FX(2716) != 0;
                            else if ((int)elementType == LMR.FX(2708))
                                hasFeature = (byte)LMR.FX(2720) != 0;

                            // Any single element with a nonzero JGR.aeb reassigns jo, so the flag
                            // reflects the whole set, not the last element.
                            if (JGR.aeb(element) != 0u)
                                deviceInfo.jo = LMR.FX(2724) != 0;
                        }
                    }
                    finally
                    {
                        elements.Dispose();
                    }
                }
                finally
                {
                    elementArray.Dispose();
                }

                // The increments apply only to nonzero lengths, so a zero length stays zero here.
                if (!deviceInfo.jo)
                {
                    if (deviceInfo.jn != 0)
                        deviceInfo.jn += LMR.FX(2732);
                    if (deviceInfo.RX != 0)
                        deviceInfo.RX += LMR.FX(2736);
                    if (deviceInfo.JX != 0)
                        deviceInfo.JX += LMR.FX(2740);
                }

                // These run after the increments, so a kind with no matching element ends up with
                // its fixed value whatever the adjustment did.
                if (!hasInput)
                    deviceInfo.jn = LMR.FX(2744);
                if (!hasOutput)
                    deviceInfo.RX = LMR.FX(2748);
                if (!hasFeature)
                    deviceInfo.JX = LMR.FX(2752);
            }

            return deviceInfo;
        }

        #endregion
        #region Stream Open

        /// <summary>
        /// If MX throws, the half-opened stream is closed before rethrowing, so callers never
        /// receive it.
        /// </summary>
        protected override WGR XX(GYR s)
        {
            var stream = new ALR(this);
            try
            {
                stream.MX(jq);
                return stream;
            }
            catch
            {
                stream.Close();
                throw;
            }
        }

        #endregion
        #region Get Info

        public override int ZX() => jn;
        public override int YX() => RX;
        public override int UX() => JX;

        public override string BX(NTR s)
        {
            // These three getters throw through MYR.FX when OC found no string for that slot.
            if (FX == null)
                throw MYR.FX(this, GMR.FX(1110));

            return FX;
        }

        public override string PX(NTR s)
        {
            if (jj == null)
                throw MYR.FX(this, GMR.FX(1153));

            return jj;
        }

        public override string GX(NTR s)
        {
            if (CX == null)
                throw MYR.FX(this, GMR.FX(1186));

            return CX;
        }

        public override string OX()
        {
            // Always throws.
            throw new NotSupportedException();
        }

        public override byte[] SX()
        {
            var reportDescriptor = jp;

            // jp is null when JGR.aei gave nothing during OC.
            if (reportDescriptor == null)
                throw new NotSupportedException(GMR.FX(6499));

            // We must clone here due to same-managed-reference problem.
            return (byte[])reportDescriptor.Clone();
        }

        public override bool LX(Guid s)
        {
            // When the base check fails, only a match with CUR.get_XX() is accepted; otherwise the
            // result comes from LMR.FX(2756).
            if (!base.LX(s))
                return s == CUR.get_XX();

            return LMR.FX(2756) != 0;
        }

        public override string get_RX()
        {
            return jq.ToString();
        }

        #endregion

        /// <summary>
        /// HX, QX and NX return the three required values that OC checked for presence.
        /// </summary>
        public override int HX
        {
            get
            {
                return jk;
            }
        }

        public override int QX
        {
            get
            {
                return jl;
            }
        }

        public override int NX
        {
            get
            {
                return jm;
            }
        }

        internal bool get_OC() => jo;
    }
}

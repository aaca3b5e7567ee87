/*
 * Packs several 4-bit fields into one uint, one nibble per MJP kind at bit offset kind × 4. The
 * System nibble, read unsigned as GWV, decides which unit each exponent refers to. The other
 * nibbles are signed exponents stored as two's-complement values from -8 to 7. Equality and
 * hashing compare only the raw uint.
 */
using System;

namespace A
{
    /// <summary>
    /// Value type: setters change only the copy they are called on.
    /// </summary>
    public struct RGV : IEquatable<RGV>
    {
        private uint rawValue;
        public uint GE
        {
            get
            {
                return this.rawValue;
            }
            set
            {
                this.rawValue = value;
            }
        }
        public GWV UE
        {
            get
            {
                // System is read as an unsigned nibble, unlike the exponent properties, which
                // sign-extend through QE.
                return (GWV)this.EE(MJP.System);
            }
            set
            {
                this.CE(MJP.System, (uint)value);
            }
        }
        public int AE
        {
            get
            {
                return this.QE(MJP.Length);
            }
            set
            {
                this.KE(MJP.Length, value);
            }
        }
        public GHV OE
        {
            get
            {
                // Any system outside the four listed ones, including None, gives GHV.None.
                GWV system = this.UE;
                switch (system)
                {
                    case GWV.SILinear:
                        return GHV.Centimeter;
                    case GWV.SIRotation:
                        return GHV.Radians;
                    case GWV.EnglishLinear:
                        return GHV.Inch;
                    case GWV.EnglishRotation:
                        return GHV.Degrees;
                    default:
                        return GHV.None;
                }
            }
        }
        public int TE
        {
            get
            {
                return this.QE(MJP.Mass);
            }
            set
            {
                this.KE(MJP.Mass, value);
            }
        }
        public YGV LE
        {
            get
            {
                GWV system = this.UE;
                switch (system)
                {
                    case GWV.SILinear:
                    case GWV.SIRotation:
                        return YGV.Gram;
                    case GWV.EnglishLinear:
                    case GWV.EnglishRotation:
                        return YGV.Slug;
                    default:
                        return YGV.None;
                }
            }
        }
        public int IE
        {
            get
            {
                return this.QE(MJP.Time);
            }
            set
            {
                this.KE(MJP.Time, value);
            }
        }
        public UHV VE
        {
            get
            {
                // Every system except None uses seconds, linear and rotational alike.
                if (this.UE == GWV.None)
                {
                    return UHV.None;
                }
                return UHV.Seconds;
            }
        }
        public int PE
        {
            get
            {
                return this.QE(MJP.Temperature);
            }
            set
            {
                this.KE(MJP.Temperature, value);
            }
        }
        public DRV DE
        {
            get
            {
                GWV system = this.UE;
                switch (system)
                {
                    case GWV.SILinear:
                    case GWV.SIRotation:
                        return DRV.Kelvin;
                    case GWV.EnglishLinear:
                    case GWV.EnglishRotation:
                        return DRV.Fahrenheit;
                    default:
                        return DRV.None;
                }
            }
        }
        public int ZE
        {
            get
            {
                return this.QE(MJP.Current);
            }
            set
            {
                this.KE(MJP.Current, value);
            }
        }
        public YHV ME
        {
            get
            {
                if (this.UE == GWV.None)
                {
                    return YHV.None;
                }
                return YHV.Ampere;
            }
        }
        public int NE
        {
            get
            {
                return this.QE(MJP.LuminousIntensity);
            }
            set
            {
                this.KE(MJP.LuminousIntensity, value);
            }
        }
        public UYV XE
        {
            get
            {
                if (this.UE == GWV.None)
                {
                    return UYV.None;
                }
                return UYV.Candela;
            }
        }
        public RGV(uint value)
        {
            this.rawValue = value;
        }
        public override bool Equals(object obj)
        {
            // False for null or any boxed type other than RGV.
            return obj is RGV && this == (RGV)obj;
        }
        public bool Equals(RGV other)
        {
            return this.GE == other.GE;
        }
        public override int GetHashCode()
        {
            return this.rawValue.GetHashCode();
        }
        private uint EE(MJP kind)
        {
            int num = (int)kind;
            // Shifts by kind × 4 and keeps the low nibble. Example: kind 2 with GE 0x00000A00
            // shifts by 8 and yields 0xA, which is 10.
            return this.GE >> (num * 4 & 31) & 15u;
        }
        public int QE(MJP kind)
        {
            return RGV.SE(this.EE(kind));
        }
        /// <summary>
        /// Converts a nibble to a signed value: 0 to 7 stay the same, and 8 to 15 become -8 to -1,
        /// so 13 gives -3. Anything above 15 throws.
        /// </summary>
        public static int SE(uint b)
        {
            if (b > 15u)
            {
                throw new ArgumentOutOfRangeException("b", "Invalid PrefixedValue");
            }
            if (b < 8u)
            {
                return (int)b;
            }
            return (int)b - 16;
        }
        private void CE(MJP kind, uint value)
        {
            int num = (int)kind;
            // Clears the target nibble first, then ORs in the low four bits of value, leaving the
            // other nibbles untouched.
            this.GE &= ~(15u << (num * 4 & 31));
            this.GE |= (value & 15u) << (num * 4 & 31);
        }
        /// <summary>
        /// Inverse of SE: -3 becomes 13 and 5 stays 5. Values outside -8 to 7 throw instead of
        /// being truncated.
        /// </summary>
        public static uint JE(int b)
        {
            if (b < -8 || b > 7)
            {
                throw new ArgumentOutOfRangeException("b", "The value cannot be converted to a prefix format");
            }
            if (b >= 0)
            {
                return (uint)b;
            }
            return (uint)(b + 16);
        }
        public void KE(MJP kind, int value)
        {
            // JE validates before CE writes, so an out-of-range value leaves GE unchanged.
            this.CE(kind, RGV.JE(value));
        }
        public static bool operator ==(RGV left, RGV right)
        {
            return left.Equals(right);
        }
        public static bool operator !=(RGV left, RGV right)
        {
            return !(left == right);
        }
    }
}

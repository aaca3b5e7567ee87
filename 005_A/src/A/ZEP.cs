/*
 * Packs four byte-sized fields into one uint and reads them back as signed values from -128 to
 * 127. GetByte and SetByte select a byte by a CYO index, and the named int properties wrap them
 * through ado and ZH(CYO,int). Kind reads one byte as an RSP, and Category, Group, Arrangement,
 * Mode, Direction and Variant are derived from it. Equality compares the whole raw value.
 */
using System;

namespace A
{
    public struct ZEP : IEquatable<ZEP>
    {
        private uint rawValue;

        public ZEP(uint value)
        {
            this.rawValue = value;
        }

        public override bool Equals(object obj)
        {
            return obj is ZEP && this.Equals((ZEP)obj);
        }

        public bool Equals(ZEP other)
        {
            return this.RawValue == other.RawValue;
        }

        public override int GetHashCode()
        {
            return this.rawValue.GetHashCode();
        }

        /// <summary>
        /// The shift is the index times 8, masked to 0, 8, 16 or 24, so only the low two bits of
        /// the index matter. For example, index 2 shifts by 16, and index 5 shifts by 40 &amp; 24 =
        /// 8, the same byte as index 1.
        /// </summary>
        private uint GetByte(CYO index)
        {
            int num = (int)index;
            return this.RawValue >> (num << 3 & 24) & 255u;
        }

        public int ado(CYO index)
        {
            return ZEP.ZH(this.GetByte(index));
        }

        /// <summary>
        /// Reads a byte as two's complement: values below 128 are kept as they are, and 128 to 255
        /// map to -128 to -1, so 200 becomes 200 - 256 = -56. Anything above 255 throws.
        /// </summary>
        public static int ZH(uint value)
        {
            if (value > 255u)
            {
                throw new ArgumentOutOfRangeException(CDO.ZH(3320), CDO.ZH(3331));
            }
            if (value < 128u)
            {
                return (int)value;
            }
            return (int)value - 256;
        }

        private void SetByte(CYO index, uint value)
        {
            int num = (int)index;
            // The target byte is cleared first so the new value does not merge with the old bits.
            // The value is masked to 8 bits so it cannot spill into the next byte.
            this.RawValue &= ~(255u << (num << 3 & 24));
            this.RawValue |= (value & 255u) << (num << 3 & 24);
        }

        /// <summary>
        /// Accepts -128 to 255, covering both signed and unsigned byte values. Negatives get 256
        /// added, so -1 becomes 255 and -128 becomes 128, while 200 passes through as 200.
        /// </summary>
        public static uint HH(int value)
        {
            if (value < -128 || value > 255)
            {
                throw new ArgumentOutOfRangeException(CDO.ZH(3320), CDO.ZH(3378));
            }
            if (value >= 0)
            {
                return (uint)value;
            }
            return (uint)(value + 256);
        }

        /// <summary>
        /// Because HH accepts values up to 255, writing 200 stores byte 200, which the getter then
        /// reads back as -56.
        /// </summary>
        public void ZH(CYO index, int value)
        {
            this.SetByte(index, ZEP.HH(value));
        }

        public RSP Kind
        {
            get
            {
                // Kind and PrimaryValue share the byte at CYO.HH, so setting one changes the
                // other.
                return (RSP)this.GetByte(CYO.HH);
            }
            set
            {
                this.SetByte(CYO.HH, (uint)value);
            }
        }

        public int PrimaryValue
        {
            get
            {
                return this.ado(CYO.HH);
            }
            set
            {
                this.ZH(CYO.HH, value);
            }
        }

        public EQP Category
        {
            get
            {
                RSP kind = this.Kind;
                switch (kind)
                {
                    case RSP.HH:
                        return EQP.HH;
                    case RSP.ZH:
                        return EQP.ZH;
                    case RSP.OH:
                        return EQP.OH;
                    case RSP.AH:
                        return EQP.AH;
                    // Any kind outside the four listed maps to EQP.YH.
                    default:
                        return EQP.YH;
                }
            }
        }

        public int SecondaryValue
        {
            get
            {
                return this.ado(CYO.AH);
            }
            set
            {
                this.ZH(CYO.AH, value);
            }
        }

        public KVP Group
        {
            get
            {
                RSP kind = this.Kind;
                switch (kind)
                {
                    case RSP.HH:
                    case RSP.ZH:
                        return KVP.HH;
                    case RSP.OH:
                    case RSP.AH:
                        return KVP.ZH;
                    default:
                        return KVP.AH;
                }
            }
        }

        public int AH
        {
            get
            {
                return this.ado(CYO.OH);
            }
            set
            {
                this.ZH(CYO.OH, value);
            }
        }

        public NQP Mode
        {
            get
            {
                if (this.Kind == RSP.HH)
                {
                    return NQP.HH;
                }
                return NQP.ZH;
            }
        }

        public int PH
        {
            get
            {
                return this.ado(CYO.RH);
            }
            set
            {
                this.ZH(CYO.RH, value);
            }
        }

        public IFP Arrangement
        {
            get
            {
                RSP kind = this.Kind;
                switch (kind)
                {
                    case RSP.HH:
                    case RSP.ZH:
                        return IFP.HH;
                    case RSP.OH:
                    case RSP.AH:
                        return IFP.ZH;
                    default:
                        return IFP.AH;
                }
            }
        }

        public int OH
        {
            get
            {
                return this.ado(CYO.gi);
            }
            set
            {
                this.ZH(CYO.gi, value);
            }
        }

        public KQP Direction
        {
            get
            {
                if (this.Kind == RSP.HH)
                {
                    return KQP.HH;
                }
                return KQP.ZH;
            }
        }

        public int YH
        {
            get
            {
                return this.ado(CYO.pi);
            }
            set
            {
                this.ZH(CYO.pi, value);
            }
        }

        public NEP Variant
        {
            get
            {
                if (this.Kind == RSP.HH)
                {
                    return NEP.HH;
                }
                return NEP.ZH;
            }
        }

        public uint RawValue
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

        /// <summary>
        /// Static equality helpers; both compare RawValue alone.
        /// </summary>
        public static bool ZH(ZEP left, ZEP right)
        {
            return left.Equals(right);
        }

        public static bool HH(ZEP left, ZEP right)
        {
            return !left.Equals(right);
        }
    }
}

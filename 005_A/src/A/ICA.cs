/*
 * A value type that packs several small fields into one uint, raw, which WB exposes. Each OBL kind
 * selects a field, and the kind's index is shifted and masked to give the bit offset. Numeric
 * fields are stored encoded: HB range-checks a signed int and maps it to a field value, and MB
 * undoes that mapping on read. IB holds a ZJA code, and AB, OB, CB, FB, XB and YB are derived from
 * that code alone. Equality and hashing look only at the packed word.
 */
using A;
using System;

namespace A
{
    public struct ICA : IEquatable<ICA>
    {
        uint raw;
        public ICA(uint value) : this() { raw = value; }
        /// <summary>
        /// An object that is an ICA goes to CTL.BB; any other object gets a constant answer from
        /// ATL.EB.
        /// </summary>
        public override bool Equals(object obj) { return obj is ICA ? CTL.BB(ref this, (ICA)obj) : ATL.EB(964) != 0; }
        /// <summary>
        /// This compares whole packed words, which matches GetHashCode hashing raw.
        /// </summary>
        public bool Equals(ICA other) { return WB == other.WB; }
        public override int GetHashCode() { return raw.GetHashCode(); }
        /// <summary>
        /// The field offset is the kind's index shifted left and then masked; WB is shifted right
        /// by that offset and masked to the field width.
        /// </summary>
        uint ReadField(OBL kind) { int index = (int)kind; return (WB >> (index << ATL.EB(968) & ATL.EB(972))) & (uint)ATL.EB(976); }
        public int EB(OBL kind) { return MB(ReadField(kind)); }
        public static int MB(uint value)
        {
            if (value > (uint)ATL.EB(980)) throw new ArgumentOutOfRangeException(RTL.BB(3363), RTL.BB(3374));
            // Values below the threshold come back unchanged, and larger ones are lowered by a
            // constant, which undoes the offset HB adds to small inputs.
            return value < (uint)ATL.EB(984) ? (int)value : (int)value - ATL.EB(988);
        }
        void WriteField(OBL kind, uint value)
        {
            int index = (int)kind;
            // The field's old bits are cleared first so that the OR below cannot mix old and new
            // bits.
            WB &= ~(uint)(ATL.EB(992) << (index << ATL.EB(996) & ATL.EB(1000)));
            // The value is masked to the field width before the shift, so a value that is too
            // large cannot spill into the next field.
            WB |= (value & (uint)ATL.EB(1004)) << ((index << ATL.EB(1008)) & ATL.EB(1012));
        }
        public static uint HB(int value)
        {
            if (value < ATL.EB(1016) || value > ATL.EB(1020)) throw new ArgumentOutOfRangeException(RTL.BB(3363), RTL.BB(3421));
            // Inputs at or above the split point are stored as they are, and the rest get a
            // constant added. For example, with a split of 0 and an offset of 16, -3 becomes 13,
            // and MB turns 13 back into -3 when 13 is past its own threshold.
            return value >= ATL.EB(1024) ? (uint)value : (uint)(value + ATL.EB(1028));
        }
        public void SB(OBL kind, int value) { WriteField(kind, HB(value)); }
        public ZJA IB { get { return (ZJA)ReadField((OBL)ATL.EB(1032)); } set { WriteField((OBL)ATL.EB(1036), (uint)value); } }
        public int RB { get { return EB((OBL)ATL.EB(1040)); } set { SB((OBL)ATL.EB(1044), value); } }
        public BJA AB
        {
            get
            {
                var system = IB;
                // Subtracting a base makes the cases count up from that base, and any code outside
                // the four listed cases falls through to default.
                switch ((int)system - ATL.EB(1048))
                {
                    case 0:
                        return (BJA)ATL.EB(1052);
                    case 1:
                        return (BJA)ATL.EB(1056);
                    case 2:
                        return (BJA)ATL.EB(1060);
                    case 3:
                        return (BJA)ATL.EB(1064);
                    default:
                        return (BJA)ATL.EB(1068);
                }
            }
        }
        public int LB { get { return EB((OBL)ATL.EB(1072)); } set { SB((OBL)ATL.EB(1076), value); } }
        public MCA OB
        {
            get
            {
                var system = IB;
                switch ((int)system - ATL.EB(1080))
                {
                    case 0:
                    case 1:
                        return (MCA)ATL.EB(1084);
                    case 2:
                    case 3:
                        return (MCA)ATL.EB(1088);
                    default:
                        return (MCA)ATL.EB(1092);
                }
            }
        }
        public int KB { get { return EB((OBL)ATL.EB(1096)); } set { SB((OBL)ATL.EB(1100), value); } }
        /// <summary>
        /// FB, XB and YB only tell a zero code apart from any other code.
        /// </summary>
        public UXA FB { get { return (int)IB == 0 ? (UXA)ATL.EB(1104) : (UXA)ATL.EB(1108); } }
        public int UB { get { return EB((OBL)ATL.EB(1112)); } set { SB((OBL)ATL.EB(1116), value); } }
        public JYA CB
        {
            get
            {
                var system = IB;
                switch ((int)system - ATL.EB(1120))
                {
                    case 0:
                    case 1:
                        return (JYA)ATL.EB(1124);
                    case 2:
                    case 3:
                        return (JYA)ATL.EB(1128);
                    default:
                        return (JYA)ATL.EB(1132);
                }
            }
        }
        public int GB { get { return EB((OBL)ATL.EB(1136)); } set { SB((OBL)ATL.EB(1140), value); } }
        public TJA XB { get { return (int)IB == 0 ? (TJA)ATL.EB(1144) : (TJA)ATL.EB(1148); } }
        public int JB { get { return EB((OBL)ATL.EB(1152)); } set { SB((OBL)ATL.EB(1156), value); } }
        public UCA YB { get { return (int)IB == 0 ? (UCA)ATL.EB(1160) : (UCA)ATL.EB(1164); } }
        public uint WB { get { return raw; } set { raw = value; } }
        public static bool DB(ICA left, ICA right) { return CTL.BB(ref left, right); }
        /// <summary>
        /// CTL.BB's result becomes 0 or 1 and is then compared with a constant from ATL.EB.
        /// </summary>
        public static bool ZB(ICA left, ICA right) { return (CTL.BB(ref left, right) ? 1 : 0) == ATL.EB(1168); }
    }
}

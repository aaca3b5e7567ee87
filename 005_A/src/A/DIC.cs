/*
 * Packs several small fields into one uint, each addressed by a ZSW index. Each field is shifted
 * and masked in or out of the raw value. TY and HY convert between a field's raw bits and an int
 * through SY and QY, which map between the two ranges. Typed getters read the ODC field and derive
 * other enum values from it. Equality and hashing use only the raw uint. Since DIC is a struct,
 * the setters change only the copy they are called on.
 */
using System;
using System.Runtime.CompilerServices;

namespace A
{
    public struct DIC : IEquatable<DIC>
    {
        private uint _value;

        public DIC(uint value)
        {
            _value = value;
        }

        public override bool Equals(object obj)
        {
            if (obj is DIC)
            {
                // For a boxed DIC this compares by value through OVW.YY, passing this by
                // reference.
                return OVW.YY(ref this, (DIC)obj);
            }
            // Any non-DIC object, null included, gets the fixed flag from ZVW.TY(960).
            return ZVW.TY(960) != 0;
        }

        public bool Equals(DIC other)
        {
            return get_BY() == other.get_BY();
        }

        public override int GetHashCode()
        {
            // Hashes the same raw uint that Equals(DIC) compares, so equal values hash alike.
            return _value.GetHashCode();
        }

        private uint GetField(ZSW field)
        {
            int index = (int)field;
            // The bit offset is the index shifted left, then masked; the raw value is moved down
            // by that offset and cut to the field width by the last mask.
            return get_BY() >> ((index << ZVW.TY(964)) & ZVW.TY(968)) & (uint)ZVW.TY(972);
        }

        public int TY(ZSW field)
        {
            return SY(GetField(field));
        }

        public static int SY(uint value)
        {
            // A raw value above ZVW.TY(976) cannot come from a field and throws.
            if (value > (uint)ZVW.TY(976))
            {
                throw new ArgumentOutOfRangeException(PVW.YY(3320), PVW.YY(3331));
            }
            if (value < (uint)ZVW.TY(980))
            {
                return (int)value;
            }
            // Raw values at or above ZVW.TY(980) are moved down by ZVW.TY(984); smaller ones pass
            // through unchanged.
            return (int)value - ZVW.TY(984);
        }

        private void SetField(ZSW field, uint value)
        {
            int index = (int)field;
            // First clears the field's bits, so old bits cannot merge with the new value in the OR
            // below.
            set_BY(get_BY() & ~((uint)ZVW.TY(1000) << ((index << ZVW.TY(992)) & ZVW.TY(996))));
            // The value is masked to the field width before shifting, so extra high bits are
            // dropped and cannot spill into neighbouring fields.
            set_BY(get_BY() | (value & (uint)ZVW.TY(1000)) << ((index << ZVW.TY(1004)) & ZVW.TY(1008)));
        }

        public static uint QY(int value)
        {
            // Input outside the range ZVW.TY(1012) to ZVW.TY(1016) throws before any bits are
            // touched.
            if (value < ZVW.TY(1012) || value > ZVW.TY(1016))
            {
                throw new ArgumentOutOfRangeException(PVW.YY(3320), PVW.YY(3378));
            }
            if (value >= ZVW.TY(1020))
            {
                return (uint)value;
            }
            // Values below ZVW.TY(1020) have ZVW.TY(1024) added; this is the reverse direction of
            // SY's mapping.
            return (uint)(value + ZVW.TY(1024));
        }

        public void HY(ZSW field, int value)
        {
            SetField(field, QY(value));
        }

        [SpecialName]
        public ODC get_PY()
        {
            // The ODC value is the raw field cast directly, with no SY conversion.
            return (ODC)(int)GetField((ZSW)ZVW.TY(1028));
        }

        [SpecialName]
        public void set_PY(ODC value)
        {
            SetField((ZSW)ZVW.TY(1032), (uint)value);
        }

        [SpecialName]
        public int get_ZY()
        {
            return TY((ZSW)ZVW.TY(1036));
        }

        [SpecialName]
        public void set_ZY(int value)
        {
            HY((ZSW)ZVW.TY(1040), value);
        }

        [SpecialName]
        public LUC get_EY()
        {
            ODC system = get_PY();
            // The ODC value is moved by ZVW.TY(1044), so only four consecutive values map to their
            // own LUC; everything else goes to the default case.
            switch ((int)system - ZVW.TY(1044))
            {
                case 0:
                    return (LUC)ZVW.TY(1048);
                case 1:
                    return (LUC)ZVW.TY(1052);
                case 2:
                    return (LUC)ZVW.TY(1056);
                case 3:
                    return (LUC)ZVW.TY(1060);
                default:
                    return (LUC)ZVW.TY(1064);
            }
        }

        [SpecialName]
        public int get_FY()
        {
            return TY((ZSW)ZVW.TY(1068));
        }

        [SpecialName]
        public void set_FY(int value)
        {
            HY((ZSW)ZVW.TY(1072), value);
        }

        [SpecialName]
        public IIC get_CY()
        {
            ODC system = get_PY();
            // Here pairs of ODC values share a result; any value outside the four-value window
            // falls back to ZVW.TY(1088).
            switch ((int)system - ZVW.TY(1076))
            {
                case 0:
                case 1:
                    return (IIC)ZVW.TY(1080);
                case 2:
                case 3:
                    return (IIC)ZVW.TY(1084);
                default:
                    return (IIC)ZVW.TY(1088);
            }
        }

        [SpecialName]
        public int get_WY()
        {
            return TY((ZSW)ZVW.TY(1092));
        }

        [SpecialName]
        public void set_WY(int value)
        {
            HY((ZSW)ZVW.TY(1096), value);
        }

        [SpecialName]
        public VUC get_MY()
        {
            // A two-way choice that depends only on whether the ODC field is zero.
            if ((int)get_PY() == 0)
            {
                return (VUC)ZVW.TY(1100);
            }
            return (VUC)ZVW.TY(1104);
        }

        [SpecialName]
        public int get_AY()
        {
            return TY((ZSW)ZVW.TY(1108));
        }

        [SpecialName]
        public void set_AY(int value)
        {
            HY((ZSW)ZVW.TY(1112), value);
        }

        [SpecialName]
        public FXC get_OY()
        {
            ODC system = get_PY();
            // Same grouping as get_CY: pairs of values share a result, and values outside the
            // window take the default.
            switch ((int)system - ZVW.TY(1116))
            {
                case 0:
                case 1:
                    return (FXC)ZVW.TY(1120);
                case 2:
                case 3:
                    return (FXC)ZVW.TY(1124);
                default:
                    return (FXC)ZVW.TY(1128);
            }
        }

        [SpecialName]
        public int get_NY()
        {
            return TY((ZSW)ZVW.TY(1132));
        }

        [SpecialName]
        public void set_NY(int value)
        {
            HY((ZSW)ZVW.TY(1136), value);
        }

        [SpecialName]
        public IUC get_LY()
        {
            if ((int)get_PY() == 0)
            {
                return (IUC)ZVW.TY(1140);
            }
            return (IUC)ZVW.TY(1144);
        }

        [SpecialName]
        public int get_IY()
        {
            return TY((ZSW)ZVW.TY(1148));
        }

        [SpecialName]
        public void set_IY(int value)
        {
            HY((ZSW)ZVW.TY(1152), value);
        }

        [SpecialName]
        public VKC get_KY()
        {
            if ((int)get_PY() == 0)
            {
                return (VKC)ZVW.TY(1156);
            }
            return (VKC)ZVW.TY(1160);
        }

        [SpecialName]
        public uint get_BY()
        {
            return _value;
        }

        [SpecialName]
        public void set_BY(uint value)
        {
            _value = value;
        }

        [SpecialName]
        public static bool UY(DIC left, DIC right)
        {
            return OVW.YY(ref left, right);
        }

        [SpecialName]
        public static bool DY(DIC left, DIC right)
        {
            // Returns whether OVW.YY's result equals the flag from ZVW.TY(1164); left is the
            // parameter's own copy, so the caller's value is never passed by reference.
            return OVW.YY(ref left, right) == (ZVW.TY(1164) != 0);
        }
    }
}

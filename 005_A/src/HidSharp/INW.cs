/*
 * Packs a HID unit into one uint as eight 4-bit fields, one per VIO kind. The System field selects
 * a unit system, and each other field holds a signed exponent for its quantity. Getters decode
 * only the selected nibble, setters rewrite only that nibble, and the unit-name properties derive
 * a fixed unit from the System field alone. Equality and hashing use only the raw value YI.
 */
using System;
namespace HidSharp
{
	public struct INW : IEquatable<INW>
	{
		private uint raw;

		public INW(uint value)
		{
			raw = value;
		}

		public override bool Equals(object obj)
		{
			if (obj is INW)
			{
				return FFO.AI(ref this, (INW)obj);
			}
			return false;
		}

		public bool Equals(INW other)
		{
			return YI == other.YI;
		}

		public override int GetHashCode()
		{
			return raw.GetHashCode();
		}

		private uint ReadNibble(VIO kind)
		{
			int index = (int)kind;
			// Field index i occupies bits 4i..4i+3, and masking the shift with 0x1C keeps it
			// within 0..28. For example, index 2 reads (YI >> 8) & 0xF.
			return YI >> (index << 2 & 0x1C) & 0xF;
		}

		public int FI(VIO kind)
		{
			return SI(ReadNibble(kind));
		}

		public static int SI(uint nibble)
		{
			if (nibble > 15)
			{
				throw new ArgumentOutOfRangeException("nibble", "Only a nibble can be decoded.");
			}
			// Decodes a four-bit two's complement value: 0..7 stay as they are and 8..15 become
			// -8..-1. For example, 0xE gives 14 - 16 = -2.
			if (nibble < 8)
			{
				return (int)nibble;
			}
			return (int)nibble - 16;
		}

		private void WriteNibble(VIO kind, uint nibble)
		{
			int index = (int)kind;
			// Clears the target nibble before the OR so old bits cannot merge with the new ones,
			// and the nibble is masked to four bits for the same reason.
			YI = YI & ~(uint)(15 << (index << 2 & 0x1C));
			YI = YI | ((nibble & 0xF) << (index << 2 & 0x1C));
		}

		public static uint GI(int value)
		{
			if (value < -8 || value > 7)
			{
				throw new ArgumentOutOfRangeException("nibble", "Only -8 to 7 can be encoded as a nibble.");
			}
			if (value >= 0)
			{
				return (uint)value;
			}
			// This is the inverse of SI: -2 becomes 14 (0xE), which SI maps back to -2.
			return (uint)(value + 16);
		}

		public void XI(VIO kind, int value)
		{
			WriteNibble(kind, GI(value));
		}

		public PVW DI
		{
			get
			{
				return (PVW)ReadNibble(VIO.System);
			}
			set
			{
				// System is stored unsigned, so the mask in WriteNibble drops any bits of the
				// value above the low four.
				WriteNibble(VIO.System, (uint)value);
			}
		}

		public int TI
		{
			get
			{
				return FI(VIO.Length);
			}
			set
			{
				XI(VIO.Length, value);
			}
		}

		public BLW ZI
		{
			get
			{
				switch (DI)
				{
				// Any unit system other than these four maps to None.
				case PVW.SILinear:
					return BLW.Centimeter;
				case PVW.SIRotation:
					return BLW.Radians;
				case PVW.EnglishLinear:
					return BLW.Inch;
				case PVW.EnglishRotation:
					return BLW.Degrees;
				default:
					return BLW.None;
				}
			}
		}

		public int JI
		{
			get
			{
				return FI(VIO.Mass);
			}
			set
			{
				XI(VIO.Mass, value);
			}
		}

		public BOW RI
		{
			get
			{
				switch (DI)
				{
				case PVW.SILinear:
				case PVW.SIRotation:
					return BOW.Gram;
				case PVW.EnglishLinear:
				case PVW.EnglishRotation:
					return BOW.Slug;
				default:
					return BOW.None;
				}
			}
		}

		public int CI
		{
			get
			{
				return FI(VIO.Time);
			}
			set
			{
				XI(VIO.Time, value);
			}
		}

		public TLW QI
		{
			get
			{
				// Time, current and luminous intensity use the same unit in every non-zero system,
				// so only zero versus non-zero matters here.
				if (DI == 0)
				{
					return TLW.None;
				}
				return TLW.Seconds;
			}
		}

		public int WI
		{
			get
			{
				return FI(VIO.Temperature);
			}
			set
			{
				XI(VIO.Temperature, value);
			}
		}

		public NYW OI
		{
			get
			{
				switch (DI)
				{
				case PVW.SILinear:
				case PVW.SIRotation:
					return NYW.Kelvin;
				case PVW.EnglishLinear:
				case PVW.EnglishRotation:
					return NYW.Fahrenheit;
				default:
					return NYW.None;
				}
			}
		}

		public int NI
		{
			get
			{
				return FI(VIO.Current);
			}
			set
			{
				XI(VIO.Current, value);
			}
		}

		public KLW HI
		{
			get
			{
				if (DI == 0)
				{
					return KLW.None;
				}
				return KLW.Ampere;
			}
		}

		public int LI
		{
			get
			{
				return FI(VIO.LuminousIntensity);
			}
			set
			{
				XI(VIO.LuminousIntensity, value);
			}
		}

		public TNW VI
		{
			get
			{
				if (DI == 0)
				{
					return TNW.None;
				}
				return TNW.Candela;
			}
		}

		public uint YI
		{
			get
			{
				return raw;
			}
			set
			{
				raw = value;
			}
		}

		public static bool operator ==(INW left, INW right)
		{
			return FFO.AI(ref left, right);
		}

		public static bool operator !=(INW left, INW right)
		{
			return !FFO.AI(ref left, right);
		}
	}
}

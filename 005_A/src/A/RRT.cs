/*
 * Packs several small signed fields into one uint, one field per byte slot chosen by a PIT value.
 * Each field is stored as a five-bit code in which 16..31 mean negative numbers. Category, group,
 * family, their sides and state are all derived from the kind slot through switches. Typed
 * equality and the hash code use the raw uint.
 */
using System;

namespace A
{
	public struct RRT : IEquatable<RRT>
	{
		public RRT(uint value)
		{
			raw = value;
		}

		public override bool Equals(object obj)
		{
			if (obj is RRT)
			{
				return SUT.YY(ref this, (RRT)obj);
			}
			else
			{
				return false;
			}
		}

		public bool Equals(RRT other)
		{
			// Typed equality compares the raw values directly.
			return get_YY() == other.get_YY();
		}

		public override int GetHashCode()
		{
			return raw.GetHashCode();
		}

		private uint YY(PIT op)
		{
			int nop = (int)op;
			// The shift is the PIT number times eight, masked to 0..24, so op 5 selects the same
			// byte as op 1; only the low five bits of that byte are returned.
			return (get_YY() >> ((nop << 3) & 24)) & 0x1F;
		}

		public int aff(PIT op)
		{
			// Reads the slot's five-bit code and decodes it to a signed value through the static
			// YY(uint).
			return YY(YY(op));
		}

		/// <summary>
		/// Decodes a 5-bit value to signed: 0..15 stay, 16..31 map to -16..-1. Above 31 throws.
		/// </summary>
		public static int YY(uint s)
		{
			if (s > 31)
			{
				throw new ArgumentOutOfRangeException(PUT.YY(3934), PUT.YY(3945));
			}
			else if (s < 16)
			{
				return (int)s;
			}
			else
			{
				// For example, 31 gives -1 and 16 gives -16.
				return (int)s - (8 * 4);
			}
		}

		private void YY(PIT op, uint value)
		{
			int nop = (int)op;
			// Clears the whole byte, not only its five bits, and then ORs in the masked code, so
			// the upper three bits of a slot are zero after any write. Writing -3 to slot 1 stores
			// 29 in bits 8..12.
			set_YY(get_YY() & ~(uint)(0xFF << ((nop << 3) & 24)));
			set_YY(get_YY() | ((value & 0x1F) << ((nop << 3) & 24)));
		}

		/// <summary>
		/// Accepts -16..15; negatives are stored as s+32, e.g. -3 becomes 29. This round-trips
		/// through the decoder, which maps 29 back to -3.
		/// </summary>
		public static uint PY(int s)
		{
			if (s < -16 || s > 15)
			{
				throw new ArgumentOutOfRangeException(PUT.YY(3934), PUT.YY(3992));
			}
			else if (s >= 0)
			{
				return (uint)s;
			}
			else
			{
				return (uint)(s + (8 * 4));
			}
		}

		public void YY(PIT op, int s)
		{
			YY(op, PY(s));
		}

		[System.Runtime.CompilerServices.SpecialName]
		public TFT get_Kind()
		{
			// Kind is read as the raw unsigned code, without sign decoding, so it ranges from 0 to
			// 31.
			return (TFT)YY(PIT.GY);
		}
		[System.Runtime.CompilerServices.SpecialName]
		public void set_Kind(TFT value)
		{
			// A TFT value above 31 loses its high bits to the five-bit mask.
			YY(PIT.GY, (uint)value);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public int get_Number()
		{
			return aff(PIT.WY);
		}
		[System.Runtime.CompilerServices.SpecialName]
		public void set_Number(int value)
		{
			YY(PIT.WY, value);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public KET get_Category()
		{
			// Any kind outside the four listed falls back to KET.TY.
			switch (get_Kind())
			{
			case TFT.GY:
				return KET.GY;
			case TFT.WY:
				return KET.WY;
			case TFT.ZY:
				return KET.ZY;
			case TFT.RY:
				return KET.RY;
			default:
				return KET.TY;
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public int get_PY()
		{
			return aff(PIT.ZY);
		}
		[System.Runtime.CompilerServices.SpecialName]
		public void set_PY(int value)
		{
			YY(PIT.ZY, value);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public KRT get_Group()
		{
			switch (get_Kind())
			{
			case TFT.GY:
			case TFT.WY:
				return KRT.GY;
			case TFT.ZY:
			case TFT.RY:
				return KRT.WY;
			default:
				return KRT.TY;
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public int get_CY()
		{
			return aff(PIT.RY);
		}
		[System.Runtime.CompilerServices.SpecialName]
		public void set_CY(int value)
		{
			YY(PIT.RY, value);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public JVT get_GroupSide()
		{
			// Anything not in group GY, including the fallback group, counts as side WY.
			return get_Group() == KRT.GY ? JVT.GY : JVT.WY;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public int get_TY()
		{
			return aff(PIT.UY);
		}
		[System.Runtime.CompilerServices.SpecialName]
		public void set_TY(int value)
		{
			YY(PIT.UY, value);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public QFT get_Family()
		{
			switch (get_Kind())
			{
			case TFT.GY:
			case TFT.WY:
				return QFT.GY;
			case TFT.ZY:
			case TFT.RY:
				return QFT.WY;
			default:
				return QFT.TY;
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public int get_KY()
		{
			return aff(PIT.MY);
		}
		[System.Runtime.CompilerServices.SpecialName]
		public void set_KY(int value)
		{
			YY(PIT.MY, value);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public MET get_FamilySide()
		{
			// Anything not in family GY, including the fallback family, counts as side WY.
			return get_Family() == QFT.GY ? MET.GY : MET.WY;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public int get_MY()
		{
			return aff(PIT.DZ);
		}
		[System.Runtime.CompilerServices.SpecialName]
		public void set_MY(int value)
		{
			YY(PIT.DZ, value);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public JRT get_State()
		{
			// State depends only on whether the kind code is zero.
			return get_Kind() == 0 ? JRT.GY : JRT.WY;
		}

		uint raw;
		[System.Runtime.CompilerServices.SpecialName]
		public uint get_YY()
		{
			return raw;
		}
		[System.Runtime.CompilerServices.SpecialName]
		public void set_YY(uint value)
		{
			raw = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public static bool YY(RRT s, RRT other)
		{
			return SUT.YY(ref s, other);
		}
		[System.Runtime.CompilerServices.SpecialName]
		public static bool PY(RRT s, RRT other)
		{
			// Compares the equality result, expressed as 1 or 0, against a CUT value.
			return (SUT.YY(ref s, other) ? 1 : 0) == CUT.YY(1312);
		}
	}
}

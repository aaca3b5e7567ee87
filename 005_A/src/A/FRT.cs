/*
 * Maps a closed range of uint values to indexes counted from the minimum, and maps indexes back to
 * values. It overrides VRT's mapping, which matches nothing.
 */
using System.Collections.Generic;

namespace A
{
	public sealed class FRT : VRT
	{
		uint minimum;
		uint maximum;

		public FRT()
		{
		}

		public FRT(uint min, uint max)
		{
			this.set_TY(min);
			this.set_KY(max);
		}

		public override bool YY(uint s, out int byte1)
		{
			if (s >= this.get_TY() && s <= this.get_KY())
			{
				// The index is the offset from the minimum: with minimum 10 and maximum 14, the
				// value 12 gives 2.
				byte1 = (int)(s - this.get_TY());
				return true;
			}

			// Values outside the range defer to the base, which reports no match.
			return base.YY(s, out byte1);
		}

		public override IEnumerable<uint> PY(int byte1)
		{
			if (byte1 >= CUT.YY(7348) && byte1 < CY)
			{
				yield return (uint)(this.get_TY() + byte1);
			}
		}

		public override int CY
		{
			get
			{
				// If the maximum is below the minimum, the uint subtraction wraps around before
				// the int cast.
				return (int)(this.get_KY() - this.get_TY()) + CUT.YY(1344);
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public uint get_TY()
		{
			return minimum;
		}
		[System.Runtime.CompilerServices.SpecialName]
		public void set_TY(uint value)
		{
			minimum = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public uint get_KY()
		{
			return maximum;
		}
		[System.Runtime.CompilerServices.SpecialName]
		public void set_KY(uint value)
		{
			maximum = value;
		}
	}
}

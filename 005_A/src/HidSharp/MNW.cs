/*
 * Contiguous inclusive range RI..CI, where index i maps to value RI + i. For example, RI 5 and CI
 * 7 give XI 3, and GI(1) yields 6.
 */
using System.Collections.Generic;
namespace HidSharp
{
	public sealed class MNW : FNW
	{
		private uint minimum;

		private uint maximum;

		public override int XI
		{
			get
			{
				return (int)(CI - RI + 1);
			}
		}

		public MNW()
		{
		}

		public MNW(uint minimum, uint maximum)
		{
			RI = minimum;
			CI = maximum;
		}

		public override bool MI(uint value, out int index)
		{
			if (value >= RI && value <= CI)
			{
				index = (int)(value - RI);
				return true;
			}
			// Values outside the range fall back to the base, which reports no match with index 0.
			return base.MI(value, out index);
		}

		public override IEnumerable<uint> GI(int index)
		{
			if (index >= 0 && index < XI)
			{
				yield return (uint)((long)RI + index);
			}
		}

		public uint RI
		{
			get
			{
				return minimum;
			}
			set
			{
				minimum = value;
			}
		}

		public uint CI
		{
			get
			{
				return maximum;
			}
			set
			{
				maximum = value;
			}
		}
	}
}

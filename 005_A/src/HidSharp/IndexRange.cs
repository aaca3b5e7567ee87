using System.Collections.Generic;

namespace HidSharp
{
    /// <summary>
    /// Maps a contiguous value range onto indexes starting at zero; for example, minimum 5 and
    /// maximum 8 give four indexes, with value 7 at index 2.
    /// </summary>
    public sealed class IndexRange : Indexes
    {
        public IndexRange()
        {
        }

		public IndexRange(uint minimum, uint maximum)
		{
			Minimum = minimum;
			Maximum = maximum;
		}

		public override bool TryGetIndexFromValue(uint value, out int index)
		{
			if (value >= Minimum && value <= Maximum)
			{
				index = (int)(value - Minimum);
				return LMR.FX(1336) != 0;
			}
			else
			{
				return base.TryGetIndexFromValue(value, out index);
			}
		}

		public override IEnumerable<uint> GetValuesFromIndex(int index)
		{
			if (index >= LMR.FX(7312) && index < Count)
			{
				// Adding in long before the cast keeps Minimum plus index from wrapping in uint
				// arithmetic.
				yield return (uint)((long)Minimum + index);
			}
		}

		/// <summary>
		/// Inclusive range, so the count is one more than the difference; it assumes Maximum is not
		/// below Minimum.
		/// </summary>
		public override int Count { get { return (int)(Maximum - Minimum) + LMR.FX(1344); } }

        public uint Minimum { get; set; }
        public uint Maximum { get; set; }
    }
}

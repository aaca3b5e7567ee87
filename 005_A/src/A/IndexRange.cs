namespace A
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A contiguous mapping: a value from Minimum to Maximum inclusive maps to its offset from
    /// Minimum. For example, with a range of 10 to 13, the value 12 gives index 2.
    /// </summary>
    public sealed class IndexRange : Indexes
    {
        private uint _minimum;
        private uint _maximum;

        public IndexRange()
        {
        }

        /// <summary>
        /// Minimum is expected to be no greater than Maximum. Otherwise the unsigned subtraction in
        /// Count wraps around.
        /// </summary>
        public IndexRange(uint minimum, uint maximum)
        {
            this.Minimum = minimum;
            this.Maximum = maximum;
        }

        public override bool TryGetIndexFromValue(uint value, out int index)
        {
            if ((value >= this.Minimum) && (value <= this.Maximum))
            {
                index = (int) (value - this.Minimum);
                return NVL.V(0x3fc) != 0;
            }
            // Values outside the range defer to the base class, which reports them as unmapped.
            return base.TryGetIndexFromValue(value, out index);
        }

        public override IEnumerable<uint> GetValuesFromIndex(int index)
        {
            // Out-of-range indexes produce an empty sequence rather than throwing.
            if ((index >= NVL.V(0x1460)) && (index < this.Count))
            {
                yield return (uint) (this.Minimum + index);
            }
        }

        /// <summary>
        /// Both ends of the range are included. The cast to int can overflow for very wide ranges.
        /// </summary>
        public override int Count
        {
            get
            {
                return ((int) (this.Maximum - this.Minimum)) + NVL.V(0x404);
            }
        }

        public uint Minimum
        {
            get
            {
                return this._minimum;
            }
            set
            {
                this._minimum = value;
            }
        }

        public uint Maximum
        {
            get
            {
                return this._maximum;
            }
            set
            {
                this._maximum = value;
            }
        }
    }
}

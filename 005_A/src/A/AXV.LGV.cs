/*
 * Represents the inclusive uint range LE to IE as an EYV, where index i maps to LE + i.
 */
using System.Collections.Generic;

namespace A
{
    public sealed class SYV : EYV
    {
        private uint minimum;
        private uint maximum;
        public uint LE
        {
            get
            {
                return this.minimum;
            }
            set
            {
                this.minimum = value;
            }
        }
        public uint IE
        {
            get
            {
                return this.maximum;
            }
            set
            {
                this.maximum = value;
            }
        }
        public override int KE
        {
            get
            {
                // Counts the range, so LE 3 and IE 5 give 3. With IE below LE, for example 5 and
                // 3, the uint result wraps to 4294967295 and the cast gives -1.
                return (int)(this.IE - this.LE + 1u);
            }
        }
        public SYV()
        {
        }
        public SYV(uint minimum, uint maximum)
        {
            this.LE = minimum;
            this.IE = maximum;
        }
        public override bool CE(uint value, out int index)
        {
            if (value >= this.LE && value <= this.IE)
            {
                // Index is the offset from LE, so LE 10 and value 12 give 2. Values outside the
                // range fall back to the base, which returns false with index 0.
                index = (int)(value - this.LE);
                return true;
            }
            return base.CE(value, out index);
        }
        public override IEnumerable<uint> JE(int index)
        {
            // An index outside 0 to KE - 1 yields an empty sequence instead of throwing.
            if (index >= 0 && index < this.KE)
            {
                yield return this.LE + (uint)index;
            }
        }
    }
}

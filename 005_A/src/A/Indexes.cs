namespace A
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Maps raw report values to dense indexes. The base class is empty, so every lookup fails and
    /// Count gives no indexes.
    /// </summary>
    public class Indexes
    {
        private static readonly Indexes _empty = new Indexes();

        public Indexes()
        {
        }

        public bool ContainsValue(uint value)
        {
            int index;
            return TryGetIndexFromValue(value, out index);
        }

        /// <summary>
        /// Every index from the start index through Count is expanded into its values. An empty
        /// mapping yields an empty sequence.
        /// </summary>
        public IEnumerable<uint> GetAllValues()
        {
            return Enumerable.SelectMany<int, uint>(Enumerable.Range(NVL.V(0x3e8), this.Count), new Func<int, IEnumerable<uint>>(this.SelectValuesFromIndex));
        }

        /// <summary>
        /// Overrides fall back to this when a value is not mapped. The index it sets is then not
        /// meaningful.
        /// </summary>
        public virtual bool TryGetIndexFromValue(uint value, out int index)
        {
            index = NVL.V(0x3ec);
            return NVL.V(0x3f0) != 0;
        }

        public virtual IEnumerable<uint> GetValuesFromIndex(int index)
        {
            yield break;
        }

        public virtual int Count
        {
            get
            {
                return NVL.V(0x3f8);
            }
        }

        public static Indexes Empty
        {
            get
            {
                return _empty;
            }
        }

        private IEnumerable<uint> SelectValuesFromIndex(int index)
        {
            return this.GetValuesFromIndex(index);
        }
    }
}

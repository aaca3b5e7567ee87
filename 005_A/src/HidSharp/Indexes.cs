using System;
using System.Collections.Generic;
using System.Linq;

namespace HidSharp
{
    /// <summary>
    /// Maps report values to zero-based indexes; the base class is empty and matches nothing.
    /// </summary>
    public class Indexes
    {
        public Indexes()
        {
        }

        static readonly Indexes _unset = new Indexes();

        public bool ContainsValue(uint value)
        {
            int index;
            return TryGetIndexFromValue(value, out index);
        }

        /// <summary>
        /// Flattens every index into its values, in index order.
        /// </summary>
        public IEnumerable<uint> GetAllValues()
        {
            return Enumerable.Range(LMR.FX(1316), Count).SelectMany(index => GetValuesFromIndex(index));
        }

        /// <summary>
        /// The base type always reports no match, so subclasses call it as their fallback.
        /// </summary>
        public virtual bool TryGetIndexFromValue(uint value, out int index)
        {
            index = LMR.FX(1320); return LMR.FX(1324) != 0;
        }

        public virtual IEnumerable<uint> GetValuesFromIndex(int index)
        {
            yield break;
        }

        public virtual int Count { get { return LMR.FX(1332); } }
        public static Indexes Unset { get { return _unset; } }
    }
}

/*
 * Base value set, empty by default: CE never finds a value, JE yields nothing and KE counts zero,
 * and subclasses override these three. UE tests membership through CE. AE lists every value by
 * calling JE for each index from 0 to KE - 1 and concatenating the results. OE is a shared empty
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace A
{
    public class EYV
    {
        private static readonly EYV empty = new EYV();
        public static EYV OE
        {
            get
            {
                return EYV.empty;
            }
        }
        public bool UE(uint value)
        {
            int index;
            return this.CE(value, out index);
        }
        public IEnumerable<uint> AE()
        {
            return Enumerable.Range(0, this.KE).SelectMany(index => this.TE(index));
        }
        private IEnumerable<uint> TE(int index)
        {
            return this.JE(index);
        }
        public virtual bool CE(uint value, out int index)
        {
            index = 0;
            return false;
        }
        public virtual IEnumerable<uint> JE(int index)
        {
            return System.Linq.Enumerable.Empty<uint>();
        }
        public virtual int KE
        {
            get
            {
                return 0;
            }
        }
    }
}

/*
 * ACA is an empty set of uint values with index mapping. NB maps a value to an index, HB maps an
 * index back to values, SB gives the index count, and RB lists every value by running HB over the
 * indexes from a start constant. ACA itself matches nothing and yields nothing. PCA overrides
 * these members for the closed range OB to KB, where a value's index is its distance from OB.
 */
using A;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace A
{
    public class ACA
    {
        static readonly ACA DefaultInstance = new ACA();

        /// <summary>
        /// The index is thrown away; IB reports only whether NB found a match.
        /// </summary>
        public bool IB(uint value) { int _; return NB(value, out _); }

        public IEnumerable<uint> RB()
        {
            return Enumerable.Range(ATL.EB(1172), SB).SelectMany(index => HB(index));
        }

        public virtual bool NB(uint value, out int index)
        {
            index = ATL.EB(1176);
            return ATL.EB(1180) != 0;
        }

        public virtual IEnumerable<uint> HB(int index)
        {
            yield break;
        }

        public virtual int SB { get { return ATL.EB(1188); } }

        public static ACA AB { get { return DefaultInstance; } }
    }

    public sealed class PCA : ACA
    {
        public uint OB { get; set; }
        public uint KB { get; set; }

        public PCA()
        {
        }

        public PCA(uint minimum, uint maximum)
        {
            OB = minimum; KB = maximum;
        }

        public override bool NB(uint value, out int index)
        {
            // For example, OB 10, KB 20 and value 13 give index 3. Values outside the range take
            // the base result.
            if (value >= OB && value <= KB) { index = (int)(value - OB); return ATL.EB(1192) != 0; }
            return base.NB(value, out index);
        }

        public override IEnumerable<uint> HB(int index)
        {
            // An index outside 0 to SB yields nothing; a valid index maps back to OB plus the
            // index, widened to long before the addition.
            if (index >= ATL.EB(6892) && index < SB)
                yield return (uint)((long)OB + index);
        }

        /// <summary>
        /// For example, OB 10 and KB 20 give 10 plus the constant from ATL.EB.
        /// </summary>
        public override int SB { get { return (int)(KB - OB) + ATL.EB(1200); } }
    }
}

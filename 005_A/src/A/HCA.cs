/*
 * Holds a root YGA (AB), a current YGA (RB), a list of VXA-to-EBL dictionaries (OB) and a list of
 * EJA/uint pairs (KB). NB puts all of them back to their start state: RB points at AB again, AB is
 * cleared and gets a fresh PT, and OB holds one new empty dictionary. HB, SB and IB look keys up
 * only in the dictionary that LB selects.
 */
using A;
using System.Collections.Generic;

namespace A
{
    sealed class HCA
    {
        public HCA()
            : base()
        {
            AB = new YGA();
            OB = new List<IDictionary<VXA, EBL>>();
            KB = new List<KeyValuePair<EJA, uint>>();
            NB();
        }

        public void NB()
        {
            RB = AB;
            AB.ST.Clear();
            AB.PT = (NFA)ATL.EB(952);
            OB.Clear();
            OB.Add(new Dictionary<VXA, EBL>());
            KB.Clear();
        }

        public EBL HB(VXA key)
        {
            EBL item;
            LB.TryGetValue(key, out item);
            return item;
        }

        public uint SB(VXA key)
        {
            var item = HB(key);
            // A missing key yields a fallback value from ATL.EB instead of an exception, because
            // HB returns null rather than throwing.
            if (item == null) return (uint)ATL.EB(956);
            return item.KB;
        }

        public bool IB(VXA key)
        {
            return LB.ContainsKey(key);
        }

        public YGA RB { get; set; }
        public YGA AB { get; private set; }
        /// <summary>
        /// LB picks its dictionary by an offset from OB's end, so it depends on NB having added at
        /// least one entry.
        /// </summary>
        public IDictionary<VXA, EBL> LB { get { return OB[OB.Count - ATL.EB(960)]; } }
        public IList<IDictionary<VXA, EBL>> OB { get; private set; }
        public IList<KeyValuePair<EJA, uint>> KB { get; private set; }
    }
}

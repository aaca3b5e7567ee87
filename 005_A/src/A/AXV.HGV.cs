/*
 * Holds report-parsing state: a root item, a current item, a stack of per-tag local dictionaries
 * and a list of global states. CE resets everything: current returns to root, root's QQ is cleared
 * and its type set to Application, the local stack becomes one empty dictionary, and the global
 * list is emptied. The constructor calls CE so TE always has a top entry. JE, KE and UE look only
 * at that topmost local dictionary.
 */
using System.Collections.Generic;

namespace A
{
    internal sealed class HGV
    {
        private IFV currentItem;
        private IFV rootItem;
        private IList<IDictionary<DHV, UJP>> localItemStates;
        private IList<KeyValuePair<FHV, uint>> globalItemStates;
        public IFV AE
        {
            get
            {
                return this.currentItem;
            }
            set
            {
                this.currentItem = value;
            }
        }
        public IFV OE
        {
            get
            {
                return this.rootItem;
            }
            private set
            {
                this.rootItem = value;
            }
        }
        public IDictionary<DHV, UJP> TE
        {
            get
            {
                // The last entry of LE is the top of the stack; if LE were left empty, this
                // indexer throws ArgumentOutOfRangeException.
                return this.LE[this.LE.Count - 1];
            }
        }
        public IList<IDictionary<DHV, UJP>> LE
        {
            get
            {
                return this.localItemStates;
            }
            private set
            {
                this.localItemStates = value;
            }
        }
        public IList<KeyValuePair<FHV, uint>> IE
        {
            get
            {
                return this.globalItemStates;
            }
            private set
            {
                this.globalItemStates = value;
            }
        }
        public HGV()
        {
            this.OE = new IFV();
            this.LE = new List<IDictionary<DHV, UJP>>();
            this.IE = new List<KeyValuePair<FHV, uint>>();
            this.CE();
        }
        public void CE()
        {
            this.AE = this.OE;
            this.OE.QQ.Clear();
            this.OE.UQ = YNV.Application;
            this.LE.Clear();
            this.LE.Add(new Dictionary<DHV, UJP>());
            this.IE.Clear();
        }
        public UJP JE(DHV tag)
        {
            UJP result;
            // TryGetValue leaves result null for an absent tag, so JE returns null instead of
            // throwing.
            this.TE.TryGetValue(tag, out result);
            return result;
        }
        public uint KE(DHV tag)
        {
            UJP item = this.JE(tag);
            if (item == null)
            {
                // A missing tag reads as 0, the same as an explicit zero; use UE to tell them
                // apart.
                return 0u;
            }
            return item.IE;
        }
        public bool UE(DHV tag)
        {
            return this.TE.ContainsKey(tag);
        }
    }
}

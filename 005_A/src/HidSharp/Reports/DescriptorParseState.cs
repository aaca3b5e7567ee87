using System.Collections.Generic;

namespace HidSharp.Reports
{
    /// <summary>
    /// Holds the mutable state used while walking a report descriptor: the collection being filled,
    /// a stack of global item tables and the pending local items.
    /// </summary>
    sealed class DescriptorParseState
    {
        public DescriptorParseState()
        {
            RootCollection = new CYR();
            GlobalItemStateStack = new List<IDictionary<JUR, IHR>>();
            LocalItemState = new List<KeyValuePair<SUR, uint>>();
            Reset();
        }

        /// <summary>
        /// After Reset the global stack always holds exactly one table, which GlobalItemState
        /// relies on to index the top entry.
        /// </summary>
        public void Reset()
        {
            CurrentCollection = RootCollection;
            RootCollection.FX.Clear();
            RootCollection.XX = (PPR)LMR.FX(1096);
            GlobalItemStateStack.Clear();
            GlobalItemStateStack.Add(new Dictionary<JUR, IHR>());
            LocalItemState.Clear();
        }

        public IHR GetGlobalItem(JUR tag)
        {
            IHR item; GlobalItemState.TryGetValue(tag, out item); return item;
        }

        /// <summary>
        /// A missing tag yields the default value, not an exception, so callers that must tell
        /// unset from zero use IsGlobalItemSet.
        /// </summary>
        public uint GetGlobalItemValue(JUR tag)
        {
            var item = GetGlobalItem(tag);
            if (item == null) return (uint)LMR.FX(1100);
            return item.FX;
        }

        public bool IsGlobalItemSet(JUR tag)
        {
            return GlobalItemState.ContainsKey(tag);
        }

        public CYR CurrentCollection { get; set; }
        public CYR RootCollection { get; private set; }
        public IDictionary<JUR, IHR> GlobalItemState { get { return GlobalItemStateStack[GlobalItemStateStack.Count - LMR.FX(1104)]; } }
        public IList<IDictionary<JUR, IHR>> GlobalItemStateStack { get; private set; }
        public IList<KeyValuePair<SUR, uint>> LocalItemState { get; private set; }
    }
}

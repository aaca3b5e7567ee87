/*
 * Holds the changing state of a pass that builds a tree of LKP collections: the root, the
 * collection being filled, a stack of tag-keyed global item dictionaries and a list of local
 * items. Lookups always read the top of the stack. ZH() returns everything to one empty global
 * level with the root as the current collection.
 */
using System.Collections.Generic;

namespace A
{
    internal sealed class SVP
    {
        private LKP currentCollection;

        private LKP rootCollection;

        private IList<IDictionary<JQP, HYO>> globalItemStateStack;

        private IList<KeyValuePair<QQP, uint>> localItemState;

        public SVP()
        {
            this.rootCollection = new LKP();
            this.globalItemStateStack = new List<IDictionary<JQP, HYO>>();
            this.localItemState = new List<KeyValuePair<QQP, uint>>();
            this.ZH();
        }

        /// <summary>
        /// Clears the existing root in place rather than replacing it, so references to HH held
        /// elsewhere see the reset. The stack is left with exactly one empty dictionary, so
        /// GlobalItemState always has a top to read.
        /// </summary>
        public void ZH()
        {
            this.currentCollection = this.rootCollection;
            this.rootCollection.ZH.Clear();
            this.rootCollection.HH = 0;
            this.globalItemStateStack.Clear();
            this.globalItemStateStack.Add(new Dictionary<JQP, HYO>());
            this.localItemState.Clear();
        }

        /// <summary>
        /// Returns null for a tag not set at the current level, since TryGetValue leaves result at
        /// its default.
        /// </summary>
        public HYO ZH(JQP tag)
        {
            HYO result;
            bool flag = this.GlobalItemState.TryGetValue(tag, out result);
            return result;
        }

        /// <summary>
        /// Returns 0 both for a missing tag and for a tag whose value is 0; adn tells these cases
        /// apart.
        /// </summary>
        public uint adm(JQP tag)
        {
            HYO hyo = this.ZH(tag);
            if (hyo == null)
            {
                return 0u;
            }
            return hyo.ZH;
        }

        public bool adn(JQP tag)
        {
            return this.GlobalItemState.ContainsKey(tag);
        }

        public LKP CurrentCollection
        {
            get
            {
                return this.currentCollection;
            }
            set
            {
                this.currentCollection = value;
            }
        }

        public LKP HH
        {
            get
            {
                return this.rootCollection;
            }
            private set
            {
                this.rootCollection = value;
            }
        }

        public IDictionary<JQP, HYO> GlobalItemState
        {
            get
            {
                return this.globalItemStateStack[this.globalItemStateStack.Count - 1];
            }
        }

        public IList<IDictionary<JQP, HYO>> GlobalItemStateStack
        {
            get
            {
                return this.globalItemStateStack;
            }
            private set
            {
                this.globalItemStateStack = value;
            }
        }

        public IList<KeyValuePair<QQP, uint>> LocalItemState
        {
            get
            {
                return this.localItemState;
            }
            private set
            {
                this.localItemState = value;
            }
        }
    }
}

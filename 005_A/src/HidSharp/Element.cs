/*
 * Base node of the descriptor tree, keeping a parent link and three index tables and reporting no
 * children. The index getters fall back to Indexes.Unset while unset, and assigning null restores
 * that fallback. The parent link is set only by the owning collection in ElementWithSubElements.
 */
using System.Collections.Generic;

namespace HidSharp
{
    public class Element
    {
        /// <summary>
        /// One shared empty read-only list serves every leaf, so adding children to a plain Element
        /// throws instead of being silently lost.
        /// </summary>
        static readonly IList<Element> _noSubElements = new System.Collections.ObjectModel.ReadOnlyCollection<Element>(new Element[0]);

        Indexes _designatorIndexes;
        Indexes _stringIndexes;
        Indexes _usages;
        ElementWithSubElements _parent;

        public virtual IList<Element> SubElements
        {
            get
            {
                return _noSubElements;
            }
        }

        public ElementWithSubElements Parent
        {
            get
            {
                return _parent;
            }
            internal set
            {
                _parent = value;
            }
        }

        public Indexes DesignatorIndexes
        {
            get
            {
                return _designatorIndexes ?? Indexes.Unset;
            }
            set
            {
                _designatorIndexes = value;
            }
        }

        public Indexes StringIndexes
        {
            get
            {
                return _stringIndexes ?? Indexes.Unset;
            }
            set
            {
                _stringIndexes = value;
            }
        }

        public Indexes Usages
        {
            get
            {
                return _usages ?? Indexes.Unset;
            }
            set
            {
                _usages = value;
            }
        }
    }
}

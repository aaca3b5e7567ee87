/*
 * Builds a tree in which plain XGA nodes carry three ACA lists and a parent link, and YGA nodes
 * add a child collection and an NFA value. The child collection keeps each child's IT parent in
 * step with membership and refuses a child that already has a parent. Through it, a node therefore
 * sits under at most one parent at a time.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace A
{
    public class XGA
    {
        /// <summary>
        /// Shared read-only list returned by every plain XGA; adding through it throws
        /// NotSupportedException.
        /// </summary>
        static readonly IList<XGA> EmptyChildren = new ReadOnlyCollection<XGA>(new XGA[ATL.EB(2020)]);

        ACA _rt;
        ACA _at;
        ACA _lt;
        YGA _parent;

        public XGA()
        {
        }

        public virtual IList<XGA> ST
        {
            get { return EmptyChildren; }
        }

        public YGA IT
        {
            get { return _parent; }
            // The setter is internal, so code outside this assembly changes the parent only
            // through a child collection.
            internal set { _parent = value; }
        }

        public ACA RT
        {
            // An unset or null list reads as the shared ACA.AB, so these getters never return
            // null, and setting null restores that default.
            get { return _rt ?? ACA.AB; }
            set { _rt = value; }
        }

        public ACA AT
        {
            get { return _at ?? ACA.AB; }
            set { _at = value; }
        }

        public ACA LT
        {
            get { return _lt ?? ACA.AB; }
            set { _lt = value; }
        }
    }

    public class YGA : XGA
    {
        ChildCollection _children;
        NFA _pt;

        public YGA()
        {
            _children = new ChildCollection(this);
        }

        public override IList<XGA> ST
        {
            get { return _children; }
        }

        public NFA PT
        {
            get { return _pt; }
            set { _pt = value; }
        }

        sealed class ChildCollection : Collection<XGA>
        {
            YGA _owner;

            public ChildCollection(YGA owner)
            {
                _owner = owner;
            }

            /// <summary>
            /// Parents are cleared before the base clear, while the items can still be enumerated.
            /// </summary>
            protected override void ClearItems()
            {
                foreach (var item in this)
                {
                    item.IT = null;
                }

                base.ClearItems();
            }

            protected override void InsertItem(int index, XGA item)
            {
                OYA.QB(OYA.EB<XGA>(PYA.QB, item), item.IT == null);
                item.IT = _owner;
                base.InsertItem(index, item);
            }

            protected override void RemoveItem(int index)
            {
                this[index].IT = null;
                base.RemoveItem(index);
            }

            protected override void SetItem(int index, XGA item)
            {
                // Same ownership rule as insertion, except that the item already in this slot is
                // allowed back.
                OYA.QB(OYA.EB<XGA>(PYA.QB, item), item.IT == null || item == this[index]);
                this[index].IT = null;
                item.IT = _owner;
                base.SetItem(index, item);
            }
        }
    }
}

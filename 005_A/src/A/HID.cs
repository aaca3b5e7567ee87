/*
 * Models a tree of descriptor items. XSH carries usages, strings and designators plus a parent
 * link, and LSH adds a child list that keeps each child's ParentItem pointing at it, using the
 * same rules the ASH report list applies to QE.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
namespace A
{
    public class XSH
    {
        private PIH _designators;
        private PIH _strings;
        private PIH _usages;
        private LSH _parentItem;

        public XSH()
        {
        }

        /// <summary>
        /// One shared read-only list serves every plain XSH, so trying to add to ChildItems on such
        /// an item throws instead of storing children.
        /// </summary>
        private static readonly IList<XSH> EmptyChildItems = new ReadOnlyCollection<XSH>(new XSH[TXI.XE(2196)]);

        public virtual IList<XSH> ChildItems
        {
            get { return EmptyChildItems; }
        }

        public LSH ParentItem
        {
            get { return _parentItem; }
            // Only code in this assembly can set it, and the child list below does so on every
            // add, replace, remove and clear.
            internal set { _parentItem = value; }
        }

        public PIH Designators
        {
            // Unset lists read as PIH.OE rather than null, so readers need no null check.
            // Assigning null brings that default back.
            get { return _designators ?? PIH.OE; }
            set { _designators = value; }
        }

        public PIH Strings
        {
            get { return _strings ?? PIH.OE; }
            set { _strings = value; }
        }

        public PIH Usages
        {
            get { return _usages ?? PIH.OE; }
            set { _usages = value; }
        }
    }

    public class LSH : XSH
    {
        private ChildCollection _childCollection;
        private OYH _collectionType;

        public LSH()
        {
            _childCollection = new ChildCollection(this);
        }

        public override IList<XSH> ChildItems
        {
            get { return _childCollection; }
        }

        public OYH CollectionType
        {
            get { return _collectionType; }
            set { _collectionType = value; }
        }

        sealed class ChildCollection : Collection<XSH>
        {
            private LSH _owner;

            public ChildCollection(LSH owner)
            {
                _owner = owner;
            }

            protected override void ClearItems()
            {
                foreach (var item in this)
                {
                    item.ParentItem = null;
                }
                base.ClearItems();
            }

            protected override void InsertItem(int index, XSH item)
            {
                // The condition given to GUH.GE is false when the item already has a parent.
                // Removing it from its old list first clears ParentItem.
                GUH.GE(GUH.XE<XSH>(DNH.GE, item), item.ParentItem == null);
                item.ParentItem = _owner;
                base.InsertItem(index, item);
            }

            protected override void RemoveItem(int index)
            {
                this[index].ParentItem = null;
                base.RemoveItem(index);
            }

            protected override void SetItem(int index, XSH item)
            {
                // Putting an item back into its own slot passes the check. The old item is
                // unlinked before the new one is linked, so the item ends up linked either way.
                GUH.GE(GUH.XE<XSH>(DNH.GE, item), item.ParentItem == null || item == this[index]);
                this[index].ParentItem = null;
                item.ParentItem = _owner;
                base.SetItem(index, item);
            }
        }
    }
}

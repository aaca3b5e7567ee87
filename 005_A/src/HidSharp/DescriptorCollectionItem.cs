/*
 * A descriptor item that owns a list of child items and keeps each child's ParentItem pointing at
 * it. The nested collection hooks every insert, remove and clear. Adding a child sets its parent,
 * and removing or clearing resets it to null. A child can be inserted only while it has no parent,
 * so it must leave one collection before joining another.
 */
namespace HidSharp
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public class DescriptorCollectionItem : DescriptorItem
    {
        ChildCollection _children;

        public DescriptorCollectionItem()
        {
            _children = new ChildCollection(this);
        }

        public override IList<DescriptorItem> ChildItems
        {
            get { return _children; }
        }

        public CollectionType CollectionType
        {
            get;
            set;
        }

        sealed class ChildCollection : Collection<DescriptorItem>
        {
            DescriptorCollectionItem _item;

            public ChildCollection(DescriptorCollectionItem item)
            {
                _item = item;
            }

            protected override void ClearItems()
            {
                foreach (var item in this)
                {
                    item.ParentItem = null;
                }

                base.ClearItems();
            }

            protected override void InsertItem(int index, DescriptorItem item)
            {
                // Guards against a null item or one that already has a parent, before the parent
                // link is set.
                Throw.If.Null(item).False(item.ParentItem == null);

                item.ParentItem = _item;
                base.InsertItem(index, item);
            }

            protected override void RemoveItem(int index)
            {
                this[index].ParentItem = null;
                base.RemoveItem(index);
            }

            protected override void SetItem(int index, DescriptorItem item)
            {
                // Replacing in place is refused. Remove the old child and insert the new one so
                // that both parent links stay correct.
                throw new NotSupportedException();
            }
        }
    }
}

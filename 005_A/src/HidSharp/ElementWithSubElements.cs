/*
 * Tree node that owns child elements through a collection that keeps each child's Parent in step
 * with membership. Inserting requires a child without a parent, while removing or clearing
 * detaches children. Replacing detaches the old child before attaching the new one, so an element
 * sits in at most one parent's list at a time.
 */
using System.Collections.Generic;

namespace HidSharp
{
    public class ElementWithSubElements : Element
    {
        readonly CollectionWrapper _subElements;
        CollectionType _collectionType;

        public ElementWithSubElements()
        {
            _subElements = new CollectionWrapper(this);
        }

        public override IList<Element> SubElements
        {
            get
            {
                return _subElements;
            }
        }

        public CollectionType CollectionType
        {
            get
            {
                return _collectionType;
            }
            set
            {
                _collectionType = value;
            }
        }
        
        sealed class CollectionWrapper : System.Collections.ObjectModel.Collection<Element>
        {
            ElementWithSubElements _item;

            public CollectionWrapper(ElementWithSubElements item)
            {
                _item = item;
            }

            /// <summary>
            /// Parents are cleared before the base call empties the list, while the items can still
            /// be enumerated.
            /// </summary>
            protected override void ClearItems()
            {
                foreach (var element in this)
                {
                    element.Parent = null;
                }
                
                base.ClearItems();
            }

            protected override void InsertItem(int index, Element item)
            {
                Check.IsNotNull(item);
                Check.IsTrue(item.Parent == null);
                item.Parent        = _item;
                base.InsertItem(index, item);
            }

            protected override void RemoveItem(int index)
            {
                this[index].Parent = null;
                base.RemoveItem(index);
            }

            protected override void SetItem(int index, Element item)
            {
                Check.IsNotNull(item);
                // Replacing a slot with the element already in it is allowed. The old parent is
                // cleared before the new one is set, so in that case the element ends up still
                // attached.
                Check.IsTrue(item.Parent == null || item == this[index]);
                this[index].Parent = null;
                item.Parent = _item;
                base.SetItem(index, item);
            }
        }
    }
}

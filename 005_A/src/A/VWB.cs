/*
 * A node that can hold children, through a collection that keeps each child's parent link in step
 * with membership. The link is set on insert and cleared on removal or clear, and replacing an
 * element by index throws. The node also carries an RCB descriptor, whose accessor hides the base
 * parent accessor of the same name.
 */
using System.Collections.ObjectModel;

namespace A
{
    public class VWB : UWB
    {
        private sealed class ChildCollection : Collection<UWB>
        {
            private VWB _owner;

            public ChildCollection(VWB owner)
            {
                _owner = owner;
            }

            protected override void ClearItems()
            {
                // Parent links are cleared before the base clear, while the items can still be
                // enumerated.
                foreach (UWB current in this)
                {
                    current.set_K(null);
                }
                base.ClearItems();
            }

            protected override void InsertItem(int index, UWB item)
            {
                // Passes the item and the condition that it has no parent yet to the HUB guard
                // chain before the item is adopted.
                DUB check = HUB.J(HUB.J<UWB>(DUB.get_J(), item), item.get_K() == null);
                item.set_K(_owner);
                base.InsertItem(index, item);
            }

            protected override void RemoveItem(int index)
            {
                base[index].set_K(null);
                base.RemoveItem(index);
            }

            protected override void SetItem(int index, UWB item)
            {
                throw KPN.J();
            }
        }

        private ChildCollection _children;

        private RCB _parentDescriptor;

        public VWB()
        {
            _children = new ChildCollection(this);
        }

        public override System.Collections.Generic.IList<UWB> get_J()
        {
            return _children;
        }

        public new RCB get_K()
        {
            return _parentDescriptor;
        }

        public void set_K(RCB value)
        {
            _parentDescriptor = value;
        }
    }
}

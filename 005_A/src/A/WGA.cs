/*
 * Holds a list of BBL groups owned by this descriptor and builds GGA trackers from it. The list
 * enforces single ownership: inserting requires a group with no KB owner and sets KB to this
 * descriptor, while removing or clearing sets KB back to null. FT, UT and GT filter that same list
 * by each group's GB value.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace A
{
    public sealed class WGA : YGA
    {
        GroupCollection _groups;

        public WGA()
        {
            _groups = new GroupCollection(this);
        }

        public GGA OT()
        {
            return new GGA(this);
        }

        public IList<BBL> KT
        {
            get { return _groups; }
        }

        public IEnumerable<BBL> FT
        {
            // Lazy filters, so they reflect the list at enumeration time; GGA's constructor walks
            // FT.
            get { return KT.Where(group => (int)group.GB == ATL.EB(2024)); }
        }

        public IEnumerable<BBL> UT
        {
            get { return KT.Where(group => (int)group.GB == ATL.EB(2028)); }
        }

        public IEnumerable<BBL> GT
        {
            get { return KT.Where(group => (int)group.GB == ATL.EB(2032)); }
        }

        sealed class GroupCollection : Collection<BBL>
        {
            WGA _owner;

            public GroupCollection(WGA owner)
            {
                _owner = owner;
            }

            protected override void ClearItems()
            {
                foreach (var item in this)
                {
                    item.KB = null;
                }

                base.ClearItems();
            }

            protected override void InsertItem(int index, BBL item)
            {
                OYA.QB(OYA.EB<BBL>(PYA.QB, item), item.KB == null);
                item.KB = _owner;
                base.InsertItem(index, item);
            }

            protected override void RemoveItem(int index)
            {
                this[index].KB = null;
                base.RemoveItem(index);
            }

            protected override void SetItem(int index, BBL item)
            {
                // The item already in this slot is accepted, so putting a group back into its own
                // slot passes the check.
                OYA.QB(OYA.EB<BBL>(PYA.QB, item), item.KB == null || item == this[index]);
                // The old item is released before the new one is claimed, so when both are the
                // same object it ends up owned again.
                this[index].KB = null;
                item.KB = _owner;
                base.SetItem(index, item);
            }
        }
    }
}

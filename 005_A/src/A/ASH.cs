/*
 * Holds a descriptor's reports in a list that stamps each added report with this descriptor as its
 * QE and clears that link on removal, then offers filtered views of the reports and builds an ESH
 * parser over them. The parser reads InputReports once, in its constructor, so reports added
 * afterwards are not seen by a parser that already exists.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace A
{
    public sealed class ASH : LSH
    {

        /// <summary>
        /// Reports hands out this collection itself, so every add, remove, replace or clear made by
        /// callers goes through the overrides below.
        /// </summary>
        private ControlsCollection _controlsCollection;

        public ASH()
        {
            _controlsCollection = new ControlsCollection(this);
        }

        /// <summary>
        /// Creates a parser for the input reports of this descriptor.
        /// </summary>
        public ESH CreateParser()
        {
            return new ESH(this);
        }

        public IList<RGI> Reports
        {
            get { return _controlsCollection; }
        }

        public IEnumerable<RGI> InputReports
        {
            // The filter is lazy and runs again on each enumeration, keeping reports whose IE,
            // cast to int, equals a value from TXI. The two properties below differ only in that
            // value.
            get { return Reports.Where(item => (int)item.IE == TXI.XE(2200)); }
        }

        public IEnumerable<RGI> OutputReports
        {
            get { return Reports.Where(item => (int)item.IE == TXI.XE(2204)); }
        }

        public IEnumerable<RGI> FeatureReports
        {
            get { return Reports.Where(item => (int)item.IE == TXI.XE(2208)); }
        }

        sealed class ControlsCollection : Collection<RGI>
        {
            private ASH _owner;

            public ControlsCollection(ASH owner)
            {
                _owner = owner;
            }

            protected override void ClearItems()
            {
                foreach (var item in this)
                {
                    item.QE = null;
                }
                base.ClearItems();
            }

            protected override void InsertItem(int index, RGI item)
            {
                // The condition given to GUH.GE is false when the item already has a QE. Removing
                // it from its old list first clears that link.
                GUH.GE(GUH.XE<RGI>(DNH.GE, item), item.QE == null);
                item.QE = _owner;
                base.InsertItem(index, item);
            }

            protected override void RemoveItem(int index)
            {
                this[index].QE = null;
                base.RemoveItem(index);
            }

            protected override void SetItem(int index, RGI item)
            {
                // Putting the very item already in this slot back passes the check. The old item
                // is unlinked before the new one is linked, so in that case the link is cleared
                // and then set again.
                GUH.GE(GUH.XE<RGI>(DNH.GE, item), item.QE == null || item == this[index]);
                this[index].QE = null;
                item.QE = _owner;
                base.SetItem(index, item);
            }
        }
    }
}

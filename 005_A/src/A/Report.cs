/*
 * Report is an ordered list of DataItem fields laid out back to back in a byte buffer, starting
 * with a report ID byte. Its private collection attaches each added item to this report and
 * detaches removed ones, and every change marks the cached byte length stale. Item size changes
 * also clear the cache through InvalidateLength. Read checks the ID byte, then walks the items,
 * passing each one its starting bit offset through a callback. Write stamps the ID, clears the
 * remaining bytes, and reuses Read so the callback can fill each field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace A
{
    public sealed class Report
    {
        private bool isLengthValid;
        private int length;
        private NST parent;
        private IList<DataItem> dataItems;
        private byte reportID;
        private WST reportType;
        /// <summary>
        /// Keeps item ownership consistent: inserted items must not already belong to a report,
        /// removed or replaced items lose their Report link, and every mutation invalidates the
        /// owner's length.
        /// </summary>
        private sealed class DataItemCollection : System.Collections.ObjectModel.Collection<DataItem>
        {
            private Report report;
            public DataItemCollection(Report owner)
            {
                this.report = owner;
            }
            protected override void ClearItems()
            {
                // Detaches every item before the list is emptied, because base.ClearItems drops
                // the references.
                using (System.Collections.Generic.IEnumerator<DataItem> enumerator = this.GetEnumerator())
                {
                    DataItem item;
                    while (enumerator.MoveNext())
                    {
                        item = enumerator.Current;
                        item.Report = null;
                    }
                }
                base.ClearItems();
                this.report.InvalidateLength();
            }
            protected override void InsertItem(int index, DataItem item)
            {
                JFT check = LFT.YY(LFT.YY<DataItem>(JFT.YY, item), item.Report == null);
                item.Report = this.report;
                base.InsertItem(index, item);
                this.report.InvalidateLength();
            }
            protected override void RemoveItem(int index)
            {
                base[index].Report = null;
                base.RemoveItem(index);
                this.report.InvalidateLength();
            }
            protected override void SetItem(int index, DataItem item)
            {
                DataItem old = base[index];
                // Replacing an item with itself is allowed even though it already has this report
                // as owner. The old item is detached before the new one is attached, so
                // self-replacement leaves it attached.
                JFT check = LFT.YY(LFT.YY<DataItem>(JFT.YY, item), item.Report == null || object.ReferenceEquals(old, item));
                old.Report = null;
                item.Report = this.report;
                base.SetItem(index, item);
                this.report.InvalidateLength();
            }
        }
        public Report()
        {
            this.DataItems = new DataItemCollection(this);
        }
        public IEnumerable<uint> GetAllUsages()
        {
            // Flattens the values each item exposes through its IST.TY member into one sequence,
            // in item order.
            return this.DataItems.SelectMany((DataItem item) => ((IST)item).TY.TY());
        }
        public void Read(byte[] buffer, int offset, EDT callback)
        {
            JFT check = LFT.YY<EDT>(LFT.YY<byte>(LFT.YY<byte[]>(JFT.YY, buffer), buffer, offset, this.Length), callback);
            // A buffer whose first byte does not match this report's ID is rejected with
            // ArgumentException.
            if (buffer[offset] != this.ReportID)
            {
                throw new ArgumentException(PUT.YY(12508), PUT.YY(3161));
            }
            // Converts the byte position where field data begins into a bit offset. From there
            // each item starts where the previous item's TotalBits ended.
            int bitOffset = (offset + CUT.YY(6104)) * CUT.YY(6108);
            IList<DataItem> items = this.DataItems;
            for (int count = items.Count, i = CUT.YY(6112); i < count; i += CUT.YY(6116))
            {
                DataItem item = items[i];
                JUT.YY(callback, buffer, bitOffset, item, i);
                bitOffset += item.TotalBits;
            }
        }
        public void Read(byte[] buffer, int offset, FDT callback)
        {
            // Adapts the per-item callback into a per-value one: every element of every item is
            // tried, and the callback sees only the values TryReadValue accepts.
            this.Read(buffer, offset, new EDT((bytes, bitOffset, dataItem, indexOfDataItem) =>
            {
                for (int count = dataItem.ElementCount, i = CUT.YY(7960); i < count; i += CUT.YY(7964))
                {
                    QST value;
                    if (dataItem.TryReadValue(bytes, bitOffset, i, out value))
                    {
                        NUT.YY(callback, value);
                    }
                }
            }));
        }
        public byte[] Write(EDT callback)
        {
            byte[] buffer = new byte[this.Length];
            this.Write(buffer, CUT.YY(6120), callback);
            return buffer;
        }
        public void Write(byte[] buffer, int offset, EDT callback)
        {
            // The ID must be written before Read is called, since Read rejects a buffer whose
            // first byte differs. The data bytes are zeroed so bits the callback does not write
            // end up zero.
            JFT check = LFT.YY<byte>(JFT.YY, buffer, offset, this.Length);
            buffer[offset] = this.ReportID;
            Array.Clear(buffer, offset + CUT.YY(6124), this.Length - CUT.YY(6128));
            this.Read(buffer, offset, callback);
        }
        internal void InvalidateLength()
        {
            this.isLengthValid = (CUT.YY(6132) != 0);
        }
        /// <summary>
        /// Sums every item's TotalBits and turns the bit total into a byte length. The result is
        /// cached until InvalidateLength clears the flag, which happens on collection changes and
        /// on item size changes.
        /// </summary>
        private void ComputeLength()
        {
            if (this.isLengthValid)
            {
                return;
            }
            int bits = CUT.YY(6136);
            using (IEnumerator<DataItem> enumerator = this.DataItems.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    DataItem item = enumerator.Current;
                    bits += item.TotalBits;
                }
            }
            this.length = (bits + CUT.YY(6140)) / CUT.YY(6144) + CUT.YY(6148);
            this.isLengthValid = (CUT.YY(6152) != 0);
        }
        public NST Parent
        {
            get
            {
                return this.parent;
            }
            internal set
            {
                this.parent = value;
            }
        }
        public IList<DataItem> DataItems
        {
            get
            {
                return this.dataItems;
            }
            private set
            {
                this.dataItems = value;
            }
        }
        /// <summary>
        /// Reading Length can trigger a full recomputation when the cache has been invalidated.
        /// </summary>
        public int Length
        {
            get
            {
                this.ComputeLength();
                return this.length;
            }
        }
        public byte ReportID
        {
            get
            {
                return this.reportID;
            }
            set
            {
                this.reportID = value;
            }
        }
        public WST ReportType
        {
            get
            {
                return this.reportType;
            }
            set
            {
                this.reportType = value;
            }
        }
    }
}

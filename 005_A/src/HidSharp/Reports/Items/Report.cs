/*
 * Defines one HID report as an ordered list of data items whose bits are packed back to back after
 * a leading report ID byte. Read walks the items and gives each callback the buffer and that
 * item's starting bit offset. Write clears a buffer, stamps the report ID, then runs the same walk
 * so the callback can fill the fields. The byte length is cached; the item collection and each
 * item's size setters invalidate it. The private collection class keeps each item's Report
 * back-reference in step with membership.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Security;
using ReportScanCallback = HidSharp.Reports.Encodings.BitArrayEncoding;
using ReportValueCallback = HidSharp.DataValueCallback;

namespace HidSharp.Reports.Items
{ 
    public sealed class Report
    {
        private bool _lengthValid;
        private int _length;
        private ReportDescriptor _reportDescriptor;
        private System.Collections.Generic.IList<DataItem> _dataItems;
        private byte _reportID;
        private ReportType _reportType;

        public Report()
        {
            DataItems = new DataItemCollection(this);
        }

        public System.Collections.Generic.IEnumerable<uint> GetAllUsages()
        {
            // Usages are listed item by item in collection order.
            return DataItems.SelectMany(item => item.Usages.GetAllValues());
        }

        public void Read(byte[] buffer, int offset, ReportScanCallback callback)
        {
            Throw.If.Null(buffer).OutOfRange(buffer, offset, Length).Null(callback);
            // The first byte must match ReportID; the data items follow it.
            if (buffer[offset] != ReportID)
            {
                throw new ArgumentException("Report buffer has the incorrect report ID.", "data");
            }

            // Bit positions count from the start of the whole buffer. The +1 skips the report ID
            // byte, so with offset 2 the first item starts at bit 24.
            int bitOffset = (offset + 1) * 8;
            System.Collections.Generic.IList<DataItem> dataItems = DataItems;
            for (int count = dataItems.Count, i = 0; i < count; i = i + 1)
            {
                DataItem dataItem = dataItems[i];
                callback(buffer, bitOffset, dataItem, i);
                // Items are contiguous, so each starts where the previous one's TotalBits ended.
                bitOffset += dataItem.TotalBits;
            }
        }

        public void Read(byte[] buffer, int offset, ReportValueCallback callback)
        {
            // Turns the per-item scan into per-element values. Array elements whose logical value
            // maps to no data index are skipped, so the callback may run fewer than ElementCount
            // times.
            this.Read(buffer, offset, (data, bitOffset, dataItem, indexOfDataItem) =>
            {
                int elementCount = dataItem.ElementCount;
                for (int elementIndex = 0; elementIndex < elementCount; elementIndex = elementIndex + 1)
                {
                    DataValue value;
                    if (dataItem.TryReadValue(data, bitOffset, elementIndex, out value))
                    {
                        callback(value);
                    }
                }
            });
        }

        public byte[] Write(ReportScanCallback callback)
        {
            byte[] buffer = new byte[Length];
            Write(buffer, 0, callback);
            return buffer;
        }

        public void Write(byte[] buffer, int offset, ReportScanCallback callback)
        {
            Throw.If.OutOfRange(buffer, offset, Length);
            buffer[offset] = ReportID;
            // Clears every data byte so fields the callback does not write stay zero.
            Array.Clear(buffer, offset + 1, Length - 1);
            // Reuses the read walk only to compute offsets; here the callback writes into the
            // buffer.
            this.Read(buffer, offset, callback);
        }

        internal void InvalidateBitCount()
        {
            _lengthValid = false;
        }

        private void ComputeLength()
        {
            if (_lengthValid) { return; }
            int totalBits = 0;
            foreach (DataItem dataItem in DataItems)
            {
                totalBits += dataItem.TotalBits;
            }
            // Whole bytes for all item bits plus one for the report ID. Example: items of 12 bits
            // in total give (12 + 7) / 8 + 1 = 3 bytes.
            _length = (totalBits + 7) / 8 + 1;
            _lengthValid = true;
        }

        public ReportDescriptor ReportDescriptor
        {
            get { return _reportDescriptor; }
            internal set { _reportDescriptor = value; }
        }

        public DeviceItem DeviceItem
        {
            get;
            internal set;
        }

        public System.Collections.Generic.IList<DataItem> DataItems
        {
            get { return _dataItems; }
            private set { _dataItems = value; }
        }

        public int Length
        {
            get
            {
                ComputeLength();
                return _length;
            }
        }

        public byte ReportID
        {
            get { return _reportID; }
            set { _reportID = value; }
        }

        public ReportType ReportType
        {
            get { return _reportType; }
            set { _reportType = value; }
        }

        /// <summary>
        /// Every change to the list updates the items' Report references and invalidates the owning
        /// report's cached length.
        /// </summary>
        private sealed class DataItemCollection : System.Collections.ObjectModel.Collection<DataItem>
        {
            private Report _report;

            public DataItemCollection(Report report)
            {
                _report = report;
            }

            protected override void ClearItems()
            {
                foreach (DataItem item in this)
                {
                    item.Report = null;
                }

                base.ClearItems();
                _report.InvalidateBitCount();
            }

            protected override void InsertItem(int index, DataItem item)
            {
                // The item must be non-null and not yet have a Report before it is attached here.
                Throw.If.Null(item).False(item.Report == null);
                item.Report = _report;
                base.InsertItem(index, item);
                _report.InvalidateBitCount();
            }

            protected override void RemoveItem(int index)
            {
                // Detaches the outgoing item before removal so it can later join another report.
                base[index].Report = null;
                base.RemoveItem(index);
                _report.InvalidateBitCount();
            }

            protected override void SetItem(int index, DataItem item)
            {
                // Replacing a slot with the item already in it is allowed even though that item
                // has a Report.
                Throw.If.Null(item).False(item.Report == null || item == base[index]);
                base[index].Report = null;
                item.Report = _report;
                base.SetItem(index, item);
                _report.InvalidateBitCount();
            }
        }
    }
}

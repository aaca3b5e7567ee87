/*
 * Describes one HID report as a report ID byte followed by its fields' bits, packed back to back,
 * and walks a buffer field by field to read or write it. Read checks the ID byte, then passes each
 * field its absolute starting bit. Write zeroes the buffer, stamps the ID and reuses Read, so the
 * callback can fill in the fields. Length is computed lazily and cached. FieldCollection changes,
 * and fields changing their size, reset that cache, and the collection also keeps each field's
 * Report pointing at its owner.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace HidSharp.Platform.Usb
{
    public sealed class HidReport
    {
        private bool _lengthComputed;
        private int _length;
        private HidReportDescriptor _reportDescriptor;
        private IList<HidReportField> _fields;
        private byte _reportID;
        private HidReportType _reportType;

        public HidReport()
        {
            Fields = new FieldCollection(this);
        }

        /// <summary>
        /// Flattens each field's usages in field order.
        /// </summary>
        public IEnumerable<uint> GetAllUsages()
        {
            return Fields.SelectMany(field => field.Usages.GetAllValues());
        }

        /// <summary>
        /// The bit offset counts from the start of the whole array, not from offset. Example:
        /// offset 2 puts the first field at bit 24.
        /// </summary>
        public void Read(byte[] bytes, int offset, HidReportScanCallback callback)
        {
            Throw.If.Null(bytes).OutOfRange(bytes, offset, Length).Null(callback);
            if (bytes[offset] != ReportID)
            {
                throw new ArgumentException("Report ID does not match.", "bytes");
            }

            int bitOffset = (offset + 1) * 8;
            IList<HidReportField> fields = Fields;
            for (int count = fields.Count, i = 0; i < count; i++)
            {
                HidReportField field = fields[i];
                callback(bytes, bitOffset, field, i);
                bitOffset += field.TotalBits;
            }
        }

        public void Read(byte[] bytes, int offset, HidDataValueCallback callback)
        {
            // Emits one value per element that TryReadValue accepts; array elements whose logical
            // value maps to no data index are skipped.
            Read(bytes, offset, new HidReportScanCallback((buffer, bitOffset, field, fieldIndex) =>
            {
                for (int count = field.ElementCount, i = 0; i < count; i++)
                {
                    HidDataValue value;
                    if (field.TryReadValue(buffer, bitOffset, i, out value))
                    {
                        callback(value);
                    }
                }
            }));
        }

        public byte[] Write(HidReportScanCallback callback)
        {
            byte[] bytes = new byte[Length];
            Write(bytes, 0, callback);
            return bytes;
        }

        public void Write(byte[] bytes, int offset, HidReportScanCallback callback)
        {
            Throw.If.OutOfRange(bytes, offset, Length);
            bytes[offset] = ReportID;
            // Clearing first means any bits the callback does not write come out as zero.
            Array.Clear(bytes, offset + 1, Length - 1);
            Read(bytes, offset, callback);
        }

        internal void InvalidateBitCount()
        {
            _lengthComputed = false;
        }

        /// <summary>
        /// Rounds the bits up to whole bytes and adds one byte for the report ID. Example: fields
        /// of 3, 5 and 9 bits give 17 bits, so (17 + 7) / 8 + 1 = 4.
        /// </summary>
        private void ComputeLength()
        {
            if (_lengthComputed) { return; }

            int bits = 0;
            foreach (HidReportField field in Fields)
            {
                bits += field.TotalBits;
            }

            _length = (bits + 7) / 8 + 1;
            _lengthComputed = true;
        }

        public HidReportDescriptor ReportDescriptor
        {
            get { return _reportDescriptor; }
            internal set { _reportDescriptor = value; }
        }

        public IList<HidReportField> Fields
        {
            get { return _fields; }
            private set { _fields = value; }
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

        public HidReportType ReportType
        {
            get { return _reportType; }
            set { _reportType = value; }
        }

        /// <summary>
        /// Enforces that a field belongs to at most one report, and resets the cached length on
        /// every change.
        /// </summary>
        private sealed class FieldCollection : Collection<HidReportField>
        {
            private HidReport _report;

            public FieldCollection(HidReport report)
            {
                _report = report;
            }

            /// <summary>
            /// Detaches each field before the list is emptied, so none keeps pointing at this
            /// report.
            /// </summary>
            protected override void ClearItems()
            {
                foreach (HidReportField field in this)
                {
                    field.Report = null;
                }

                base.ClearItems();
                _report.InvalidateBitCount();
            }

            protected override void InsertItem(int index, HidReportField item)
            {
                // A field that already belongs to a report, including this one, must be removed
                // from it before it can be added.
                Throw.If.Null(item).False(item.Report == null);

                item.Report = _report;
                base.InsertItem(index, item);
                _report.InvalidateBitCount();
            }

            protected override void RemoveItem(int index)
            {
                this[index].Report = null;
                base.RemoveItem(index);
                _report.InvalidateBitCount();
            }

            protected override void SetItem(int index, HidReportField item)
            {
                // Rejects a field that already belongs to a report, unless it is the one being replaced.
                Throw.If.Null(item).False(item.Report == null || item == this[index]);

                this[index].Report = null;
                item.Report = _report;
                base.SetItem(index, item);
                _report.InvalidateBitCount();
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace HidSharp {
    /// <summary>
    /// Decodes input reports for one device item into a flat array of values and queues the indices
    /// whose raw value changed since the previous report with the same report ID. Parsing and
    /// dequeuing lock on one object; GetValue and GetPreviousValue read without it.
    /// </summary>
    public sealed class DeviceItemInputParser {
        private readonly object _syncRoot;
        private readonly DeviceItem _deviceItem;
        private readonly DataValue[] _previousValues;
        private readonly DataValue[] _values;
        private readonly Queue<int> _changedIndices;
        private readonly int[][] _dataItemValueStarts;
        private readonly int[] _reportValueStarts;
        private readonly Dictionary<byte, int> _reportIndices;

        public DeviceItemInputParser (DeviceItem deviceItem) {
            if (deviceItem == null)
                throw new ArgumentNullException("deviceItem");

            this._deviceItem = deviceItem;
            this._changedIndices = new Queue<int>();
            this._reportIndices = new Dictionary<byte, int>();

            var valueCount = 0;
            var dataItemStarts = new List<int[]>();
            // Starts with 0 and gains one entry per report, so report r owns value indices
            // [reportStarts[r], reportStarts[r+1]).
            var reportStarts = new List<int>                { 0 };
            var reportIndex = 0;
            var values = new List<DataValue>();
            foreach (var report in deviceItem.Reports) {
                // A duplicate report ID overwrites the earlier mapping, so only the last report
                // with that ID is ever parsed.
                _reportIndices[report.ReportID] = reportIndex;

                // Same prefix layout per data item: item d owns [itemStarts[d], itemStarts[d+1])
                // within the flat value array.
                var itemStarts = new List<int>            { valueCount };
                foreach (var dataItem in report.DataItems) {
                    var elementCount = dataItem.ElementCount;
                    var usages = dataItem.Usages;
                    var usageCount = usages.Count;
                    // Values are created only when the usage count matches: for arrays, the
                    // logical range must have one usage per value, e.g. min 1, max 4 with 4
                    // usages; otherwise the element count must equal the usage count. Items that
                    // fail get an empty range and are skipped when reading.
                    if (dataItem.IsArray && dataItem.LogicalMaximum - dataItem.LogicalMinimum + 1 == usageCount || !dataItem.IsArray && elementCount == usageCount) {
                        for (var elementIndex = 0; elementIndex < usageCount; elementIndex += 1) {
                            var value = new DataValue { DataItem = dataItem, DataIndex = elementIndex };
                            // Each value starts in its reset state so the first report compares
                            // against that state rather than against zero.
                            Reset(ref value);
                            values.Add(value);
                            valueCount++;
                        }
                    }

                    itemStarts.Add(valueCount);
                }

                reportIndex++;
                dataItemStarts.Add(itemStarts.ToArray());
                reportStarts.Add(valueCount);
            }

            // Two separate copies, so the previous and current arrays never share storage.
            this._previousValues = values.ToArray();
            this._values = values.ToArray();
            this._dataItemValueStarts = dataItemStarts.ToArray();
            this._reportValueStarts = reportStarts.ToArray();

            this._syncRoot = new object();
        }

        /// <summary>
        /// Non-array items reset to LogicalMaximum + 1, one past the logical range (e.g. max 255
        /// gives 256), so any real reading differs from it; array items reset to 0.
        /// </summary>
        private void Reset (ref DataValue value) {
            value.SetLogicalValue((!value.DataItem.IsArray) ?
                (value.DataItem.LogicalMaximum + 1) : 0);
        }

        public bool TryParseReport (byte[] buffer, int offset, Report report) {
            if (buffer == null)
                throw new ArgumentNullException("buffer");
            if (report == null)
                throw new ArgumentNullException("report");
            // The report must fit entirely in the buffer from offset; the subtraction form avoids
            // overflowing offset + length.
            if (offset < 0 || report.Length < 0 || offset > buffer.Length - report.Length)
                throw new ArgumentOutOfRangeException("offset");

            lock (_syncRoot) {
                int reportIndex;
                // Unknown report IDs return false and leave all stored values and the changed
                // queue untouched.
                if (!_reportIndices.TryGetValue(report.ReportID, out reportIndex))
                    return false;

                int start = _reportValueStarts[reportIndex];
                int end = _reportValueStarts[reportIndex + 1];
                int count = end - start;
                // Only this report's slice is snapshotted and reset; values belonging to other
                // reports keep their last state.
                Array.Copy(_values, start, _previousValues, start, count);

                for (int i = start; i < end; i += 1)
                    Reset(ref _values[i]);

                int[] itemStarts = _dataItemValueStarts[reportIndex];
                report.Read(buffer, offset, (readBuffer, readOffset, dataItem, dataItemIndex) => {
                    int itemStart = itemStarts[dataItemIndex];
                    int itemEnd = itemStarts[dataItemIndex + 1];
                    // Data items whose usages did not match at construction own no values.
                    if (itemStart == itemEnd)
                        return;

                    for (int elementIndex = 0, elementCount = dataItem.ElementCount; elementIndex < elementCount; elementIndex += 1) {
                        DataValue value;
                        if (dataItem.TryReadValue(readBuffer, readOffset, elementIndex, out value)) {
                            // The slot comes from the DataIndex that TryReadValue returns, not
                            // from the loop counter.
                            int valueIndex = itemStart + value.DataIndex;
                            _values[valueIndex] = value;
                        }
                    }
                });

                // The queue holds only changes from the most recent successful parse; unread
                // indices from earlier reports are dropped.
                _changedIndices.Clear();

                for (int i = start; i < end; i += 1) {
                    DataValue previousValue = _previousValues[i];
                    DataValue currentValue = _values[i];
                    if (previousValue.GetLogicalValue() != currentValue.GetLogicalValue())
                        _changedIndices.Enqueue(i);
                }
                return true;
            }
        }

        /// <summary>
        /// Indices range from 0 to ValueCount - 1 across all reports.
        /// </summary>
        public DataValue GetPreviousValue (int index) {
            return _previousValues[index];
        }

        public DataValue GetValue (int index) {
            return _values[index];
        }

        public int GetNextChangedIndex () {
            // The check and the dequeue happen under one lock, so -1 means the queue was empty at
            // that moment.
            lock (_syncRoot)
                return HasChanged ?
                    _changedIndices.Dequeue() : -1;
        }

#region Properties

        public DeviceItem DeviceItem {
            get {
                return _deviceItem;
            }
        }

        public int ValueCount {
            get {
                return _values.Length;
            }
        }

        public bool HasChanged {
            get {
                return _changedIndices.Count > 0;
            }
        }

#endregion
    }

#if JGO_REPEAT // DataValue.cs holds the DataValue that is built.
    /// <summary>
    /// Stores one raw reading along with the data item and element it belongs to. A default
    /// instance has no DataItem and counts as invalid.
    /// </summary>
    public struct DataValue {
        public DataItem DataItem {
            get;
            set;
        }

        public int ElementIndex {
            get;
            set;
        }

        private int _rawValue;

        public int GetRawValue () {
            return _rawValue;
        }

        public void SetRawValue (int value) {
            this._rawValue = value;
        }

        public double GetScaledValue () {
            // With no arguments, the value is scaled to the range -0.5 to 0.5.
            return GetScaledValue(-0.5, 0.5);
        }

        public double GetScaledValue (double minimum, double maximum) {
            return DataConvert.ScaledFromRaw(DataItem, GetRawValue(), minimum, maximum);
        }

        public double GetPhysicalValue () {
            return DataConvert.PhysicalFromRaw(DataItem, GetRawValue());
        }

        /// <summary>
        /// Only valid values for items that have a null state can be null; for those items, a raw
        /// value outside the logical range counts as null.
        /// </summary>
        public bool IsNull {
            get {
                if (IsValid) {
                    if (DataItem.HasNullState)
                        return DataConvert.IsOutOfRange(DataItem, GetRawValue());
                    return false;
                }
                return false;
            }
        }

        public bool IsValid {
            get {
                return DataItem != null;
            }
        }

        public Report Report {
            get {
                if (!IsValid)
                    return null;
                return DataItem.Report;
            }
        }

        public IEnumerable<uint> Designators {
            get {
                if (!IsValid)
                    return Enumerable.Empty<uint>();
                return DataItem.Designators.GetValues(ElementIndex);
            }
        }

        public IEnumerable<uint> Strings {
            get {
                if (!IsValid)
                    return Enumerable.Empty<uint>();
                return DataItem.Strings.GetValues(ElementIndex);
            }
        }

        public IEnumerable<uint> Usages {
            get {
                if (!IsValid)
                    return Enumerable.Empty<uint>();
                return DataItem.Usages.GetValues(ElementIndex);
            }
        }
    }
#endif
}

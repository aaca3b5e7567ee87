/*
 * Decodes input reports of a DeviceItem into a flat array of DataValue slots and tracks which
 * slots changed between reads. The constructor lays the slots out report by report and data item
 * by data item, and records running slot counts as offsets. Items whose usage count does not match
 * their values get no slots. TryParseReport copies the report's current range into the previous
 * array, resets the range to the empty state, fills it from the buffer and queues the indices
 * whose logical value differs. Callers then drain GetNextChangedIndex and read slots with GetValue
 * and GetPreviousValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace A
{
	public sealed class DeviceItemInputParser
	{
		private DeviceItem _deviceItem;
		private DataValue[] _previousValues;
		private DataValue[] _currentValues;
		private Queue<int> _changedIndices;
		private int[][] _dataItemOffsets;
		private int[] _reportOffsets;
		/// <summary>
		/// Maps a report ID to the index stored for it while walking the reports, which is used to
		/// look up both offset arrays; if two reports share an ID, the later one overwrites the
		/// entry.
		/// </summary>
		private Dictionary<byte, int> _reportIndices;
		private object _syncRoot;

		public DeviceItemInputParser(DeviceItem deviceItem)
		{
			Throw.If.Null(deviceItem);
			this._deviceItem = deviceItem;
			this._changedIndices = new Queue<int>();
			this._reportIndices = new Dictionary<byte, int>();
			int valueCount = CUT.YY(2152);
			List<int[]> dataItemOffsets = new List<int[]>();
			List<int> reportOffsets = new List<int>
			{
				CUT.YY(2156)
			};
			int reportIndex = CUT.YY(2160);
			List<DataValue> values = new List<DataValue>();
			foreach (Report report in deviceItem.Reports)
			{
				this._reportIndices[report.ReportID] = reportIndex;
				List<int> offsets = new List<int>
				{
					CUT.YY(2164)
				};
				foreach (DataItem dataItem in report.DataItems)
				{
					int elementCount = dataItem.ElementCount;
					Indexes usages = dataItem.Usages;
					int usageCount = usages.Count;
					// A data item gets slots only when its usage list lines up with its values.
					// For arrays, the logical range width (maximum minus minimum plus a constant)
					// must equal the usage count. For variables, the element count must equal it.
					// Otherwise only an offset is recorded and the item's range stays empty.
					if ((dataItem.IsArray && dataItem.LogicalMaximum - dataItem.LogicalMinimum + CUT.YY(2172) == usageCount) || (!dataItem.IsArray && elementCount == usageCount))
					{
						for (int usageIndex = CUT.YY(2176); usageIndex < usageCount; usageIndex += CUT.YY(2184))
						{
							DataValue value = new DataValue
							{
								DataItem = dataItem,
								DataIndex = usageIndex
							};
							this.ClearDataValue(ref value);
							values.Add(value);
							valueCount += CUT.YY(2180);
						}
					}
					offsets.Add(valueCount);
				}
				reportIndex += CUT.YY(2192);
				dataItemOffsets.Add(offsets.ToArray());
				reportOffsets.Add(valueCount);
			}
			this._previousValues = values.ToArray();
			// Two separate arrays are built from the same list, so previous and current values can
			// diverge.
			this._currentValues = values.ToArray();
			this._dataItemOffsets = dataItemOffsets.ToArray();
			this._reportOffsets = reportOffsets.ToArray();
			this._syncRoot = new object();
		}

		// sets the data value to its "empty" state
		private void ClearDataValue(ref DataValue value)
		{
			int logicalValue;
			// Variable items are cleared to a value derived from LogicalMaximum and array items to
			// a fixed value; these empty states are what the change check compares against.
			if (!value.DataItem.IsArray)
			{
				logicalValue = value.DataItem.LogicalMaximum + CUT.YY(2116);
			}
			else
			{
				logicalValue = CUT.YY(2120);
			}
			value.SetLogicalValue(logicalValue);
		}

		public bool TryParseReport(byte[] buffer, int offset, Report report)
		{
			Throw.If.Null(buffer).Null(report).OutOfRange(buffer, offset, report.Length);
			lock (this._syncRoot)
			{
				int reportIndex;
				if (!this._reportIndices.TryGetValue(report.ReportID, out reportIndex))
				{
					return CUT.YY(2124) != 0;
				}
				int start = this._reportOffsets[reportIndex];
				int end = this._reportOffsets[reportIndex + CUT.YY(2128)];
				int length = end - start;
				// Saving the current range before clearing it is what lets the comparison below
				// detect changes; if the steps were swapped, the previous values would just be the
				// cleared state.
				Array.Copy(this._currentValues, start, this._previousValues, start, length);
				for (int i = start; i < end; i += CUT.YY(2132))
				{
					this.ClearDataValue(ref this._currentValues[i]);
				}
				int[] dataItemOffsets = this._dataItemOffsets[reportIndex];
				report.Read(buffer, offset, (data, bitOffset, dataItem, indexOfDataItem) =>
				{
					int valueStart = dataItemOffsets[indexOfDataItem];
					int valueEnd = dataItemOffsets[indexOfDataItem + CUT.YY(7380)];
					// Items that received no slots in the constructor are skipped, since there is
					// nowhere to store their values.
					if (valueStart == valueEnd)
					{
						return;
					}
					for (int count = dataItem.ElementCount, elementIndex = CUT.YY(7384); elementIndex < count; elementIndex += CUT.YY(7388))
					{
						DataValue value;
						if (dataItem.TryReadValue(data, bitOffset, elementIndex, out value))
						{
							// The slot is found from the item's start offset plus the DataIndex
							// returned by TryReadValue, not from elementIndex.
							this._currentValues[valueStart + value.DataIndex] = value;
						}
					}
				});
				// The queue is cleared on every parse that finds the report, so changes not
				// drained before the next report are dropped.
				this._changedIndices.Clear();
				for (int j = start; j < end; j += CUT.YY(2136))
				{
					DataValue previousValue = this._previousValues[j];
					DataValue currentValue = this._currentValues[j];
					if (previousValue.GetLogicalValue() != currentValue.GetLogicalValue())
					{
						this._changedIndices.Enqueue(j);
					}
				}
				return CUT.YY(2140) != 0;
			}
		}

		/// <summary>
		/// Indexes are positions in the flat slot array, from zero up to ValueCount; any index
		/// returned by GetNextChangedIndex can be passed here.
		/// </summary>
		public DataValue GetPreviousValue(int index)
		{
			return this._previousValues[index];
		}

		public DataValue GetValue(int index)
		{
			return this._currentValues[index];
		}

		public int GetNextChangedIndex()
		{
			lock (this._syncRoot)
			{
				if (!this.HasChanged)
				{
					// When nothing is queued, a fixed sentinel is returned instead of dequeuing
					// from an empty queue.
					return CUT.YY(2144);
				}
				return this._changedIndices.Dequeue();
			}
		}

		public DeviceItem DeviceItem
		{
			get
			{
				return this._deviceItem;
			}
		}

		public int ValueCount
		{
			get
			{
				return this._currentValues.Length;
			}
		}

		public bool HasChanged
		{
			get
			{
				return this._changedIndices.Count > CUT.YY(2148);
			}
		}
	}
}

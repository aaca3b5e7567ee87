/*
 * Turns the input reports of a device tree into indexed values and tracks which of them changed.
 * BAR is the root of a CAR/XAR tree, and its child and report collections keep each item's Parent
 * or DeviceItem pointing at its current owner. BAR.QQ creates a YAR over its input reports. YAR
 * lays out one flat value array for all input reports and parses each incoming report into that
 * report's slice under a lock. It queues the indices whose value differs from the previous report,
 * so callers can drain them with EQ().
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace A
{
	public sealed class YAR
	{
		private BAR _deviceItem;
		private ESR[] _previousValues;
		private ESR[] _values;
		/// <summary>
		/// Holds the indices into _values changed by the most recent parsed report; each parse
		/// refills it and EQ() drains it.
		/// </summary>
		private Queue<int> _changedIndices;
		/// <summary>
		/// For each report, holds one boundary into _values after each data item, appended from the
		/// running value count; a data item's values lie between its entry and the next one.
		/// </summary>
		private int[][] _dataItemValueStarts;
		/// <summary>
		/// Holds the boundaries of each report's slice of _values, with one entry appended after
		/// each report; parsing reads entry reportIndex and the one after it as start and stop.
		/// </summary>
		private int[] _reportValueStarts;
		/// <summary>
		/// Maps a ReportID to its position in input-report order; if two reports share an ID, the
		/// later one overwrites the earlier.
		/// </summary>
		private Dictionary<byte, int> _reportIndices;
		private object _syncRoot;

		public YAR(BAR deviceItem)
		{
			PYR.EQ(JYR.Start, deviceItem);
			_deviceItem = deviceItem;
			_changedIndices = new Queue<int>();
			_reportIndices = new Dictionary<byte, int>();

			int valueIndex = VQL.EQ(1980);
			var dataItemValueStarts = new List<int[]>();
			var reportValueStarts = new List<int>() { VQL.EQ(1984) };
			int reportIndex = VQL.EQ(1988);
			var values = new List<ESR>();
			foreach (var report in deviceItem.InputReports)
			{
				_reportIndices[report.ReportID] = reportIndex;

				var itemValueStarts = new List<int>() { VQL.EQ(1992) };
				foreach (var dataItem in report.DataItems)
				{
					int elementCount = dataItem.ElementCount;
					int usageCount = dataItem.Usages.Count;

					// Only data items whose usage count matches their logical range (array items)
					// or their element count (other items) get values. Other items add no values,
					// so their two boundaries are equal and parsing skips them.
					if ((dataItem.IsArray && dataItem.LogicalMaximum - dataItem.LogicalMinimum + VQL.EQ(2000) == usageCount) ||
						(!dataItem.IsArray && elementCount == usageCount))
					{
						for (int i = VQL.EQ(2004); i < usageCount; i += VQL.EQ(2012))
						{
							var value = new ESR { DataItem = dataItem, DataIndex = i };
							ResetValue(ref value);
							values.Add(value);
							valueIndex += VQL.EQ(2008);
						}
					}

					itemValueStarts.Add(valueIndex);
				}

				reportIndex += VQL.EQ(2020);
				dataItemValueStarts.Add(itemValueStarts.ToArray());
				reportValueStarts.Add(valueIndex);
			}

			// The previous and current arrays start as two separate arrays holding the same reset
			// values.
			_previousValues = values.ToArray();
			_values = values.ToArray();
			_dataItemValueStarts = dataItemValueStarts.ToArray();
			_reportValueStarts = reportValueStarts.ToArray();
			_syncRoot = new object();
		}

		/// <summary>
		/// The reset state depends on whether the data item is an array; for other items it is
		/// offset from LogicalMaximum.
		/// </summary>
		private void ResetValue(ref ESR value)
		{
			value.EQ(value.DataItem.IsArray ? VQL.EQ(1948) :
				value.DataItem.LogicalMaximum + VQL.EQ(1944));
		}

		public bool EQ(byte[] buffer, int offset, HEL report)
		{
			PYR.EQ<byte>(PYR.EQ(PYR.EQ(JYR.Start, buffer), report), buffer, offset, report.Length);
			object syncRoot;
			System.Threading.Monitor.Enter(syncRoot = _syncRoot);
			try
			{
				int reportIndex;
				// An unknown report ID returns early, leaving the values and the change queue as
				// they were.
				if (!_reportIndices.TryGetValue(report.ReportID, out reportIndex))
					return VQL.EQ(1952) != 0;

				int start = _reportValueStarts[reportIndex];
				int stop = _reportValueStarts[reportIndex + VQL.EQ(1956)];

				int count = stop - start;
				// Saves this report's slice before resetting it, so _previousValues holds the last
				// parse of this same report; slices of other reports are untouched.
				System.Array.Copy(_values, start, _previousValues, start, count);

				// Resets the slice first, so values the parse below does not fill end up in their
				// reset state rather than stale.
				for (int i = start; i < stop; i += VQL.EQ(1960))
					ResetValue(ref _values[i]);

				var itemValueStarts = _dataItemValueStarts[reportIndex];
				// report.EQ calls back once per data item; each decoded element is stored at its
				// item's start plus the element's DataIndex.
				report.EQ(buffer, offset, (reportBuffer, reportOffset, dataItem, dataItemIndex) =>
				{
					int valueStart = itemValueStarts[dataItemIndex];
					int valueStop = itemValueStarts[dataItemIndex + VQL.EQ(7036)];
					if (valueStart == valueStop)
						return;

					for (int elementCount = dataItem.ElementCount, elementIndex = VQL.EQ(7040); elementIndex < elementCount; elementIndex += VQL.EQ(7044))
					{
						ESR value;
						if (dataItem.QQ(reportBuffer, reportOffset, elementIndex, out value))
						{
							_values[valueStart + value.DataIndex] = value;
						}
					}
				});

				// The queue is cleared for every report, so changes from an earlier report that
				// were not yet drained are dropped.
				_changedIndices.Clear();
				for (int i = start; i < stop; i += VQL.EQ(1964))
				{
					var previous = _previousValues[i];
					var current = _values[i];
					if (previous.EQ() != current.EQ())
						_changedIndices.Enqueue(i);
				}

				return VQL.EQ(1968) != 0;
			}
			finally
			{
				System.Threading.Monitor.Exit(syncRoot);
			}
		}

		/// <summary>
		/// Reads without taking the lock, unlike parsing and draining.
		/// </summary>
		public ESR EQ(int index)
		{
			return _previousValues[index];
		}

		public ESR QQ(int index)
		{
			return _values[index];
		}

		/// <summary>
		/// Dequeues the next changed index, or returns a constant from VQL when nothing is queued.
		/// </summary>
		public int EQ()
		{
			object syncRoot;
			System.Threading.Monitor.Enter(syncRoot = _syncRoot);
			try
			{
				int index;
				if (!HasChanged)
					index = VQL.EQ(1972);
				else
					index = _changedIndices.Dequeue();
				return index;
			}
			finally
			{
				System.Threading.Monitor.Exit(syncRoot);
			}
		}

		public BAR DeviceItem { get { return _deviceItem; } }
		public int ValueCount { get { return _values.Length; } }
		public bool HasChanged { get { return _changedIndices.Count > VQL.EQ(1976); } }
	}

	public class CAR
	{
		private MVR _designatorIndexes;
		private MVR _stringIndexes;
		private MVR _usages;
		private XAR _parent;

		public CAR()
		{
		}

		/// <summary>
		/// Shared read-only list returned by every item that is not an XAR.
		/// </summary>
		private static readonly IList<CAR> EmptyChildItems =
			new ReadOnlyCollection<CAR>(new CAR[VQL.EQ(2024)]);

		public virtual IList<CAR> ChildItems { get { return EmptyChildItems; } }
		public XAR Parent { get { return _parent; } internal set { _parent = value; } }

		/// <summary>
		/// Returns MVR.Unset instead of null when nothing was assigned; assigning null restores
		/// that behavior.
		/// </summary>
		public MVR DesignatorIndexes { get { return _designatorIndexes ?? MVR.Unset; } set { _designatorIndexes = value; } }
		public MVR StringIndexes { get { return _stringIndexes ?? MVR.Unset; } set { _stringIndexes = value; } }
		public MVR Usages { get { return _usages ?? MVR.Unset; } set { _usages = value; } }
	}

	public class XAR : CAR
	{
		private ChildItemCollection _childItems;
		private FJR _collectionType;

		public XAR()
		{
			_childItems = new ChildItemCollection(this);
		}

		public override IList<CAR> ChildItems { get { return _childItems; } }

		public FJR CollectionType { get { return _collectionType; } set { _collectionType = value; } }

		/// <summary>
		/// Keeps Parent in sync with membership. Insertion checks that the item has no parent and
		/// then adopts it, while removal and clearing detach items.
		/// </summary>
		private sealed class ChildItemCollection : Collection<CAR>
		{
			private XAR _owner;
			public ChildItemCollection(XAR owner) { _owner = owner; }
			protected override void ClearItems() { foreach (var item in this) item.Parent = null; base.ClearItems(); }

			protected override void InsertItem(int index, CAR item)
			{
				PYR.EQ(PYR.EQ(JYR.Start, item), item.Parent == null);
				item.Parent = _owner; base.InsertItem(index, item);
			}

			protected override void RemoveItem(int index)
			{ this[index].Parent = null; base.RemoveItem(index); }

			protected override void SetItem(int index, CAR item)
			{
				// Putting the same item back in place is allowed. The old item is detached before
				// the new one is adopted, so in that case Parent ends up still set.
				PYR.EQ(PYR.EQ(JYR.Start, item), item.Parent == null || item == this[index]);
				this[index].Parent = null; item.Parent = _owner; base.SetItem(index, item);
			}
		}
	}

	public sealed class BAR : XAR
	{
		private ReportCollection _reports;

		public BAR()
		{
			_reports = new ReportCollection(this);
		}

		public YAR QQ()
		{
			return new YAR(this);
		}

		public IList<HEL> Reports { get { return _reports; } }
		/// <summary>
		/// Compares the report type as an int against a VQL constant; each access lazily re-filters
		/// Reports.
		/// </summary>
		public IEnumerable<HEL> InputReports { get { return Reports.Where(r => (int)r.ReportType == VQL.EQ(2028)); } }
		public IEnumerable<HEL> OutputReports { get { return Reports.Where(r => (int)r.ReportType == VQL.EQ(2032)); } }
		public IEnumerable<HEL> FeatureReports { get { return Reports.Where(r => (int)r.ReportType == VQL.EQ(2036)); } }

		/// <summary>
		/// Mirrors ChildItemCollection for reports, keeping each HEL's DeviceItem set to the owning
		/// BAR.
		/// </summary>
		private sealed class ReportCollection : Collection<HEL>
		{
			private BAR _owner;
			public ReportCollection(BAR owner) { _owner = owner; }
			protected override void ClearItems() { foreach (var item in this) item.DeviceItem = null; base.ClearItems(); }

			protected override void InsertItem(int index, HEL item)
			{
				PYR.EQ(PYR.EQ(JYR.Start, item), item.DeviceItem == null);
				item.DeviceItem = _owner; base.InsertItem(index, item);
			}

			protected override void RemoveItem(int index)
			{ this[index].DeviceItem = null; base.RemoveItem(index); }

			protected override void SetItem(int index, HEL item)
			{
				PYR.EQ(PYR.EQ(JYR.Start, item), item.DeviceItem == null || item == this[index]);
				this[index].DeviceItem = null; item.DeviceItem = _owner; base.SetItem(index, item);
			}
		}
	}
}

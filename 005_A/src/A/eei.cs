/*
 * Models a report descriptor as a tree of items that tracks each item's parent and owns a list of
 * reports. DeviceItemInputParser turns every input report's items into one flat array of DataValue
 * slots. On each parse it keeps the old values of the parsed report's range, resets the current
 * ones, and lets the report write new values back through ParseDataItem. It then queues the
 * indices that changed, and GetNextChangedIndex drains that queue. The file also holds the
 * DataValue struct, an abstract BLE descriptor, and a cloneable option bag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace A
{
	public sealed class DeviceItemInputParser
	{
		private ReportDescriptor _reportDescriptor;
		/// <summary>
		/// Parallel arrays of the same length indexed by flat slot number. Slot positions are fixed
		/// by the constructor.
		/// </summary>
		private DataValue[] _previousValues, _currentValues;
		private Queue<int> _changedIndices;
		/// <summary>
		/// For each report, the start of every item's slots in the flat array, followed by a
		/// trailing end entry.
		/// </summary>
		private int[][] _reportItemOffsets;
		/// <summary>
		/// Running totals with a leading start value. Entry k is where report k's slots begin and
		/// entry k+1 is where they end.
		/// </summary>
		private int[] _reportValueOffsets;
		private Dictionary<byte, int> _reportIndexById;
		private object _syncRoot;

		public DeviceItemInputParser(ReportDescriptor report)
		{
			ISR.FX<ReportDescriptor>(ESR.FX, report);
			this._reportDescriptor = report;
			this._changedIndices = new Queue<int>();

			this._reportIndexById = new Dictionary<byte, int>();
			var entriesLength = LMR.FX(2152);
			var currentReportOffsets = new List<int[]>();
			var currentReportLengthSums = new List<int> {
				LMR.FX(2156)
			};
			var currentReportIndex = LMR.FX(2160);

			var entriesList = new List<DataValue>();
			foreach (var r in report.InputReports)
			{
				// Reports that share an ID overwrite the earlier mapping, so only the last of them
				// is reachable from TryParseReport.
				this._reportIndexById[r.FX] = currentReportIndex;

				var itemOffsets = new List<int> {
					entriesLength
				};
				var itemOffsetsIndex = LMR.FX(2168);
				foreach (var i in r.FX)
				{
					var itemBitLength = i.CX;
					var itemBitSize = i.Usages.CX;

					// An item gets slots only when its usage count matches: for OX items that is
					// JX minus RX plus a constant, otherwise the bit length CX. Items that fail
					// this add no slots, so their start and end offsets are equal, and
					// ParseDataItem returns early on exactly that.
					if ((i.OX && i.JX - i.RX + LMR.FX(2172) == itemBitSize) || (!i.OX && itemBitLength == itemBitSize))
					{
						for (int item = LMR.FX(2176); item < itemBitSize; item += LMR.FX(2184))
						{
							var value = new DataValue
							{
								DataItem = i,
								Index = item
							};
							this.ResetValue(ref value);
							entriesList.Add(value);
							entriesLength += LMR.FX(2180);
						}
					}

					itemOffsetsIndex += LMR.FX(2188);
					itemOffsets.Add(entriesLength);
				}

				currentReportIndex += LMR.FX(2192);
				currentReportOffsets.Add(itemOffsets.ToArray());
				currentReportLengthSums.Add(entriesLength);
			}

			// Each ToArray call makes its own array, so previous and current values never share
			// storage.
			this._previousValues = entriesList.ToArray();
			this._currentValues = entriesList.ToArray();
			this._reportItemOffsets = currentReportOffsets.ToArray();
			this._reportValueOffsets = currentReportLengthSums.ToArray();
			this._syncRoot = new object();
		}

		void ResetValue(ref DataValue value)
		{
			// Gives a slot its default raw value: JX plus a constant for non-OX items, a constant
			// for OX items. Slots the report does not write keep this value after a parse.
			value.SetRawValue(!value.DataItem.OX ? (value.DataItem.JX + LMR.FX(2116)) : LMR.FX(2120));
		}

		public bool TryParseReport(byte[] buffer, int offset, KHR report)
		{
			ISR.FX<byte>(ISR.FX<KHR>(ISR.FX<byte[]>(ESR.FX, buffer), report), buffer, offset, report.FX);

			lock (this._syncRoot)
			{
				int arrayOffset;
				// An unknown report ID returns before any value or the change queue is touched.
				if (!this._reportIndexById.TryGetValue(report.FX, out arrayOffset))
				{
					return LMR.FX(2124) != 0;
				}

				var entryStart = this._reportValueOffsets[arrayOffset];
				var entryEnd = this._reportValueOffsets[arrayOffset + LMR.FX(2128)];
				var entriesByDataLength = entryEnd - entryStart;
				// Only this report's range is snapshotted. Previous values of other reports keep
				// whatever they held after their own last parse.
				Array.Copy(this._currentValues, entryStart, this._previousValues, entryStart, entriesByDataLength);
				for (int i = entryStart; i < entryEnd; i += LMR.FX(2132))
				{
					this.ResetValue(ref this._currentValues[i]);
				}
				var offsets = this._reportItemOffsets[arrayOffset];
				// The lambda captures this report's item offsets, so ParseDataItem can find slots
				// from the item index the report passes in.
				report.FX(buffer, offset, new WHR((data, dataOffset, dataItem, itemIndex) => this.ParseDataItem(offsets, data, dataOffset, dataItem, itemIndex)));
				// Clearing first means the queue holds only the changes from this parse. Indices
				// not yet read from an earlier parse are dropped.
				this._changedIndices.Clear();
				for (int i = entryStart; i < entryEnd; i += LMR.FX(2136))
				{
					var previous = this._previousValues[i];
					var current = this._currentValues[i];
					if (previous.GetRawValue() != current.GetRawValue())
					{
						this._changedIndices.Enqueue(i);
					}
				}
				return LMR.FX(2140) != 0;
			}
		}

		void ParseDataItem(int[] offsets, byte[] buffer, int offset, NHR dataItem, int itemIndex)
		{
			// itemIndex must be the item's position within the report, in the same order the
			// constructor walked.
			var lsum = offsets[itemIndex];
			var lsumEnd = offsets[itemIndex + LMR.FX(7344)];
			if (lsum == lsumEnd)
			{
				return;
			}

			for (int i = LMR.FX(7348), itemCount = dataItem.CX; i < itemCount; i += LMR.FX(7352))
			{
				var value = default(DataValue);
				// Values that dataItem.XX does not decode leave the slot at its reset value.
				// Decoded ones are stored at the item's start plus their own Index.
				if (!dataItem.XX(buffer, offset, i, out value))
				{
					continue;
				}
				var valueIndex = lsum + value.Index;
				this._currentValues[valueIndex] = value;
			}
		}

		public DataValue GetPreviousValue(int index)
		{
			// Takes a flat slot index, such as one returned by GetNextChangedIndex. These reads do
			// not lock.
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
				// A constant is returned when the queue is empty. Otherwise indices come out in
				// the order they were queued.
				if (this.HasChanged == false)
					return LMR.FX(2144);

				return this._changedIndices.Dequeue();
			}
		}

		public ReportDescriptor ReportDescriptor
		{
			get
			{
				return this._reportDescriptor;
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
				return this._changedIndices.Count > LMR.FX(2148);
			}
		}
	}

	public class DescriptorItem
	{
		private NLR _designators, _strings, _usages;
		private DescriptorCollectionItem _parent;

		/// <summary>
		/// One read-only list is shared by all leaf items, so adding to a leaf's Children throws
		/// NotSupportedException.
		/// </summary>
		private static readonly IList<DescriptorItem> EmptyChildren = new ReadOnlyCollection<DescriptorItem>(new DescriptorItem[LMR.FX(2196)]);

		public virtual IList<DescriptorItem> Children
		{
			get
			{
				return EmptyChildren;
			}
		}

		public DescriptorCollectionItem Parent
		{
			get
			{
				return this._parent;
			}

			internal set
			{
				this._parent = value;
			}
		}

		public NLR Designators { get
			{
				var value = this._designators;
				// The Designators, Strings and Usages getters never return null and substitute
				// NLR.OX while the field is unset.
				return value ?? NLR.OX;
			}
			set
			{
				this._designators = value;
			}
		}

		public NLR Strings { get
			{
				var value = this._strings;
				return value ?? NLR.OX;
			}
			set
			{
				this._strings = value;
			}
		}

		public NLR Usages { get
			{
				var value = this._usages;
				return value ?? NLR.OX;
			}
			set
			{
				this._usages = value;
			}
		}
	}

	public class DescriptorCollectionItem : DescriptorItem
	{
		private ChildCollection _children;
		private PPR _collectionType;

		public DescriptorCollectionItem()
		{
			this._children = new ChildCollection(this);
		}

		public override IList<DescriptorItem> Children
		{
			get
			{
				return this._children;
			}
		}

		public PPR CollectionType
		{
			get
			{
				return this._collectionType;
			}
			set
			{
				this._collectionType = value;
			}
		}

		/// <summary>
		/// Keeps each child's Parent in step with membership. Insert checks the item through ISR.FX
		/// against having no parent and then attaches it to the owner. Remove and Clear set Parent
		/// back to null.
		/// </summary>
		private sealed class ChildCollection : Collection<DescriptorItem>
		{
			private DescriptorCollectionItem _owner;

			public ChildCollection(DescriptorCollectionItem owner)
			{
				this._owner = owner;
			}

			protected override void ClearItems()
			{
				foreach (var i in this)
				{
					i.Parent = null;
				}
				base.ClearItems();
			}

			protected override void InsertItem(int index, DescriptorItem item)
			{
				ISR.FX(ISR.FX<DescriptorItem>(ESR.FX, item), item.Parent == null);

				item.Parent = this._owner;
				base.InsertItem(index, item);
			}

			protected override void RemoveItem(int index)
			{
				this[index].Parent = null;
				base.RemoveItem(index);
			}

			protected override void SetItem(int index, DescriptorItem item)
			{
				// Replacing a slot with the same item is allowed. The old item is detached first
				// and then attached again, so its Parent remains the owner.
				ISR.FX(ISR.FX<DescriptorItem>(ESR.FX, item), item.Parent == null || item == this[index]);
				this[index].Parent = null;
				item.Parent = this._owner;
				base.SetItem(index, item);
			}
		}
	}

	public sealed class ReportDescriptor : DescriptorCollectionItem
	{
		private ReportCollection _reports;

		public ReportDescriptor()
		{
			this._reports = new ReportCollection(this);
		}

		public DeviceItemInputParser CreateDeviceItemInputParser()
		{
			return new DeviceItemInputParser(this);
		}

		public IList<KHR> Reports
		{
			get
			{
				return this._reports;
			}
		}

		/// <summary>
		/// The filters compare each report's FX cast to int against LMR constants. They run lazily
		/// on every enumeration, so a parser sees the reports present when it is built.
		/// </summary>
		public IEnumerable<KHR> InputReports { get { return this.Reports.Where(x => (int)x.FX == LMR.FX(2200)); } }
		public IEnumerable<KHR> OutputReports { get { return this.Reports.Where(x => (int)x.FX == LMR.FX(2204)); } }
		public IEnumerable<KHR> FeatureReports { get { return this.Reports.Where(x => (int)x.FX == LMR.FX(2208)); } }

		/// <summary>
		/// Does the same bookkeeping as ChildCollection, using the report's FX as the owner link.
		/// </summary>
		private sealed class ReportCollection : Collection<KHR>
		{
			private ReportDescriptor _owner;

			public ReportCollection(ReportDescriptor owner)
			{
				this._owner = owner;
			}

			protected override void ClearItems()
			{
				foreach (var i in this)
				{
					i.FX = null;
				}
				base.ClearItems();
			}

			protected override void InsertItem(int index, KHR item)
			{
				ISR.FX(ISR.FX<KHR>(ESR.FX, item), item.FX == null);

				item.FX = this._owner;
				base.InsertItem(index, item);
			}

			protected override void RemoveItem(int index)
			{
				this[index].FX = null;
				base.RemoveItem(index);
			}

			protected override void SetItem(int index, KHR item)
			{
				ISR.FX(ISR.FX<KHR>(ESR.FX, item), item.FX == null || item == this[index]);
				this[index].FX = null;
				item.FX = this._owner;
				base.SetItem(index, item);
			}
		}
	}

	/// <summary>
	/// A struct, so values read from the parser are copies and changing them does not affect the
	/// stored slots.
	/// </summary>
	public struct DataValue
	{
		private int _rawValue; private NHR _dataItem; private int _index;

		public int GetRawValue()
		{
			return this._rawValue;
		}

		public void SetRawValue(int value)
		{
			this._rawValue = value;
		}

		public double GetFractionalValue()
		{
			// Scales the raw value into the range given by two LMR.ael constants through
			// GetScaledValue.
			return this.GetScaledValue(LMR.ael(2212), LMR.ael(2220));
		}

		public double GetScaledValue(double minimum, double maximum)
		{
			return LZR.OX(this.DataItem, GetRawValue(), minimum, maximum);
		}

		public double GetPhysicalValue()
		{
			return LZR.CX(this.DataItem, GetRawValue());
		}

		public NHR DataItem { get
			{
				return this._dataItem;
			}
			set
			{
				this._dataItem = value;
			}
		}

		public int Index { get
			{
				return this._index;
			}
			set
			{
				this._index = value;
			}
		}

		public bool IsValid { get
			{
				// Returns constants when there is no data item or its RX flag is false. Only
				// otherwise does it defer to LZR.afh.
				if (this.HasDataItem == false)
					return LMR.FX(2232) != 0;

				if (this.DataItem.RX == false)
					return LMR.FX(2228) != 0;

				return LZR.afh(this.DataItem, GetRawValue());
			}
		}

		public bool HasDataItem { get
			{
				return (this.DataItem == null ? 1 : 0) == LMR.FX(2236);
			}
		}

		public KHR Report { get
			{
				if (this.HasDataItem == false)
					return null;

				return this.DataItem.XX;
			}
		}

		/// <summary>
		/// These return empty sequences when no data item is set. Otherwise they look up this
		/// value's Index in the item's lists.
		/// </summary>
		public IEnumerable<uint> Designators { get { return this.HasDataItem == false ? Enumerable.Empty<uint>() : this.DataItem.Designators.XX(this.Index); } }
		public IEnumerable<uint> Strings { get { return this.HasDataItem == false ? Enumerable.Empty<uint>() : this.DataItem.Strings.XX(this.Index); } }
		public IEnumerable<uint> Usages { get { return this.HasDataItem == false ? Enumerable.Empty<uint>() : this.DataItem.Usages.XX(this.Index); } }
	}

	public abstract class BleDescriptor
	{
		public abstract GUR Uuid { get; }

		public override string ToString()
		{
			return this.Uuid.ToString();
		}
	}

	public sealed class OpenConfiguration : ICloneable
	{
		private Dictionary<YYR, object> _options;

		public OpenConfiguration()
		{
			this._options = new Dictionary<YYR, object>();
		}

		private OpenConfiguration(Dictionary<YYR, object> options)
		{
			// Copies the dictionary entries, so clones can add or remove options on their own but
			// share the option value objects.
			this._options = new Dictionary<YYR, object>(options);
		}

		public OpenConfiguration Clone()
		{
			return new OpenConfiguration(this._options);
		}

		object ICloneable.Clone()
		{
			return this.Clone();
		}

		public object GetOption(YYR option)
		{
			ISR.FX<YYR>(ESR.FX, option, GMR.FX(5337));

			var val = (object)null;
			if (!this._options.TryGetValue(option, out val))
			{
				// An option that was never set yields its own FX value instead of null.
				return option.FX;
			}
			return val;
		}

		public IEnumerable<YYR> GetOptionsList()
		{
			// Returns the live key collection, so it reflects later SetOption calls, and changing
			// options while enumerating it throws.
			return this._options.Keys;
		}

		public bool IsOptionSet(YYR option)
		{
			ISR.FX<YYR>(ESR.FX, option, GMR.FX(5337));
			return this._options.ContainsKey(option);
		}

		public void SetOption(YYR option, object val)
		{
			ISR.FX<YYR>(ESR.FX, option, GMR.FX(5337));
			// A null value removes the option, so IsOptionSet reports false afterwards and
			// GetOption falls back to the default.
			if (val != null)
			{
				this._options[option] = val;
			}
			else
			{
				this._options.Remove(option);
			}
		}
	}
}

/*
 * Holds one decoded report value: a raw logical integer plus the DataItem and the index it came
 * from. DataConvert computes scaled and physical readings on demand from the stored logical value
 * and the item. The designator, string and usage lists are looked up in the item at DataIndex.
 * Members that need the item check IsValid first and return null or an empty sequence when it is
 * missing.
 */
using System.Collections.Generic;
using System.Linq;

namespace A
{
	public struct DataValue
	{
		private int _logicalValue;
		private DataItem _dataItem;
		private int _dataIndex;

		public int GetLogicalValue()
		{
			return this._logicalValue;
		}

		public void SetLogicalValue(int value)
		{
			this._logicalValue = value;
		}

		public double GetScaledValue()
		{
			return this.GetScaledValue(CUT.ael(2212), CUT.ael(2220));
		}

		public double GetScaledValue(double minimum, double maximum)
		{
			return DataConvert.ScaledFromLogical(this.DataItem, this.GetLogicalValue(), minimum, maximum);
		}

		public double GetPhysicalValue()
		{
			return DataConvert.PhysicalFromLogical(this.DataItem, this.GetLogicalValue());
		}

		public DataItem DataItem
		{
			get
			{
				return this._dataItem;
			}
			set
			{
				this._dataItem = value;
			}
		}

		public int DataIndex
		{
			get
			{
				return this._dataIndex;
			}
			set
			{
				this._dataIndex = value;
			}
		}

		public bool IsNull
		{
			get
			{
				if (this.IsValid)
				{
					// When the item declares a null state, a logical value that DataConvert
					// reports as out of the logical range counts as null.
					if (this.DataItem.HasNullState)
					{
						return DataConvert.IsLogicalOutOfRange(this.DataItem, this.GetLogicalValue());
					}
					return CUT.YY(2228) != 0;
				}
				return CUT.YY(2232) != 0;
			}
		}

		public bool IsValid
		{
			get
			{
				return (this.DataItem == null ? 1 : 0) == CUT.YY(2236);
			}
		}

		public Report Report
		{
			get
			{
				if (!this.IsValid)
				{
					return null;
				}
				return this.DataItem.Report;
			}
		}

		public IEnumerable<uint> Designators
		{
			get
			{
				if (!this.IsValid)
				{
					return Enumerable.Empty<uint>();
				}
				// DataIndex selects which entry of the item's designator list applies to this
				// value.
				return this.DataItem.Designators.GetValues(this.DataIndex);
			}
		}

		public IEnumerable<uint> Strings
		{
			get
			{
				if (!this.IsValid)
				{
					return Enumerable.Empty<uint>();
				}
				return this.DataItem.Strings.GetValues(this.DataIndex);
			}
		}

		public IEnumerable<uint> Usages
		{
			get
			{
				if (!this.IsValid)
				{
					return Enumerable.Empty<uint>();
				}
				return this.DataItem.Usages.GetValues(this.DataIndex);
			}
		}
	}
}

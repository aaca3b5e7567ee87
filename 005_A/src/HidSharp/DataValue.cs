/*
 * Holds one decoded value: the data item it came from, its index within that item, and its logical
 * integer. Physical and scaled readings are worked out on demand through DataConvert, from the
 * stored logical value and the item's bounds. Usages, strings and designators are looked up in the
 * item's descriptor indexes at DataIndex. A value whose DataItem is null is invalid; it has no
 * report and returns empty lists.
 */
namespace HidSharp
{
    using System.Collections.Generic;
    using System.Linq;

    public struct DataValue
    {
        int _logicalValue;

        public int GetLogicalValue()
        {
            return _logicalValue;
        }

        public void SetLogicalValue(int value)
        {
            _logicalValue = value;
        }

        /// <summary>
        /// Maps the logical range onto 0..1, so the logical midpoint gives about 0.5. Out-of-range
        /// values give NaN.
        /// </summary>
        public double GetScaledValue()
        {
            return GetScaledValue(0, 1);
        }

        public double GetScaledValue(double minimum, double maximum)
        {
            return DataConvert.PhysicalFromLogical(DataItem, GetLogicalValue(), minimum, maximum);
        }

        public double GetPhysicalValue()
        {
            return DataConvert.PhysicalFromLogical(DataItem, GetLogicalValue());
        }

        public DataItem DataItem
        {
            get;
            set;
        }

        public int DataIndex
        {
            get;
            set;
        }

        /// <summary>
        /// True only when the item is set, declares a null state, and holds a logical value outside
        /// its logical bounds.
        /// </summary>
        public bool IsNull
        {
            get
            {
                if (IsValid)
                {
                    if (DataItem.HasNullState)
                    {
                        return DataConvert.IsLogicalOutOfRange(DataItem, GetLogicalValue());
                    }

                    return false;
                }

                return false;
            }
        }

        public bool IsValid
        {
            get { return DataItem != null; }
        }

        public Report Report
        {
            get
            {
                if (!IsValid) { return null; }
                return DataItem.Report;
            }
        }

        public IEnumerable<uint> Usages
        {
            get
            {
                if (!IsValid) { return Enumerable.Empty<uint>(); }
                // The cast requires DataItem to be a DescriptorItem. DataIndex picks the entry
                // within its usage indexes, and Strings and Designators below do the same.
                return ((DescriptorItem)DataItem).Usages.GetValuesFromIndex(DataIndex);
            }
        }

        public IEnumerable<uint> Strings
        {
            get
            {
                if (!IsValid) { return Enumerable.Empty<uint>(); }
                return ((DescriptorItem)DataItem).Strings.GetValuesFromIndex(DataIndex);
            }
        }

        public IEnumerable<uint> Designators
        {
            get
            {
                if (!IsValid) { return Enumerable.Empty<uint>(); }
                return ((DescriptorItem)DataItem).Designators.GetValuesFromIndex(DataIndex);
            }
        }
    }
}

/*
 * Holds one decoded HID value along with the DataItem and usage position it came from, and derives
 * physical, logical and index views from it on demand. The raw number is stored through
 * SetPreExecute, and every conversion passes it together with DataItem to ValueConverter. A
 * default instance has no DataItem, so ResultExists is false and the index properties yield empty
 * sequences.
 */
using System.Collections.Generic;
using System.Linq;

namespace HidSharp
{
    public struct CompiledResult
    {
        /// <summary>
        /// Raw value as read from the report. CompiledState sets it to 0 for array items and to
        /// LogicalMaximum + 1 otherwise, until a read replaces it.
        /// </summary>
        int _preExecute;
        
        public int PreExecute()
        {
            return _preExecute;
        }
        
        public void SetPreExecute(int value)
        {
            _preExecute = value;
        }

        /// <summary>
        /// Uses the fixed range 0 to 1 as the physical bounds.
        /// </summary>
        public double GetResultAsPhysical()
        {
            return GetPhysicalValue(0, 1);
        }

        public double GetPhysicalValue(double minimum, double maximum)
        {
            return ValueConverter.GetPhysicalValue(DataItem, PreExecute(), minimum, maximum);
        }

        public double GetResultAsLogical()
        {
            return ValueConverter.GetLogicalValue(DataItem, PreExecute());
        }
        
        /// <summary>
        /// False when there is no DataItem. When the item has a null state, the raw value must also
        /// pass ValueConverter.IsDefined; otherwise any value counts.
        /// </summary>
        public bool ResultExists
        {
            get
            {
                if (!ResultItemExists)
                {
                    return false;
                }
                else if (DataItem.HasNull)
                {
                    return ValueConverter.IsDefined(DataItem, PreExecute());
                }

                return true;
            }
        }
        
        public DataItem DataItem
        {
            get;
            set;
        }
        
        /// <summary>
        /// Position of this result's usage within its DataItem, which CompiledState assigns as 0,
        /// 1, 2 and so on. It is the key passed to each of the item's index tables.
        /// </summary>
        public int BitOffset
        {
            get;
            set;
        }

        public bool ResultItemExists
        {
            get
            {
                return DataItem != null;
            }
        }

        public ReportDescriptor Report
        {
            get
            {
                if (!ResultItemExists)
                    return null;

                return DataItem.Report;
            }
        }
        
        /// <summary>
        /// Each of the three index properties returns an empty sequence instead of dereferencing a
        /// missing DataItem.
        /// </summary>
        public IEnumerable<uint> Designators
        {
            get
            {
                if (!ResultItemExists)
                    return Enumerable.Empty<uint>();

                return DataItem.DesignatorIndexes.GetIndexes(BitOffset);
            }
        }

        public IEnumerable<uint> Strings
        {
            get
            {
                if (!ResultItemExists)
                    return Enumerable.Empty<uint>();

                return DataItem.StringIndexes.GetIndexes(BitOffset);
            }
        }

        public IEnumerable<uint> Usages
        {
            get
            {
                if (!ResultItemExists)
                    return Enumerable.Empty<uint>();

                return DataItem.Usages.GetIndexes(BitOffset);
            }
        }
    }
}

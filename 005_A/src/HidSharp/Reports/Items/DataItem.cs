/*
 * Describes one data field of a HID report and reads and writes its values inside a report buffer.
 * It also keeps the sizes and scaling that depend on its settings. Each element occupies
 * ElementBits bits, least significant bit first, placed one after another from a bit offset that
 * the owning Report supplies. Changing ElementCount or ElementBits recomputes TotalBits and tells
 * the owning Report to recompute its length. Changing the physical limits or the unit exponent
 * recomputes the cached scaled physical values. Flags determine the array, variable, relative and
 * preferred-state properties, and from those ExpectedUsageType picks a control kind.
 */
using System.Security;

namespace HidSharp.Reports.Items
{ 
    public sealed class DataItem : DescriptorItem
    {
        /// <summary>
        /// _totalBits, _unitMultiplier, _physicalRange and the three scaled fields are caches,
        /// rebuilt only by UpdateTotalBits and UpdateScaling when their inputs are set.
        /// </summary>
        private int _elementCount;
        private int _elementBits;
        private int _physicalMinimum;
        private int _physicalMaximum;
        private int _unitExponent;
        private int _totalBits;
        private double _unitMultiplier;
        private int _physicalRange;
        private double _scaledPhysicalMinimum;
        private double _scaledPhysicalMaximum;
        private double _scaledPhysicalRange;
        private DataItemFlags _flags;
        private bool _isLogicalSigned;
        private int _logicalMinimum;
        private int _logicalMaximum;
        private Report _report;
        private Unit _unit;

        public DataItem()
        {
            // Going through the setter runs UpdateScaling, so the multiplier starts at 10^0 = 1
            // instead of the field default 0, which would scale every physical value to 0.
            UnitExponent = 0;
        }

        public int ReadLogical(byte[] buffer, int bitOffset, int elementIndex)
        {
            // Unsigned items return the raw bits unchanged; signed items hand the conversion to
            // DataConvert.LogicalFromRaw.
            uint rawValue = ReadRaw(buffer, bitOffset, elementIndex);

            if (!IsLogicalSigned)
            {
                return (int)rawValue;
            }

            return DataConvert.LogicalFromRaw(this, rawValue);
        }

        public uint ReadRaw(byte[] buffer, int bitOffset, int elementIndex)
        {
            // Checks that elementIndex lies inside ElementCount before any buffer byte is touched.
            Throw.If.Null(buffer).OutOfRange(ElementCount, elementIndex, "reportBytes");
            uint rawValue = 0;
            // At most 32 bits are read, because the result is a uint; any extra bits of a wider
            // element are ignored.
            int totalBits = System.Math.Min(ElementBits, 32);
            // Elements are packed back to back, so element n starts n * ElementBits bits after the
            // item's own offset.
            bitOffset += elementIndex * ElementBits;
            int i = 0;
            while (i < totalBits)
            {
                // Bit b of the buffer is bit (b & 7) of byte (b >> 3). Example: ElementBits 3,
                // bitOffset 8, elementIndex 2 starts at bit 14, which is byte 1 bit 6. The next
                // bits are byte 1 bit 7 and then byte 2 bit 0.
                int byteIndex = bitOffset >> 3;
                byte mask = (byte)(1 << (bitOffset & 7));
                // The i-th bit read becomes bit i of the result, so the first buffer bit is the
                // least significant.
                rawValue |= (uint)((buffer[byteIndex] & mask) == 0 ? 0 : 1 << i);
                i += 1;
                bitOffset += 1;
            }
            return rawValue;
        }

        /// <summary>
        /// For array items the value carries the data index computed from the logical value as DataIndex and -1 as its
        /// logical value. It returns false when the logical value maps to no data index.
        /// </summary>
        public bool TryReadValue(byte[] buffer, int bitOffset, int elementIndex, out DataValue value)
        {
            value = default(DataValue);

            // The element is read once, and the flags then decide whether it is an index selector
            // (array) or a value (variable).
            int logicalValue = ReadLogical(buffer, bitOffset, elementIndex);
            if (IsArray)
            {
                int dataIndex = DataConvert.DataIndexFromLogical(this, logicalValue);
                // Array elements whose logical value has no matching data index produce no value;
                // Report.Read relies on this to skip them.
                if (dataIndex < 0) { return false; }
                value.DataItem = this;
                value.DataIndex = dataIndex;
                value.SetLogicalValue(-1);
            }
            else
            {
                value.DataItem = this;
                // For variable items, each element is its own data index.
                value.DataIndex = elementIndex;
                value.SetLogicalValue(logicalValue);
            }

            return true;
        }

        public void WriteLogical(byte[] buffer, int bitOffset, int elementIndex, int logicalValue)
        {
            // Signed items are first turned into their raw bit pattern by
            // DataConvert.RawFromLogical; unsigned values are written bit for bit.
            WriteRaw(buffer, bitOffset, elementIndex, (uint)(IsLogicalSigned ? (int)DataConvert.RawFromLogical(this, logicalValue) : logicalValue));
        }

        public void WriteRaw(byte[] buffer, int bitOffset, int elementIndex, uint rawValue)
        {
            Throw.If.Null(buffer).OutOfRange(ElementCount, elementIndex, "reportBytes");
            int totalBits = System.Math.Min(ElementBits, 32);
            // Uses the same layout as ReadRaw, so a value written here reads back at the same
            // offset and element.
            bitOffset += elementIndex * ElementBits;
            int i = 0;
            while (i < totalBits)
            {
                int byteIndex = bitOffset >> 3;
                uint mask = (uint)(1 << (bitOffset & 7));
                // Each bit is set or cleared one at a time, so neighbouring bits in shared bytes
                // keep their values.
                if (((long)rawValue & 1 << i) != 0)
                    buffer[byteIndex] |= (byte)mask;
                else
                    buffer[byteIndex] &= (byte)~mask;
                i += 1;
                bitOffset += 1;
            }
        }

        /// <summary>
        /// The owning Report caches its byte length, so every size change must invalidate it.
        /// </summary>
        private void UpdateTotalBits()
        {
            _totalBits = ElementCount * ElementBits;
            if (Report != null) { Report.InvalidateBitCount(); }
        }

        private void UpdateScaling()
        {
            // Example: UnitExponent -2, PhysicalMinimum 0, PhysicalMaximum 255 give multiplier
            // 0.01, scaled minimum 0, scaled maximum 2.55 and scaled range 2.55.
            _unitMultiplier = System.Math.Pow(10, UnitExponent);
            _physicalRange = PhysicalMaximum - PhysicalMinimum;
            _scaledPhysicalMinimum = PhysicalMinimum * UnitMultiplier;
            _scaledPhysicalMaximum = PhysicalMaximum * UnitMultiplier;
            _scaledPhysicalRange = ScaledPhysicalMaximum - ScaledPhysicalMinimum;
        }

        public int TotalBits
        {
            get { return _totalBits; }
        }

        public int ElementCount
        {
            get { return _elementCount; }
            set
            {
                // Negative counts are rejected because TotalBits and the report length are built
                // from this value.
                Throw.If.Negative(value, "value");
                _elementCount = value;
                UpdateTotalBits();
            }
        }

        public int ElementBits
        {
            get { return _elementBits; }
            set
            {
                Throw.If.Negative(value, "value");
                _elementBits = value;
                UpdateTotalBits();
            }
        }

        public DataItemFlags Flags
        {
            get { return _flags; }
            set { _flags = value; }
        }

        public bool HasNullState
        {
            get { return (DataItemFlags.NullState == (Flags & DataItemFlags.NullState) ? 1 : 0) == 1; }
        }

        public bool HasPreferredState
        {
            // There is a preferred state when the NoPreferred bit is clear.
            get { return DataItemFlags.None == (Flags & DataItemFlags.NoPreferred); }
        }

        public bool IsArray
        {
            // Array is the opposite of Variable, so every item is exactly one of the two.
            get { return (IsVariable ? 1 : 0) == 0; }
        }

        public bool IsVariable
        {
            get { return (DataItemFlags.Variable == (Flags & DataItemFlags.Variable) ? 1 : 0) == 1; }
        }

        public bool IsButton
        {
            get
            {
                // Evaluates to IsArray, so this is true exactly for array items.
                if (IsArray != false) { return IsArray; }
                return 0 != 0;
            }
        }

        public bool IsConstant
        {
            get { return (DataItemFlags.Constant == (Flags & DataItemFlags.Constant) ? 1 : 0) == 1; }
        }

        public bool IsAbsolute
        {
            // Absolute is the opposite of Relative.
            get { return (IsRelative ? 1 : 0) == 0; }
        }

        public bool IsRelative
        {
            get { return (DataItemFlags.Relative == (Flags & DataItemFlags.Relative) ? 1 : 0) == 1; }
        }

        public ExpectedUsageType ExpectedUsageType
        {
            // Non-constant array items map as follows: absolute with a preferred state to
            // PushButton, absolute without one to ToggleButton, and relative with one to OneShot.
            // A non-constant variable item gives UpDown only when it is relative, has a preferred
            // state, is at least 2 bits wide, and its logical range is exactly -1 to 1. Every
            // other combination gives None.
            get
            {
                if (IsConstant == false)
                {
                    if (IsButton == true)
                    {
                        if (IsAbsolute == true)
                        {
                            if (HasPreferredState == true)
                            {
                                return ExpectedUsageType.PushButton;
                            }
                        }
                        if (IsAbsolute == true)
                        {
                            if (HasPreferredState == false)
                            {
                                return ExpectedUsageType.ToggleButton;
                            }
                        }
                        if (IsRelative == true)
                        {
                            if (HasPreferredState == true)
                            {
                                return ExpectedUsageType.OneShot;
                            }
                        }
                    }
                    else if (IsVariable == true)
                    {
                        if (IsRelative == true)
                        {
                            if (HasPreferredState == true)
                            {
                                // ElementBits must reach 2 here, enough to hold the signed range
                                // -1 to 1.
                                if (ElementBits >= 2)
                                {
                                    if (-LogicalMinimum == LogicalMaximum)
                                    {
                                        if (LogicalMaximum >= -128)
                                        {
                                            if (LogicalMaximum == 1)
                                            {
                                                return ExpectedUsageType.UpDown;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return ExpectedUsageType.None;
            }
        }

        public bool IsLogicalSigned
        {
            get { return _isLogicalSigned; }
            set { _isLogicalSigned = value; }
        }

        public int LogicalMinimum
        {
            get { return _logicalMinimum; }
            set { _logicalMinimum = value; }
        }

        public int LogicalMaximum
        {
            get { return _logicalMaximum; }
            set { _logicalMaximum = value; }
        }

        public int LogicalRange
        {
            // Example: LogicalMinimum -1 and LogicalMaximum 1 give 2.
            get { return LogicalMaximum - LogicalMinimum; }
        }

        public double ScaledPhysicalMinimum
        {
            get { return _scaledPhysicalMinimum; }
        }

        public double ScaledPhysicalMaximum
        {
            get { return _scaledPhysicalMaximum; }
        }

        public double ScaledPhysicalRange
        {
            get { return _scaledPhysicalRange; }
        }

        public int PhysicalMinimum
        {
            get { return _physicalMinimum; }
            set
            {
                _physicalMinimum = value;
                UpdateScaling();
            }
        }

        public int PhysicalMaximum
        {
            get { return _physicalMaximum; }
            set
            {
                _physicalMaximum = value;
                UpdateScaling();
            }
        }

        public int PhysicalRange
        {
            get { return _physicalRange; }
        }

        public Report Report
        {
            get { return _report; }
            // Set only by the owning report's item collection, which keeps this back-reference
            // consistent with membership.
            internal set { _report = value; }
        }

        public Unit Unit
        {
            get { return _unit; }
            set { _unit = value; }
        }

        public int UnitExponent
        {
            get { return _unitExponent; }
            set
            {
                _unitExponent = value;
                UpdateScaling();
            }
        }

        private double UnitMultiplier
        {
            get { return _unitMultiplier; }
        }
    }
}

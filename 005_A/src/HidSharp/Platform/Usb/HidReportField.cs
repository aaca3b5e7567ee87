/*
 * Describes one field of a HID report: ElementCount elements of ElementBits bits each, plus flags,
 * logical limits and physical scaling. ReadRaw and WriteRaw move bits least-significant first from
 * a given bit offset, and the logical and value readers build on them, passing signed fields
 * through HidDataConvert. Setting the element count or size refreshes TotalBits and resets the
 * owning report's cached length. Setting a raw physical limit or the unit exponent recomputes the
 * physical minimum, maximum and range.
 */
using System;

namespace HidSharp.Platform.Usb
{
    public sealed class HidReportField : HidDescriptorItem
    {
        private int _elementCount;
        private int _elementBits;
        private int _rawPhysicalMinimum;
        private int _rawPhysicalMaximum;
        private int _unitExponent;
        private int _totalBits;
        private double _unitMultiplier;
        private int _rawPhysicalRange;
        private double _physicalMinimum;
        private double _physicalMaximum;
        private double _physicalRange;
        private HidDataItemFlags _flags;
        private bool _isLogicalSigned;
        private int _logicalMinimum;
        private int _logicalMaximum;
        private HidReport _report;
        private HidUnit _unit;

        public HidReportField()
        {
            // Sets the multiplier to 10^0 = 1 at once; left at its default of 0, it would make
            // every physical value 0 until an exponent was set.
            UnitExponent = 0;
        }

        public int ReadLogical(byte[] buffer, int bitOffset, int elementIndex)
        {
            uint rawValue = ReadRaw(buffer, bitOffset, elementIndex);
            // Unsigned fields use the raw bits as they are; only signed fields go through
            // HidDataConvert.
            if (!IsLogicalSigned) { return (int)rawValue; }
            return HidDataConvert.LogicalFromRaw(this, rawValue);
        }

        public uint ReadRaw(byte[] buffer, int bitOffset, int elementIndex)
        {
            Throw.If.Null(buffer).OutOfRange(ElementCount, elementIndex, 1);

            uint rawValue = 0;
            // Reads at most 32 bits, so a wider element yields only its low 32 bits. Example:
            // ElementBits 4, element 1 and bitOffset 8 read bits 12 to 15, the high nibble of
            // buffer[1].
            int totalBits = Math.Min(ElementBits, 32);
            bitOffset += elementIndex * ElementBits;
            for (int i = 0; i < totalBits; i++, bitOffset++)
            {
                int byteStart = bitOffset >> 3;
                byte bitMask = (byte)(1 << (bitOffset & 7));
                // Bit i of the result comes from bit (bitOffset & 7) of its byte, so lower buffer
                // bits land in lower result bits.
                rawValue |= (buffer[byteStart] & bitMask) != 0 ? (1u << i) : 0;
            }
            return rawValue;
        }

        public bool TryReadValue(byte[] buffer, int bitOffset, int elementIndex, out HidDataValue value)
        {
            value = default(HidDataValue);

            int logicalValue = ReadLogical(buffer, bitOffset, elementIndex);
            // For an array field, DataIndexFromLogical turns the logical value into a data index.
            // A negative result returns false, and a match is reported with logical value 1.
            if (IsArray)
            {
                int dataIndex = HidDataConvert.DataIndexFromLogical(this, logicalValue);
                if (dataIndex < 0) { return false; }

                value.DataItem = this;
                value.DataIndex = dataIndex;
                value.SetLogicalValue(1);
            }
            else
            {
                value.DataItem = this;
                // Variable fields report the element position itself as the data index.
                value.DataIndex = elementIndex;
                value.SetLogicalValue(logicalValue);
            }
            return true;
        }

        public void WriteLogical(byte[] buffer, int bitOffset, int elementIndex, int logicalValue)
        {
            // Mirrors ReadLogical: unsigned fields store the int's bit pattern directly.
            int rawValue = !IsLogicalSigned ? logicalValue : (int)HidDataConvert.RawFromLogical(this, logicalValue);
            WriteRaw(buffer, bitOffset, elementIndex, (uint)rawValue);
        }

        public void WriteRaw(byte[] buffer, int bitOffset, int elementIndex, uint rawValue)
        {
            Throw.If.Null(buffer).OutOfRange(ElementCount, elementIndex, 1);

            int totalBits = Math.Min(ElementBits, 32);
            bitOffset += elementIndex * ElementBits;
            for (int i = 0; i < totalBits; i++, bitOffset++)
            {
                int byteStart = bitOffset >> 3;
                uint bitMask = (uint)(1 << (bitOffset & 7));
                // Sets or clears each bit one at a time, so bits outside this element keep their
                // values.
                if ((rawValue & (1u << i)) != 0)
                {
                    buffer[byteStart] |= (byte)bitMask;
                }
                else
                {
                    buffer[byteStart] &= (byte)~bitMask;
                }
            }
        }

        private void UpdateTotalBits()
        {
            _totalBits = ElementCount * ElementBits;
            // Keeps the report's Length consistent with this field's size.
            if (Report != null) { Report.InvalidateBitCount(); }
        }

        private void UpdatePhysicalValues()
        {
            // Example: raw limits 0 and 255 with exponent -2 give multiplier 0.01, physical
            // minimum 0, maximum 2.55 and range 2.55.
            _unitMultiplier = Math.Pow(10, (double)UnitExponent);
            _rawPhysicalRange = RawPhysicalMaximum - RawPhysicalMinimum;
            _physicalMinimum = RawPhysicalMinimum * UnitMultiplier;
            _physicalMaximum = RawPhysicalMaximum * UnitMultiplier;
            _physicalRange = PhysicalMaximum - PhysicalMinimum;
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
                // A negative count or width throws; either setter refreshes TotalBits at once.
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

        public HidDataItemFlags Flags
        {
            get { return _flags; }
            set { _flags = value; }
        }

        public bool HasNullState
        {
            get { return (Flags & HidDataItemFlags.NullState) != 0; }
        }

        /// <summary>
        /// True when the NoPreferred flag is clear.
        /// </summary>
        public bool HasPreferredState
        {
            get { return (Flags & HidDataItemFlags.NoPreferred) == 0; }
        }

        public bool IsArray
        {
            get { return !IsVariable; }
        }

        public bool IsVariable
        {
            get { return (Flags & HidDataItemFlags.Variable) != 0; }
        }

        public bool IsBoolean
        {
            get
            {
                // Array fields always count as boolean; variable fields count only when each
                // element is one bit.
                if (ElementBits != 1) { return IsArray; }
                return true;
            }
        }

        public bool IsConstant
        {
            get { return (Flags & HidDataItemFlags.Constant) != 0; }
        }

        public bool IsAbsolute
        {
            get { return !IsRelative; }
        }

        public bool IsRelative
        {
            get { return (Flags & HidDataItemFlags.Relative) != 0; }
        }

        public HidExpectedUsageType ExpectedUsageType
        {
            get
            {
                // Constant fields always get Default. For boolean fields, absolute with a
                // preferred state is PushButton, absolute without is ToggleButton, relative with
                // is OneShot, and relative without falls through to Default.
                if (!IsConstant)
                {
                    if (IsBoolean)
                    {
                        if (IsAbsolute && HasPreferredState) { return HidExpectedUsageType.PushButton; }
                        if (IsAbsolute && !HasPreferredState) { return HidExpectedUsageType.ToggleButton; }
                        if (IsRelative && HasPreferredState) { return HidExpectedUsageType.OneShot; }
                    }
                    else if (IsVariable)
                    {
                        // Reached only for variable fields whose elements are not one bit.
                        // Together, the checks require at least 2 bits and logical limits of
                        // exactly -1 and 1.
                        if (IsRelative && HasPreferredState && ElementBits >= 2 &&
                            -LogicalMinimum == LogicalMaximum && LogicalMaximum >= 1 && LogicalMaximum == 1)
                        {
                            return HidExpectedUsageType.UpDown;
                        }
                    }
                }

                return HidExpectedUsageType.Default;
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
            // Example: limits -127 and 127 give 254.
            get { return LogicalMaximum - LogicalMinimum; }
        }

        /// <summary>
        /// Derived values with no setter, refreshed whenever a raw limit or UnitExponent is set.
        /// </summary>
        public double PhysicalMinimum
        {
            get { return _physicalMinimum; }
        }

        public double PhysicalMaximum
        {
            get { return _physicalMaximum; }
        }

        public double PhysicalRange
        {
            get { return _physicalRange; }
        }

        public int RawPhysicalMinimum
        {
            get { return _rawPhysicalMinimum; }
            set
            {
                _rawPhysicalMinimum = value;
                UpdatePhysicalValues();
            }
        }

        public int RawPhysicalMaximum
        {
            get { return _rawPhysicalMaximum; }
            set
            {
                _rawPhysicalMaximum = value;
                UpdatePhysicalValues();
            }
        }

        public int RawPhysicalRange
        {
            get { return _rawPhysicalRange; }
        }

        public HidReport Report
        {
            get { return _report; }
            // FieldCollection sets this as the field joins a report and clears it as the field
            // leaves.
            internal set { _report = value; }
        }

        public HidUnit Unit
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
                UpdatePhysicalValues();
            }
        }

        private double UnitMultiplier
        {
            get { return _unitMultiplier; }
        }
    }
}

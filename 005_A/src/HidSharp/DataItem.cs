/*
 * Models one data field of a report: its element count and bit width, its flag bits, and its
 * logical and physical value ranges. It also moves element values in and out of byte buffers at
 * arbitrary bit offsets. Setters keep the cached state current: changing the count or width
 * recomputes TotalBits and notifies the owning Report, and changing a raw physical bound or the
 * exponent rescales the physical bounds. ReadRaw and WriteRaw do the bit work, ReadLogical and
 * WriteLogical add a signed conversion through DataConvert when IsLogicalSigned is set, and
 * TryReadValue wraps a logical read into a DataValue. The flag-derived properties all feed
 * ExpectedUsageType.
 */
using System;

namespace HidSharp
{
    public sealed class DataItem : DescriptorItem
    {
        private int elementCount;
        private int elementBits;
        private int rawPhysicalMinimum;
        private int rawPhysicalMaximum;
        private int unitExponent;
        private int totalBits;
        private double unitMultiplier;
        private int rawPhysicalRange;
        private double physicalMinimum;
        private double physicalMaximum;
        private double physicalRange;
        private DataItemFlags flags;
        private bool isLogicalSigned;
        private int logicalMinimum;
        private int logicalMaximum;
        private Report report;
        private Unit unit;

        public DataItem()
        {
            // UnitExponent is set through its property rather than its field so that
            // UpdatePhysicalValues runs. This means unitMultiplier is computed before any raw
            // physical bound is assigned.
            UnitExponent = ConstantTable.Int32(4492);
        }

        /// <summary>
        /// Builds on ReadRaw and adds only the signed conversion, so the null and range checks all
        /// come from ReadRaw.
        /// </summary>
        public int ReadLogical(byte[] buffer, int bitOffset, int elementIndex)
        {
            uint rawValue = ReadRaw(buffer, bitOffset, elementIndex);
            if (!IsLogicalSigned) { return (int)rawValue; }
            return DataConvert.LogicalFromRaw(this, rawValue);
        }

        public uint ReadRaw(byte[] buffer, int bitOffset, int elementIndex)
        {
            // buffer goes through a null check, and elementIndex through a range check against
            // ElementCount, before any bit is read.
            ThrowExtensions.OutOfRange(ThrowExtensions.Null<byte[]>(Throw.If, buffer), ElementCount, elementIndex, ConstantTable.Int32(4264));

            uint value = (uint)ConstantTable.Int32(4268);
            // The element width is capped by a table constant, and bits beyond that cap are never
            // read.
            int bitCount = MathHelper.Min(ElementBits, ConstantTable.Int32(4272));
            // Elements are packed back to back, so element n starts n*ElementBits bits past
            // bitOffset. For example, with ElementBits 8, elementIndex 3 and bitOffset 4, the read
            // starts at bit 28.
            bitOffset += elementIndex * ElementBits;

            for (int i = ConstantTable.Int32(4276); i < bitCount; i += ConstantTable.Int32(4308), bitOffset += ConstantTable.Int32(4312))
            {
                // The byte comes from the shifted bitOffset and the bit inside it from the masked
                // low bits of bitOffset. Because of this, one element can span a byte boundary.
                int byteIndex = bitOffset >> ConstantTable.Int32(4280);
                byte mask = (byte)(ConstantTable.Int32(4284) << (bitOffset & ConstantTable.Int32(4288) & ConstantTable.Int32(4292)));
                int bit = (buffer[byteIndex] & mask) == 0
                    ? ConstantTable.Int32(4296)
                    : ConstantTable.Int32(4300) << (i & ConstantTable.Int32(4304));
                value |= (uint)bit;
            }

            return value;
        }

        /// <summary>
        /// For array items the logical value is a usage selector. A value whose index is below the
        /// limit gives false and leaves value as default. Otherwise ElementIndex holds the index
        /// computed from that logical value and the stored value comes from a table constant.
        /// </summary>
        public bool TryReadValue(byte[] buffer, int bitOffset, int elementIndex, out DataValue value)
        {
            // value is reset first so that the out parameter is assigned on every return path,
            // including the early one.
            value = default(DataValue);
            int logicalValue = ReadLogical(buffer, bitOffset, elementIndex);

            if (IsArray)
            {
                int index = DataConvert.DataIndexFromLogical(this, logicalValue);
                // An index below the table limit returns early and leaves value at its default,
                // with no DataItem set.
                if (index < ConstantTable.Int32(4316)) { return ConstantTable.Int32(4320) != 0; }

                value.DataItem = this;
                // In array mode ElementIndex holds the index computed from the logical value, not
                // the element position passed in.
                value.ElementIndex = index;
                value.SetLogicalValue(ConstantTable.Int32(4324));
            }
            else
            {
                // Variable items keep the caller's element position and the logical value just
                // read.
                value.DataItem = this;
                value.ElementIndex = elementIndex;
                value.SetLogicalValue(logicalValue);
            }

            return ConstantTable.Int32(4328) != 0;
        }

        public void WriteLogical(byte[] buffer, int bitOffset, int elementIndex, int logicalValue)
        {
            // Mirrors ReadLogical: unsigned items write the logical value's bits unchanged, while
            // signed items go through DataConvert.RawFromLogical first.
            int rawValue = !IsLogicalSigned ? logicalValue : (int)DataConvert.RawFromLogical(this, logicalValue);
            WriteRaw(buffer, bitOffset, elementIndex, (uint)rawValue);
        }

        public void WriteRaw(byte[] buffer, int bitOffset, int elementIndex, uint rawValue)
        {
            ThrowExtensions.OutOfRange(ThrowExtensions.Null<byte[]>(Throw.If, buffer), ElementCount, elementIndex, ConstantTable.Int32(4332));

            // Uses the same width cap and element addressing as ReadRaw, so a value written and
            // then read back with the same arguments covers the same bits.
            int bitCount = MathHelper.Min(ElementBits, ConstantTable.Int32(4336));
            bitOffset += elementIndex * ElementBits;

            for (int i = ConstantTable.Int32(4340); i < bitCount; i += ConstantTable.Int32(4372), bitOffset += ConstantTable.Int32(4376))
            {
                int byteIndex = bitOffset >> ConstantTable.Int32(4344);
                uint mask = (uint)(ConstantTable.Int32(4348) << (bitOffset & ConstantTable.Int32(4352) & ConstantTable.Int32(4356)));

                // Each destination bit is set or cleared to match the tested bit of rawValue. Only
                // the masked bit of the byte changes, so neighbouring fields that share the byte
                // keep their bits.
                if (((long)rawValue & (ConstantTable.Int32(4360) << (i & ConstantTable.Int32(4364)))) != ConstantTable.Int32(4368))
                {
                    buffer[byteIndex] |= (byte)mask;
                }
                else
                {
                    buffer[byteIndex] &= (byte)~mask;
                }
            }
        }

        /// <summary>
        /// Both size setters call this method. TotalBits is cached, so it stays current only
        /// because every write to elementCount or elementBits passes through here; for example, 3
        /// elements of 8 bits give 24.
        /// </summary>
        private void UpdateTotalBits()
        {
            totalBits = ElementCount * ElementBits;
            // The owning Report is told only after the new total is stored, so it sees the updated
            // TotalBits.
            if (Report != null) { Report.OnDataItemChanged(); }
        }

        /// <summary>
        /// Order matters here. The multiplier is computed first because both scaled bounds use it,
        /// and physicalRange comes last because it reads the two scaled bounds. Raw bounds of -10
        /// and 50 give a rawPhysicalRange of 60.
        /// </summary>
        private void UpdatePhysicalValues()
        {
            unitMultiplier = MathHelper.Pow(ConstantTable.Double(4380), UnitExponent);
            rawPhysicalRange = RawPhysicalMaximum - RawPhysicalMinimum;
            physicalMinimum = RawPhysicalMinimum * UnitMultiplier;
            physicalMaximum = RawPhysicalMaximum * UnitMultiplier;
            physicalRange = PhysicalMaximum - PhysicalMinimum;
        }

        public int TotalBits
        {
            get { return totalBits; }
        }

        public int ElementCount
        {
            get { return elementCount; }
            set
            {
                // A negative count goes to ThrowExtensions.Negative before the field is stored.
                ThrowExtensions.Negative(Throw.If, value, StringTable.Get(2277));
                elementCount = value;
                UpdateTotalBits();
            }
        }

        public int ElementBits
        {
            get { return elementBits; }
            set
            {
                ThrowExtensions.Negative(Throw.If, value, StringTable.Get(2277));
                elementBits = value;
                UpdateTotalBits();
            }
        }

        public DataItemFlags Flags
        {
            get { return flags; }
            set { flags = value; }
        }

        public bool HasNullState
        {
            get { return (ConstantTable.Int32(4388) == ((int)(uint)Flags & ConstantTable.Int32(4392)) ? 1 : 0) == ConstantTable.Int32(4396); }
        }

        public bool HasPreferredState
        {
            get { return ConstantTable.Int32(4400) == ((int)(uint)Flags & ConstantTable.Int32(4404)); }
        }

        public bool IsArray
        {
            // IsArray is derived only from IsVariable and has no flag test of its own. IsAbsolute
            // relates to IsRelative in the same way.
            get { return (IsVariable ? 1 : 0) == ConstantTable.Int32(4408); }
        }

        public bool IsVariable
        {
            get { return (ConstantTable.Int32(4412) == ((int)(uint)Flags & ConstantTable.Int32(4416)) ? 1 : 0) == ConstantTable.Int32(4420); }
        }

        public bool IsBoolean
        {
            get
            {
                // An item whose width differs from the table constant counts as boolean only when
                // it is an array.
                if (ElementBits != ConstantTable.Int32(4424)) { return IsArray; }
                return ConstantTable.Int32(4428) != 0;
            }
        }

        public bool IsConstant
        {
            get { return (ConstantTable.Int32(4432) == ((int)(uint)Flags & ConstantTable.Int32(4436)) ? 1 : 0) == ConstantTable.Int32(4440); }
        }

        public bool IsAbsolute
        {
            get { return (IsRelative ? 1 : 0) == ConstantTable.Int32(4444); }
        }

        public bool IsRelative
        {
            get { return (ConstantTable.Int32(4448) == ((int)(uint)Flags & ConstantTable.Int32(4452)) ? 1 : 0) == ConstantTable.Int32(4456); }
        }

        public ExpectedUsageType ExpectedUsageType
        {
            get
            {
                // Constant items skip every test and get the final default.
                if (!IsConstant)
                {
                    if (IsBoolean)
                    {
                        if (IsAbsolute && HasPreferredState) { return (ExpectedUsageType)ConstantTable.Int32(4460); }
                        if (IsAbsolute && !HasPreferredState) { return (ExpectedUsageType)ConstantTable.Int32(4464); }
                        // A boolean item that matches none of these three combinations falls
                        // through to the default.
                        if (IsRelative && HasPreferredState) { return (ExpectedUsageType)ConstantTable.Int32(4468); }
                    }
                    else if (IsVariable)
                    {
                        // Requires a symmetric logical range, such as -1 to 1 where
                        // -LogicalMinimum equals LogicalMaximum. It also needs a minimum width and
                        // an exact maximum, both from the table.
                        if (IsRelative && HasPreferredState
                            && ElementBits >= ConstantTable.Int32(4472)
                            && -LogicalMinimum == LogicalMaximum
                            && LogicalMaximum >= ConstantTable.Int32(4476)
                            && LogicalMaximum == ConstantTable.Int32(4480))
                        {
                            return (ExpectedUsageType)ConstantTable.Int32(4484);
                        }
                    }
                }
                return (ExpectedUsageType)ConstantTable.Int32(4488);
            }
        }

        public bool IsLogicalSigned
        {
            get { return isLogicalSigned; }
            set { isLogicalSigned = value; }
        }

        public int LogicalMinimum
        {
            get { return logicalMinimum; }
            set { logicalMinimum = value; }
        }

        public int LogicalMaximum
        {
            get { return logicalMaximum; }
            set { logicalMaximum = value; }
        }

        public int LogicalRange
        {
            // Computed on every read rather than cached; -127 to 127 gives 254. In an unchecked
            // context, extreme bounds such as int.MinValue to int.MaxValue wrap to -1.
            get { return LogicalMaximum - LogicalMinimum; }
        }

        public double PhysicalMinimum
        {
            get { return physicalMinimum; }
        }

        public double PhysicalMaximum
        {
            get { return physicalMaximum; }
        }

        public double PhysicalRange
        {
            get { return physicalRange; }
        }

        public int RawPhysicalMinimum
        {
            get { return rawPhysicalMinimum; }
            set
            {
                // Each raw bound setter recomputes all physical values. The two bounds can
                // therefore be assigned in either order, and the derived values match once both
                // are set.
                rawPhysicalMinimum = value;
                UpdatePhysicalValues();
            }
        }

        public int RawPhysicalMaximum
        {
            get { return rawPhysicalMaximum; }
            set
            {
                rawPhysicalMaximum = value;
                UpdatePhysicalValues();
            }
        }

        public int RawPhysicalRange
        {
            get { return rawPhysicalRange; }
        }

        public Report Report
        {
            get { return report; }
            // Only code in this assembly attaches an item to a Report. Once attached, size changes
            // call that Report's OnDataItemChanged.
            internal set { report = value; }
        }

        public Unit Unit
        {
            get { return unit; }
            set { unit = value; }
        }

        public int UnitExponent
        {
            get { return unitExponent; }
            set
            {
                unitExponent = value;
                UpdatePhysicalValues();
            }
        }

        /// <summary>
        /// Kept private, so callers see only the scaled bounds and never the factor itself.
        /// </summary>
        private double UnitMultiplier
        {
            get { return unitMultiplier; }
        }
    }
}

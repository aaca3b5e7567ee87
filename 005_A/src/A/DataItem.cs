/*
 * DataItem describes one field of a report and reads and writes its elements as bit-packed values
 * in a byte array. Each element occupies ElementBits consecutive bits, and elements follow one
 * another from a caller-supplied bit offset. Setting ElementCount or ElementBits recomputes
 * TotalBits and tells the owning Report that its cached length is stale. Setting either raw
 * physical bound or UnitExponent recomputes the scaled physical minimum, maximum and range. The
 * Flags bits drive the IsArray, IsVariable, IsRelative and related predicates, and Kind combines
 * those predicates into one classification.
 */
using System;

namespace A
{
    public sealed class DataItem : IST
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
        private KFT flags;
        private bool isLogicalSigned;
        private int logicalMinimum;
        private int logicalMaximum;
        private Report report;
        private RRT unit;
        /// <summary>
        /// Assigning UnitExponent through its setter, not the field, also runs
        /// UpdatePhysicalValues, so the derived physical fields are set from the start.
        /// </summary>
        public DataItem()
        {
            UnitExponent = CUT.YY(6100);
        }
        /// <summary>
        /// Unsigned fields return the raw bits unchanged; signed fields hand the raw bits to CST.YY
        /// to produce the logical value.
        /// </summary>
        public int ReadLogical(byte[] buffer, int bitOffset, int elementIndex)
        {
            uint rawValue = ReadRaw(buffer, bitOffset, elementIndex);
            if (!IsLogicalSigned)
            {
                return (int)rawValue;
            }
            return CST.YY(this, rawValue);
        }
        /// <summary>
        /// Assembles an element bit by bit, taking input bits in ascending offset order and placing
        /// each one at the result position given by the loop counter, so the first bit read lands
        /// lowest. The number of bits read is the smaller of ElementBits and a fixed cap.
        /// </summary>
        public uint ReadRaw(byte[] buffer, int bitOffset, int elementIndex)
        {
            JFT check = LFT.YY(LFT.YY<byte[]>(JFT.YY, buffer), ElementCount, elementIndex, CUT.YY(5872));
            uint value = (uint)CUT.YY(5876);
            int bits = System.Math.Min(ElementBits, CUT.YY(5880));
            // Moves to the requested element. For example, element 2 of a field with 8-bit
            // elements starts 16 bits past bitOffset.
            bitOffset += elementIndex * ElementBits;
            int bit = CUT.YY(5884);
            while (bit < bits)
            {
                // The right shift turns the running bit offset into the index of the byte that
                // holds it, and the mask picks that bit within the byte.
                int byteIndex = bitOffset >> CUT.YY(5888);
                byte mask = (byte)(CUT.YY(5892) << (bitOffset & CUT.YY(5896) & CUT.YY(5900)));
                uint previous = value;
                int bitValue;
                if ((buffer[byteIndex] & mask) == 0)
                {
                    bitValue = CUT.YY(5904);
                }
                else
                {
                    bitValue = CUT.YY(5908) << (bit & CUT.YY(5912));
                }
                value = previous | (uint)bitValue;
                bit += CUT.YY(5916);
                bitOffset += CUT.YY(5920);
            }
            return value;
        }
        /// <summary>
        /// The out value starts as default and is filled only on the paths that reach the final
        /// return.
        /// </summary>
        public bool TryReadValue(byte[] buffer, int bitOffset, int elementIndex, out QST value)
        {
            value = default(QST);
            int logicalValue = ReadLogical(buffer, bitOffset, elementIndex);
            if (IsArray)
            {
                // For array fields the logical value is mapped through CST.YY to an index. Below
                // the threshold the method returns early and value stays default.
                int index = CST.YY(this, logicalValue);
                if (index < CUT.YY(5924))
                {
                    return CUT.YY(5928) != 0;
                }
                // For an array field the computed array index is stored in PY, where a variable
                // field stores the element index.
                value.YY = this;
                value.PY = index;
                value.YY(CUT.YY(5932));
            }
            else
            {
                value.YY = this;
                value.PY = elementIndex;
                value.YY(logicalValue);
            }
            return CUT.YY(5936) != 0;
        }
        /// <summary>
        /// Mirrors ReadLogical: unsigned values are written as is, and signed ones go through
        /// CST.PY before reaching WriteRaw.
        /// </summary>
        public void WriteLogical(byte[] buffer, int bitOffset, int elementIndex, int logicalValue)
        {
            int rawValue;
            if (!IsLogicalSigned)
            {
                rawValue = logicalValue;
            }
            else
            {
                rawValue = (int)CST.PY(this, logicalValue);
            }
            this.WriteRaw(buffer, bitOffset, elementIndex, (uint)rawValue);
        }
        /// <summary>
        /// Each destination bit is set or cleared on its own, so bits of neighbouring fields that
        /// share a byte are left untouched. Element offset and bit cap follow the same rules as
        /// ReadRaw.
        /// </summary>
        public void WriteRaw(byte[] buffer, int bitOffset, int elementIndex, uint rawValue)
        {
            JFT check = LFT.YY(LFT.YY<byte[]>(JFT.YY, buffer), ElementCount, elementIndex, CUT.YY(5940));
            int bits = System.Math.Min(ElementBits, CUT.YY(5944));
            bitOffset += elementIndex * ElementBits;
            int bit = CUT.YY(5948);
            while (bit < bits)
            {
                int byteIndex = bitOffset >> CUT.YY(5952);
                uint mask = (uint)(CUT.YY(5956) << (bitOffset & CUT.YY(5960) & CUT.YY(5964)));
                if (((long)(ulong)rawValue & CUT.YY(5968) << (bit & CUT.YY(5972))) != CUT.YY(5976))
                {
                    buffer[byteIndex] |= (byte)mask;
                }
                else
                {
                    buffer[byteIndex] &= (byte)~mask;
                }
                bit += CUT.YY(5980);
                bitOffset += CUT.YY(5984);
            }
        }
        /// <summary>
        /// Runs whenever ElementCount or ElementBits changes. For example, 3 elements of 16 bits
        /// give 48 total bits. The owning report must then recompute its length before its next
        /// use.
        /// </summary>
        private void UpdateTotalBits()
        {
            this.totalBits = ElementCount * ElementBits;
            if (Report != null)
            {
                Report.InvalidateLength();
            }
        }
        /// <summary>
        /// Physical values depend only on the raw bounds and UnitExponent. The multiplier is a
        /// fixed base raised to the exponent. For example, raw bounds 0 and 255 give a raw range of
        /// 255, and each physical bound is its raw bound times the multiplier.
        /// </summary>
        private void UpdatePhysicalValues()
        {
            this.unitMultiplier = System.Math.Pow(CUT.ael(5988), (double)UnitExponent);
            this.rawPhysicalRange = RawPhysicalMaximum - RawPhysicalMinimum;
            this.physicalMinimum = RawPhysicalMinimum * UnitMultiplier;
            this.physicalMaximum = RawPhysicalMaximum * UnitMultiplier;
            this.physicalRange = PhysicalMaximum - PhysicalMinimum;
        }
        public int TotalBits
        {
            get
            {
                return this.totalBits;
            }
        }
        public int ElementCount
        {
            get
            {
                return this.elementCount;
            }
            set
            {
                // Both size setters pass the new value to the same LFT.YY check before storing it.
                JFT check = LFT.YY(JFT.YY, value, PUT.YY(3934));
                this.elementCount = value;
                this.UpdateTotalBits();
            }
        }
        public int ElementBits
        {
            get
            {
                return this.elementBits;
            }
            set
            {
                JFT check = LFT.YY(JFT.YY, value, PUT.YY(3934));
                this.elementBits = value;
                this.UpdateTotalBits();
            }
        }
        public KFT Flags
        {
            get
            {
                return this.flags;
            }
            set
            {
                this.flags = value;
            }
        }
        public bool IsNonlinear
        {
            get
            {
                // IsNonlinear, HasNullState, IsVariable, IsConstant and IsRelative each test one
                // masked bit of Flags.
                return (CUT.YY(5996) == ((int)(uint)this.Flags & CUT.YY(6000)) ? 1 : 0) == CUT.YY(6004);
            }
        }
        public bool HasNullState
        {
            get
            {
                return CUT.YY(6008) == ((int)(uint)this.Flags & CUT.YY(6012));
            }
        }
        public bool IsArray
        {
            get
            {
                // IsArray is derived from IsVariable alone, so it cannot be set independently of
                // that flag bit.
                return (this.IsVariable ? 1 : 0) == CUT.YY(6016);
            }
        }
        public bool IsVariable
        {
            get
            {
                return (CUT.YY(6020) == ((int)(uint)this.Flags & CUT.YY(6024)) ? 1 : 0) == CUT.YY(6028);
            }
        }
        public bool IsIndexArray
        {
            get
            {
                // When ElementBits equals one specific width, the result is fixed regardless of
                // the flags; for every other width it follows IsArray.
                if (this.ElementBits != CUT.YY(6032))
                {
                    return this.IsArray;
                }
                return CUT.YY(6036) != 0;
            }
        }
        public bool IsConstant
        {
            get
            {
                return (CUT.YY(6040) == ((int)(uint)this.Flags & CUT.YY(6044)) ? 1 : 0) == CUT.YY(6048);
            }
        }
        public bool IsAbsolute
        {
            get
            {
                // IsAbsolute is derived from IsRelative alone.
                return (this.IsRelative ? 1 : 0) == CUT.YY(6052);
            }
        }
        public bool IsRelative
        {
            get
            {
                return (CUT.YY(6056) == ((int)(uint)this.Flags & CUT.YY(6060)) ? 1 : 0) == CUT.YY(6064);
            }
        }
        public JST Kind
        {
            get
            {
                // Constant fields and any combination not matched below fall through to the
                // default kind. The variable-field branch also requires a minimum element width
                // and a logical range symmetric about zero with one exact maximum.
                if (!this.IsConstant)
                {
                    if (this.IsIndexArray)
                    {
                        if (this.IsAbsolute)
                        {
                            if (this.HasNullState)
                            {
                                return (JST)CUT.YY(6068);
                            }
                        }
                        if (this.IsAbsolute)
                        {
                            if (!this.HasNullState)
                            {
                                return (JST)CUT.YY(6072);
                            }
                        }
                        if (this.IsRelative)
                        {
                            if (this.HasNullState)
                            {
                                return (JST)CUT.YY(6076);
                            }
                        }
                    }
                    else if (this.IsVariable)
                    {
                        if (this.IsRelative)
                        {
                            if (this.HasNullState)
                            {
                                if (this.ElementBits >= CUT.YY(6080))
                                {
                                    // Requires the range to be symmetric: for example, minimum
                                    // -127 with maximum 127 passes, but -128 with 127 does not.
                                    if (-this.LogicalMinimum == this.LogicalMaximum)
                                    {
                                        if (this.LogicalMaximum >= CUT.YY(6084))
                                        {
                                            if (this.LogicalMaximum == CUT.YY(6088))
                                            {
                                                return (JST)CUT.YY(6092);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return (JST)CUT.YY(6096);
            }
        }
        public bool IsLogicalSigned
        {
            get
            {
                return isLogicalSigned;
            }
            set
            {
                isLogicalSigned = value;
            }
        }
        public int LogicalMinimum
        {
            get
            {
                return this.logicalMinimum;
            }
            set
            {
                this.logicalMinimum = value;
            }
        }
        public int LogicalMaximum
        {
            get
            {
                return this.logicalMaximum;
            }
            set
            {
                this.logicalMaximum = value;
            }
        }
        /// <summary>
        /// For example, minimum -127 and maximum 127 give a range of 254. The difference is
        /// computed in int, so extreme bounds can overflow.
        /// </summary>
        public int LogicalRange
        {
            get
            {
                return this.LogicalMaximum - this.LogicalMinimum;
            }
        }
        public double PhysicalMinimum
        {
            get
            {
                return this.physicalMinimum;
            }
        }
        public double PhysicalMaximum
        {
            get
            {
                return this.physicalMaximum;
            }
        }
        public double PhysicalRange
        {
            get
            {
                return this.physicalRange;
            }
        }
        public int RawPhysicalMinimum
        {
            get
            {
                return this.rawPhysicalMinimum;
            }
            set
            {
                this.rawPhysicalMinimum = value;
                this.UpdatePhysicalValues();
            }
        }
        public int RawPhysicalMaximum
        {
            get
            {
                return this.rawPhysicalMaximum;
            }
            set
            {
                this.rawPhysicalMaximum = value;
                this.UpdatePhysicalValues();
            }
        }
        public int RawPhysicalRange
        {
            get
            {
                return this.rawPhysicalRange;
            }
        }
        public Report Report
        {
            get
            {
                return this.report;
            }
            // Only the owning report's item collection assigns this, which keeps each item
            // attached to at most one report.
            internal set
            {
                this.report = value;
            }
        }
        public RRT Unit
        {
            get
            {
                return this.unit;
            }
            set
            {
                this.unit = value;
            }
        }
        public int UnitExponent
        {
            get
            {
                return this.unitExponent;
            }
            set
            {
                this.unitExponent = value;
                this.UpdatePhysicalValues();
            }
        }
        private double UnitMultiplier
        {
            get
            {
                return this.unitMultiplier;
            }
        }
    }
}

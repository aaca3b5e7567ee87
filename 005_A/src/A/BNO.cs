/*
 * Describes one field of fixed-width elements packed bit by bit into a byte buffer, and reads or
 * writes those elements. ReadRawValue and WriteRawValue walk an element one bit at a time. The
 * walk starts at bitOffset plus elementIndex times ElementBits, and each step tests or changes one
 * bit of a byte through a shifted mask. ReadValue and WriteValue add an optional conversion
 * through NHO when ConvertValues is set. Setting ElementCount or ElementBits recomputes TotalBits
 * and calls Invalidate on the KMO in Report, and that KMO recomputes its Length from TotalBits on
 * the next read. Setting Exponent or either physical bound rebuilds the cached scaled figures, and
 * UsageKind combines the Flags-based properties with the bounds to pick an RGO value.
 */
using System;
using System.Diagnostics;

namespace A
{
    public sealed class BNO : HGO
    {
        public BNO()
        {
            // Exponent is assigned through its property, not its field, so UpdateScaling runs
            // during construction and multiplier and the scaled bounds are filled before any
            // getter reads them.
            Exponent = VIO.EX(6032);
        }

        /// <summary>
        /// Returns the raw bits as an int when ConvertValues is false; otherwise it passes this
        /// item and the raw value to NHO.EX and returns that result. WriteValue calls NHO.XX at the
        /// matching point.
        /// </summary>
        public int ReadValue(byte[] buffer, int bitOffset, int elementIndex)
        {
            var raw = ReadRawValue(buffer, bitOffset, elementIndex);
            if (!ConvertValues)
            {
                // In the default unchecked context a raw value above int.MaxValue wraps to a
                // negative int, e.g. 0x80000000 becomes -2147483648.
                return (int)raw;
            }
            return NHO.EX(this, raw);
        }

        /// <summary>
        /// Builds the element's value one buffer bit per pass. Each pass takes the byte at
        /// bitOffset shifted right, makes a mask from the low bits of bitOffset, and when that
        /// buffer bit is set ORs a bit into value at a position taken from the loop counter.
        /// </summary>
        public uint ReadRawValue(byte[] buffer, int bitOffset, int elementIndex)
        {
            RQO.EX(RQO.EX<byte[]>(ZQO.EX, buffer), ElementCount, elementIndex, VIO.EX(5804));
            var value = (uint)VIO.EX(5808);
            // Math.Min caps the bits taken at the smaller of ElementBits and a constant, so a
            // wider element is read only up to that constant.
            var bits = Math.Min(ElementBits, VIO.EX(5812));
            // Elements sit back to back with no padding: with ElementBits 4 and elementIndex 2 the
            // walk starts 8 bits past bitOffset.
            bitOffset += elementIndex * ElementBits;
            for (var bit = VIO.EX(5816); bit < bits; bit += VIO.EX(5848))
            {
                var byteIndex = bitOffset >> VIO.EX(5820);
                var mask = (byte)(VIO.EX(5824) << (bitOffset & VIO.EX(5828) & VIO.EX(5832)));
                var previous = value;
                int bitValue;
                if ((buffer[byteIndex] & mask) == 0)
                {
                    bitValue = VIO.EX(5836);
                }
                else
                {
                    bitValue = VIO.EX(5840) << (bit & VIO.EX(5844));
                }
                value = previous | (uint)bitValue;
                bitOffset += VIO.EX(5852);
            }
            return value;
        }

        /// <summary>
        /// Reads through ReadValue, so ConvertValues applies. When FlagD is true, NHO.EX maps the
        /// number read to an index, and an index below a constant returns early with value still
        /// default; otherwise value is filled with this item and the index. When FlagD is false,
        /// value gets elementIndex and the number read.
        /// </summary>
        public bool TryReadValue(byte[] buffer, int bitOffset, int elementIndex, out FGO value)
        {
            // An out parameter must be assigned on every return path, including the early return
            // inside the FlagD branch.
            value = default(FGO);
            var raw = ReadValue(buffer, bitOffset, elementIndex);
            if (FlagD)
            {
                var index = NHO.EX(this, raw);
                if (index < VIO.EX(5856))
                {
                    return VIO.EX(5860) != 0;
                }
                value.EX = this;
                value.XX = index;
                value.EX(VIO.EX(5864));
            }
            else
            {
                value.EX = this;
                value.XX = elementIndex;
                value.EX(raw);
            }
            return VIO.EX(5868) != 0;
        }

        /// <summary>
        /// Converts with NHO.XX only when ConvertValues is set and passes the result to
        /// WriteRawValue. The (uint) cast keeps the bit pattern of a negative int, e.g. -1 becomes
        /// 0xFFFFFFFF.
        /// </summary>
        public void WriteValue(byte[] buffer, int bitOffset, int elementIndex, int value)
        {
            byte[] target = buffer;
            int offset = bitOffset;
            int index = elementIndex;
            int raw;
            if (!ConvertValues)
            {
                raw = value;
            }
            else
            {
                raw = (int)NHO.XX(this, value);
            }
            WriteRawValue(target, offset, index, (uint)raw);
        }

        /// <summary>
        /// Walks the same bit positions as ReadRawValue, with the same start, cap and stride. Each
        /// pass tests one bit of value and either ORs the mask into the target byte or ANDs it with
        /// ~mask. Only bits inside the mask change, so neighbouring elements in the same byte keep
        /// their contents.
        /// </summary>
        public void WriteRawValue(byte[] buffer, int bitOffset, int elementIndex, uint value)
        {
            RQO.EX(RQO.EX<byte[]>(ZQO.EX, buffer), ElementCount, elementIndex, VIO.EX(5872));
            var bits = Math.Min(ElementBits, VIO.EX(5876));
            bitOffset += elementIndex * ElementBits;
            for (var bit = VIO.EX(5880); bit < bits; bit += VIO.EX(5912))
            {
                var byteIndex = bitOffset >> VIO.EX(5884);
                var mask = (uint)(VIO.EX(5888) << (bitOffset & VIO.EX(5892) & VIO.EX(5896)));
                if (((long)value & VIO.EX(5900) << (bit & VIO.EX(5904))) != VIO.EX(5908))
                {
                    buffer[byteIndex] |= (byte)mask;
                }
                else
                {
                    buffer[byteIndex] &= (byte)~mask;
                }
                bitOffset += VIO.EX(5916);
            }
        }

        /// <summary>
        /// TotalBits is cached as ElementCount times ElementBits, e.g. 3 elements of 8 bits give
        /// 24. Report is null before the item joins a KMO list and after it leaves one, so
        /// Invalidate is called only when Report is set.
        /// </summary>
        private void UpdateTotalBits()
        {
            totalBits = ElementCount * ElementBits;
            if (Report != null)
            {
                Report.Invalidate();
            }
        }

        /// <summary>
        /// multiplier is a constant base raised to Exponent, and the scaled bounds are the physical
        /// bounds times it. The order matters: multiplier must be set before the scaled bounds read
        /// Multiplier, and scaledRange reads the freshly written scaled bounds.
        /// </summary>
        private void UpdateScaling()
        {
            multiplier = Math.Pow(VIO.adx(5920), (double)Exponent);
            // PhysicalMinimum 10 and PhysicalMaximum 50 give a physicalRange of 40.
            physicalRange = PhysicalMaximum - PhysicalMinimum;
            scaledMinimum = PhysicalMinimum * Multiplier;
            scaledMaximum = PhysicalMaximum * Multiplier;
            scaledRange = ScaledMaximum - ScaledMinimum;
        }

        /// <summary>
        /// Refreshed only by the ElementCount and ElementBits setters, through UpdateTotalBits.
        /// </summary>
        public int TotalBits
        {
            [DebuggerStepThrough]
            get
            {
                return totalBits;
            }
        }

        public int ElementCount
        {
            get
            {
                return elementCount;
            }
            [DebuggerStepThrough]
            set
            {
                RQO.EX(ZQO.EX, value, YIO.EX(3934));
                elementCount = value;
                // Recomputed after the store because TotalBits and the owning KMO's length both
                // depend on the new count.
                UpdateTotalBits();
            }
        }

        public int ElementBits
        {
            [DebuggerStepThrough]
            get
            {
                return elementBits;
            }
            [DebuggerStepThrough]
            set
            {
                RQO.EX(ZQO.EX, value, YIO.EX(3934));
                elementBits = value;
                UpdateTotalBits();
            }
        }

        /// <summary>
        /// Setting Flags refreshes nothing; every flag property below reads Flags anew on each
        /// access, so there is no cached flag state.
        /// </summary>
        public MWO Flags
        {
            [DebuggerStepThrough]
            get
            {
                return flags;
            }
            [DebuggerStepThrough]
            set
            {
                flags = value;
            }
        }

        /// <summary>
        /// FlagA, FlagB, FlagC, FlagF and FlagG each mask Flags with a constant and compare the
        /// result with another constant. FlagD and FlagH compare FlagC and FlagG with constants.
        /// </summary>
        public bool FlagA
        {
            get
            {
                return (VIO.EX(5928) == ((int)Flags & VIO.EX(5932)) ? 1 : 0) == VIO.EX(5936);
            }
        }

        public bool FlagB
        {
            get
            {
                return VIO.EX(5940) == ((int)Flags & VIO.EX(5944));
            }
        }

        public bool FlagD
        {
            get
            {
                return (FlagC ? 1 : 0) == VIO.EX(5948);
            }
        }

        public bool FlagC
        {
            get
            {
                return (VIO.EX(5952) == ((int)Flags & VIO.EX(5956)) ? 1 : 0) == VIO.EX(5960);
            }
        }

        /// <summary>
        /// Depends on Flags only through FlagD. It returns FlagD in one branch and a fixed result
        /// from a constant in the other.
        /// </summary>
        public bool FlagE
        {
            get
            {
                if ((FlagD ? 1 : 0) != VIO.EX(5964))
                {
                    return FlagD;
                }
                return VIO.EX(5968) != 0;
            }
        }

        public bool FlagF
        {
            get
            {
                return (VIO.EX(5972) == ((int)Flags & VIO.EX(5976)) ? 1 : 0) == VIO.EX(5980);
            }
        }

        public bool FlagH
        {
            get
            {
                return (FlagG ? 1 : 0) == VIO.EX(5984);
            }
        }

        public bool FlagG
        {
            get
            {
                return (VIO.EX(5988) == ((int)Flags & VIO.EX(5992)) ? 1 : 0) == VIO.EX(5996);
            }
        }

        /// <summary>
        /// Checks flag combinations in a fixed order and returns the first match. Any unmatched
        /// combination, and every case where FlagF is true, falls through to the final value. The
        /// FlagC branch is reached only when FlagE is false, and it also needs ElementBits at or
        /// above a constant, bounds that mirror each other such as -127 and 127, and Maximum equal
        /// to one constant.
        /// </summary>
        public RGO UsageKind
        {
            get
            {
                if (!FlagF)
                {
                    if (FlagE)
                    {
                        if (FlagH)
                        {
                            if (FlagB)
                            {
                                return (RGO)VIO.EX(6000);
                            }
                        }
                        if (FlagH)
                        {
                            if (!FlagB)
                            {
                                return (RGO)VIO.EX(6004);
                            }
                        }
                        if (FlagG)
                        {
                            if (FlagB)
                            {
                                return (RGO)VIO.EX(6008);
                            }
                        }
                    }
                    else if (FlagC)
                    {
                        if (FlagG)
                        {
                            if (FlagB)
                            {
                                if (ElementBits >= VIO.EX(6012))
                                {
                                    if (-Minimum == Maximum)
                                    {
                                        if (Maximum >= VIO.EX(6016))
                                        {
                                            if (Maximum == VIO.EX(6020))
                                            {
                                                return (RGO)VIO.EX(6024);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return (RGO)VIO.EX(6028);
            }
        }

        /// <summary>
        /// Read on every call of ReadValue and WriteValue; changing it leaves all cached values
        /// untouched.
        /// </summary>
        public bool ConvertValues
        {
            get
            {
                return convertValues;
            }
            [DebuggerStepThrough]
            set
            {
                convertValues = value;
            }
        }

        public int Minimum
        {
            get
            {
                return minimum;
            }
            [DebuggerStepThrough]
            set
            {
                minimum = value;
            }
        }

        public int Maximum
        {
            get
            {
                return maximum;
            }
            [DebuggerStepThrough]
            set
            {
                maximum = value;
            }
        }

        /// <summary>
        /// Computed on each access, unlike the cached ScaledRange: Minimum -10 and Maximum 20 give
        /// 30.
        /// </summary>
        public int Range
        {
            [DebuggerStepThrough]
            get
            {
                return Maximum - Minimum;
            }
        }

        /// <summary>
        /// ScaledMinimum, ScaledMaximum and ScaledRange change only when UpdateScaling runs.
        /// </summary>
        public double ScaledMinimum
        {
            [DebuggerStepThrough]
            get
            {
                return scaledMinimum;
            }
        }

        public double ScaledMaximum
        {
            [DebuggerStepThrough]
            get
            {
                return scaledMaximum;
            }
        }

        public double ScaledRange
        {
            [DebuggerStepThrough]
            get
            {
                return scaledRange;
            }
        }

        public int PhysicalMinimum
        {
            get
            {
                return physicalMinimum;
            }
            [DebuggerStepThrough]
            set
            {
                // PhysicalMinimum, PhysicalMaximum and Exponent each rebuild every scaled value
                // when set.
                physicalMinimum = value;
                UpdateScaling();
            }
        }

        public int PhysicalMaximum
        {
            get
            {
                return physicalMaximum;
            }
            [DebuggerStepThrough]
            set
            {
                physicalMaximum = value;
                UpdateScaling();
            }
        }

        public int PhysicalRange
        {
            [DebuggerStepThrough]
            get
            {
                return physicalRange;
            }
        }

        /// <summary>
        /// The internal setter lets the KMO list attach an item by setting Report and detach it by
        /// clearing Report.
        /// </summary>
        public KMO Report
        {
            [DebuggerStepThrough]
            get
            {
                return report;
            }
            [DebuggerStepThrough]
            internal set
            {
                report = value;
            }
        }

        public BJO Info
        {
            get
            {
                return info;
            }
            [DebuggerStepThrough]
            set
            {
                info = value;
            }
        }

        public int Exponent
        {
            get
            {
                return exponent;
            }
            [DebuggerStepThrough]
            set
            {
                exponent = value;
                UpdateScaling();
            }
        }

        private double Multiplier
        {
            get
            {
                return multiplier;
            }
        }

        private int elementCount;

        private int elementBits;

        private int physicalMinimum;

        private int physicalMaximum;

        private int exponent;

        /// <summary>
        /// totalBits, multiplier, physicalRange and the three scaled fields are caches, written
        /// only by UpdateTotalBits and UpdateScaling.
        /// </summary>
        private int totalBits;

        private double multiplier;

        private int physicalRange;

        private double scaledMinimum;

        private double scaledMaximum;

        private double scaledRange;

        private MWO flags;

        private bool convertValues;

        private int minimum;

        private int maximum;

        private KMO report;

        private BJO info;
    }
}

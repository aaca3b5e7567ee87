/*
 * Converts HID data item values between raw report bits, logical integers, physical doubles and
 * array data indexes. Raw values are sign-extended from the item's ElementBits, and they are
 * packed back by keeping the low bits plus the sign bit. Logical and physical values map linearly
 * between the logical bounds and either the item's physical bounds or bounds the caller passes.
 * Array items are treated as on/off flags instead. IsLogicalOutOfRange is the range check that the
 * physical and data index conversions rely on.
 */
namespace HidSharp
{
    using System;

    public static class DataConvert
    {
        public static int LogicalFromPhysical(DataItem item, double physicalValue)
        {
            Throw.If.Null(item);
            if (item.IsArray)
            {
                // Array items carry a selected flag rather than a magnitude, so any physical value
                // above 0.5 counts as set.
                return physicalValue > 0.5 ? 1 : 0;
            }

            return LogicalFromPhysical(item, physicalValue, item.PhysicalMinimum, item.PhysicalMaximum);
        }

        public static int LogicalFromPhysical(DataItem item, double physicalValue, double physicalMinimum, double physicalMaximum)
        {
            // Linear map onto the logical range, clamped; the inverse of PhysicalFromLogical, so
            // with physical 0..10 and logical 0..100 the value 2.5 gives 25.
            var logicalValue = item.LogicalMinimum + (int)Math.Round((physicalValue - physicalMinimum) * item.LogicalRange / (physicalMaximum - physicalMinimum));
            return Math.Max(item.LogicalMinimum, Math.Min(item.LogicalMaximum, logicalValue));
        }

        public static int LogicalFromRaw(DataItem item, uint rawValue)
        {
            Throw.If.Null(item);
            // The & 31 keeps the shift count within 0..31. With ElementBits 8, signBit is 0x80 and
            // mask is 0x7F.
            uint signBit = 1u << ((item.ElementBits - 1) & 31);
            uint mask = signBit - 1;
            if ((rawValue & signBit) == 0)
            {
                return (int)rawValue;
            }

            // Sign extension: ORing in every bit above the mask turns raw 0xFF of an 8-bit item
            // into -1, while raw 0x7F took the branch above and stays 127.
            return (int)rawValue | ~(int)mask;
        }

        public static int DataIndexFromLogical(DataItem item, int logicalValue)
        {
            Throw.If.Null(item);
            if (!item.IsArray)
            {
                throw new ArgumentException("Only array items have data indexes.", "item");
            }

            if (!IsLogicalOutOfRange(item, logicalValue))
            {
                // Indexes count from the logical minimum, so with logical 1..4 the value 3 gives
                // index 2. An out-of-range value gives -1.
                return logicalValue - item.LogicalMinimum;
            }

            return -1;
        }

        public static double PhysicalFromLogical(DataItem item, int logicalValue)
        {
            Throw.If.Null(item);
            if (item.IsArray)
            {
                return logicalValue > 0 ? 1 : 0;
            }

            return PhysicalFromLogical(item, logicalValue, item.PhysicalMinimum, item.PhysicalMaximum);
        }

        public static double PhysicalFromLogical(DataItem item, int logicalValue, double physicalMinimum, double physicalMaximum)
        {
            if (IsLogicalOutOfRange(item, logicalValue))
            {
                // Out-of-range logical values, including an item's null state, produce NaN rather
                // than a clamped physical value.
                return double.NaN;
            }

            return physicalMinimum + (logicalValue - item.LogicalMinimum) * (physicalMaximum - physicalMinimum) / item.LogicalRange;
        }

        public static uint RawFromLogical(DataItem item, int logicalValue)
        {
            Throw.If.Null(item);
            uint rawValue = (uint)logicalValue;
            uint signBit = 1u << ((item.ElementBits - 1) & 31);
            uint mask = signBit - 1;
            // This is the inverse of LogicalFromRaw. For an 8-bit item, -1 becomes (0xFFFFFFFF &
            // 0x7F) | 0x80 = 0xFF, and 5 stays 5.
            return (rawValue & mask) | (logicalValue >= 0 ? 0 : signBit);
        }

        public static bool IsLogicalOutOfRange(DataItem item, int logicalValue)
        {
            Throw.If.Null(item);
            if (!item.IsLogicalSigned)
            {
                // This is an unsigned comparison, so a negative int such as -1 reads as 0xFFFFFFFF
                // and lies above a maximum of 255.
                return (uint)logicalValue < (uint)item.LogicalMinimum || (uint)logicalValue > (uint)item.LogicalMaximum;
            }

            return logicalValue < item.LogicalMinimum || logicalValue > item.LogicalMaximum;
        }
    }
}

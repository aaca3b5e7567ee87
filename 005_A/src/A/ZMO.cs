/*
 * Represents one encoded item as a prefix byte followed by data bytes. Decode splits the prefix
 * into a size field, an item type and a tag and then reads that many data bytes, and Encode writes
 * the same layout back. DecodeAll decodes repeatedly from a span, advancing by the bytes each item
 * consumed, and EncodeAll appends items in order. DataValue packs a number into data bytes
 * starting with its lowest byte. DataValueSigned reads DataValue back as sbyte, short or int
 * depending on data.Count. IsValidSize gates encoding and value reads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace A
{
    public sealed class ZMO
    {
        private IList<byte> data;

        private byte tag;

        private CHO itemType;

        public ZMO()
        {
            data = new List<byte>();
        }

        public override string ToString()
        {
            switch (itemType)
            {
            case CHO.XX:
                return string.Format(YIO.EX(12393), itemType, tag);
            case CHO.SX:
                return string.Format(YIO.EX(12393), itemType, tag);
            case CHO.EX:
                return string.Format(YIO.EX(12393), itemType, tag);
            default:
                return tag.ToString();
            }
        }

        /// <summary>
        /// Clearing data, tag and itemType lets one instance be decoded into again without mixing
        /// in earlier bytes.
        /// </summary>
        public void Reset()
        {
            data.Clear();
            tag = (byte)VIO.EX(6088);
            itemType = (CHO)(byte)VIO.EX(6092);
        }

        /// <summary>
        /// An index outside data returns a constant instead of throwing, so DataValue can read
        /// fixed positions even when fewer bytes are stored.
        /// </summary>
        private byte GetDataByte(int index)
        {
            if (index < VIO.EX(6096) || index >= data.Count)
            {
                return (byte)VIO.EX(6100);
            }
            return data[index];
        }

        /// <summary>
        /// count is decremented before the range check, so an offset past the end of bytes still
        /// uses up budget but returns a filler byte and leaves offset in place. Truncated input
        /// therefore gives filler bytes instead of an exception.
        /// </summary>
        private static byte ReadByte(IList<byte> bytes, ref int offset, ref int count)
        {
            if (count <= VIO.EX(6104))
            {
                return (byte)VIO.EX(6108);
            }
            count -= VIO.EX(6112);
            if (offset < VIO.EX(6116) || offset >= bytes.Count)
            {
                return (byte)VIO.EX(6120);
            }
            var list = bytes;
            var current = offset;
            offset = current + VIO.EX(6124);
            return list[current];
        }

        /// <summary>
        /// Returns the bytes used as the starting count minus the remaining count. Since ReadByte
        /// stops at the count limit, the consumed total never exceeds count even when the declared
        /// size is larger.
        /// </summary>
        public int Decode(IList<byte> bytes, int offset, int count)
        {
            RQO.EX<byte>(ZQO.EX, bytes, offset, count);
            Reset();
            var start = count;
            var prefix = ReadByte(bytes, ref offset, ref count);
            var size = prefix & VIO.EX(6128);
            // One encoded size value stands for a different data length; Encode applies the same
            // remapping in reverse.
            if (size == VIO.EX(6132))
            {
                size = VIO.EX(6136);
            }
            // itemType and tag come from shifted parts of the same prefix byte, matching the
            // shifts Encode uses when it packs them.
            itemType = (CHO)(byte)(prefix >> VIO.EX(6140) & VIO.EX(6144));
            tag = (byte)(prefix >> VIO.EX(6148));
            for (var index = VIO.EX(6152); index < size; index += VIO.EX(6156))
            {
                data.Add(ReadByte(bytes, ref offset, ref count));
            }
            return start - count;
        }

        /// <summary>
        /// This is an iterator method, so the argument check and all decoding run only when
        /// enumeration begins, and each item is decoded as it is requested.
        /// </summary>
        public static IEnumerable<ZMO> DecodeAll(IList<byte> bytes, int offset, int count)
        {
            RQO.EX<byte>(ZQO.EX, bytes, offset, count);
            while (count > VIO.EX(7916))
            {
                var item = new ZMO();
                var read = item.Decode(bytes, offset, count);
                offset += read;
                count -= read;
                yield return item;
            }
        }

        /// <summary>
        /// An item that fails IsValidSize is skipped silently and adds no bytes. Otherwise one
        /// prefix byte packs the size, itemType and tag, followed by every data byte in order.
        /// </summary>
        public void Encode(IList<byte> bytes)
        {
            RQO.EX<IList<byte>>(ZQO.EX, bytes, YIO.EX(3161));
            if (bytes == null)
            {
                throw new ArgumentNullException(YIO.EX(3161));
            }
            if (!IsValidSize)
            {
                return;
            }
            var size = DataLength;
            bytes.Add((byte)((size == VIO.EX(6164) ? VIO.EX(6168) : size) | (byte)itemType << VIO.EX(6172) | tag << VIO.EX(6176)));
            byte value;
            var enumerator = data.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    value = enumerator.Current;
                    bytes.Add(value);
                }
            }
            finally
            {
                if (enumerator != null)
                {
                    enumerator.Dispose();
                }
            }
        }

        /// <summary>
        /// Appends each item's encoding in enumeration order into the one shared list.
        /// </summary>
        public static void EncodeAll(IEnumerable<ZMO> items, IList<byte> bytes)
        {
            RQO.EX<IEnumerable<ZMO>>(RQO.EX<IList<byte>>(ZQO.EX, bytes, YIO.EX(3161)), items, YIO.EX(6172));
            ZMO item;
            var enumerator = items.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    item = enumerator.Current;
                    item.Encode(bytes);
                }
            }
            finally
            {
                if (enumerator != null)
                {
                    enumerator.Dispose();
                }
            }
        }

        public IList<byte> Data
        {
            get
            {
                return data;
            }
            [DebuggerStepThrough]
            private set
            {
                data = value;
            }
        }

        public int DataLength
        {
            get
            {
                if (!IsValidSize)
                {
                    return VIO.EX(6180);
                }
                return data.Count;
            }
        }

        /// <summary>
        /// Combines four fixed positions through GetDataByte; positions beyond data.Count
        /// contribute the filler byte.
        /// </summary>
        public uint DataValue
        {
            get
            {
                if (!IsValidSize)
                {
                    return (uint)VIO.EX(6184);
                }
                return (uint)(GetDataByte(VIO.EX(6188)) | GetDataByte(VIO.EX(6192)) << VIO.EX(6196) | GetDataByte(VIO.EX(6200)) << VIO.EX(6204)) | (uint)GetDataByte(VIO.EX(6208)) << VIO.EX(6212);
            }
            // Replaces all data. Higher bytes are added only when value exceeds each threshold, so
            // small values take fewer bytes.
            set
            {
                data.Clear();
                data.Add((byte)value);
                if (value > (uint)VIO.EX(6216))
                {
                    data.Add((byte)(value >> VIO.EX(6220)));
                }
                if (value > (uint)VIO.EX(6224))
                {
                    data.Add((byte)(value >> VIO.EX(6228)));
                    data.Add((byte)(value >> VIO.EX(6232)));
                }
            }
        }

        /// <summary>
        /// The cast width follows data.Count, so a byte read as sbyte or a pair read as short is
        /// sign-extended into the int result.
        /// </summary>
        public int DataValueSigned
        {
            get
            {
                if (!IsValidSize)
                {
                    return VIO.EX(6236);
                }
                if (data.Count != VIO.EX(6240))
                {
                    if (data.Count != VIO.EX(6244))
                    {
                        if (data.Count != VIO.EX(6248))
                        {
                            return VIO.EX(6252);
                        }
                        return (sbyte)DataValue;
                    }
                    return (short)DataValue;
                }
                return (int)DataValue;
            }
            // Zero goes straight to DataValue. Values in the first range are stored as a byte and
            // values in the second as a ushort. Below a threshold in either range, constant bytes
            // are appended after DataValue's output, so the stored length depends on the sign side
            // as well as the size.
            set
            {
                if (value == 0)
                {
                    DataValue = (uint)value;
                    return;
                }
                if (value >= VIO.EX(6256) && value <= VIO.EX(6260))
                {
                    DataValue = (uint)(byte)value;
                    if (value < VIO.EX(6264))
                    {
                        data.Add((byte)VIO.EX(6268));
                        return;
                    }
                }
                else if (value >= VIO.EX(6272) && value <= VIO.EX(6276))
                {
                    DataValue = (uint)(ushort)value;
                    if (value < VIO.EX(6280))
                    {
                        data.Add((byte)VIO.EX(6284));
                        data.Add((byte)VIO.EX(6288));
                        return;
                    }
                }
                else
                {
                    DataValue = (uint)value;
                }
            }
        }

        public byte Tag
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
            }
        }

        /// <summary>
        /// TagKindA, TagKindB and TagKindC are three enum views of the same tag byte, so setting
        /// any one changes all of them.
        /// </summary>
        public FUO TagKindA
        {
            get
            {
                return (FUO)Tag;
            }
            set
            {
                Tag = (byte)value;
            }
        }

        public LUO TagKindB
        {
            get
            {
                return (LUO)Tag;
            }
            set
            {
                Tag = (byte)value;
            }
        }

        public FMO TagKindC
        {
            get
            {
                return (FMO)Tag;
            }
            set
            {
                Tag = (byte)value;
            }
        }

        public CHO ItemType
        {
            get
            {
                return itemType;
            }
            set
            {
                itemType = value;
            }
        }

        /// <summary>
        /// A long item returns a constant. Any other item is valid when data is empty or its count
        /// equals one of three constants.
        /// </summary>
        public bool IsValidSize
        {
            get
            {
                if (!IsLongItem)
                {
                    if (data.Count != 0)
                    {
                        if (data.Count != VIO.EX(6292))
                        {
                            if (data.Count != VIO.EX(6296))
                            {
                                return data.Count == VIO.EX(6300);
                            }
                        }
                    }
                    return VIO.EX(6304) != 0;
                }
                return VIO.EX(6308) != 0;
            }
        }

        /// <summary>
        /// Checks tag and itemType against constants first; only then does data.Count decide the
        /// result.
        /// </summary>
        public bool IsLongItem
        {
            get
            {
                if (tag == VIO.EX(6312))
                {
                    if ((byte)itemType == VIO.EX(6316))
                    {
                        return (data.Count < VIO.EX(6320) ? 1 : 0) == VIO.EX(6324);
                    }
                }
                return VIO.EX(6328) != 0;
            }
        }
    }
}

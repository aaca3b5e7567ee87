/*
 * EncodedItem holds one item of a compact byte encoding: a header byte packing size, type and tag,
 * followed by up to a few data bytes. Decode parses one item from a byte list and reports how many
 * bytes it consumed, and DecodeItems repeats this lazily over a whole range. Encode writes the
 * header and data back out, but only for items that qualify as short. DataValue and
 * DataValueSigned convert between the data bytes and an integer, choosing how many bytes to store
 * from the value's magnitude. The Tag can be viewed as one of three enums, chosen by ItemType when
 * formatting.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace A
{
    public sealed class EncodedItem
    {
        private IList<byte> data;
        private byte tag;
        private ZST itemType;
        public EncodedItem()
        {
            this.Data = new List<byte>();
        }
        /// <summary>
        /// Chooses the tag enum that matches ItemType for formatting. Any other type prints just
        /// the type name.
        /// </summary>
        public override string ToString()
        {
            ZST type = this.ItemType;
            if (type == ZST.PY)
            {
                return string.Format(PUT.YY(12565), this.TagAsWET, this.DataValue);
            }
            if (type == ZST.CY)
            {
                return string.Format(PUT.YY(12565), this.TagAsYIT, this.DataValue);
            }
            if (type != ZST.YY)
            {
                return this.ItemType.ToString();
            }
            return string.Format(PUT.YY(12565), this.TagAsQVT, this.DataValue);
        }
        public void Clear()
        {
            this.Data.Clear();
            this.Tag = (byte)CUT.YY(6156);
            this.ItemType = (ZST)(byte)CUT.YY(6160);
        }
        /// <summary>
        /// Indexes outside the data return a fixed byte instead of throwing, so DataValue can be
        /// read from fewer than the maximum number of bytes.
        /// </summary>
        private byte GetDataByte(int index)
        {
            if (index < CUT.YY(6164) || index >= this.Data.Count)
            {
                return (byte)CUT.YY(6168);
            }
            return this.Data[index];
        }
        /// <summary>
        /// Returns a fallback byte instead of throwing when the budget is spent or the offset is
        /// out of range. The budget in count is charged before the range check, so an out-of-range
        /// read still consumes budget, while offset advances only on a real read.
        /// </summary>
        private static byte ReadByte(IList<byte> buffer, ref int offset, ref int count)
        {
            if (count <= CUT.YY(6172))
            {
                return (byte)CUT.YY(6176);
            }
            count -= CUT.YY(6180);
            if (offset < CUT.YY(6184) || offset >= buffer.Count)
            {
                return (byte)CUT.YY(6188);
            }
            int index = offset;
            offset = index + CUT.YY(6192);
            return buffer[index];
        }
        /// <summary>
        /// The header byte carries three fields extracted by masks and shifts: size in the low
        /// part, then type, then tag in the high bits. One size code is replaced by another size
        /// before the data bytes are read. The return value is how much of count was consumed,
        /// which callers use to step to the next item.
        /// </summary>
        public int Decode(IList<byte> buffer, int offset, int count)
        {
            JFT check = LFT.YY<byte>(JFT.YY, buffer, offset, count);
            this.Clear();
            int startCount = count;
            byte header = EncodedItem.ReadByte(buffer, ref offset, ref count);
            int size = header & CUT.YY(6196);
            if (size == CUT.YY(6200))
            {
                size = CUT.YY(6204);
            }
            this.ItemType = (ZST)(byte)(header >> CUT.YY(6208) & CUT.YY(6212));
            this.Tag = (byte)(header >> CUT.YY(6216));
            for (int i = CUT.YY(6220); i < size; i += CUT.YY(6224))
            {
                this.Data.Add(EncodedItem.ReadByte(buffer, ref offset, ref count));
            }
            return startCount - count;
        }
        /// <summary>
        /// The enumeration is lazy: each item is decoded only when the caller asks for the next
        /// one, and offset and count advance by the bytes that item consumed.
        /// </summary>
        public static IEnumerable<EncodedItem> DecodeItems(IList<byte> buffer, int offset, int count)
        {
            JFT check = LFT.YY<byte>(JFT.YY, buffer, offset, count);
            while (count > CUT.YY(7996))
            {
                EncodedItem item = new EncodedItem();
                int read = item.Decode(buffer, offset, count);
                offset += read;
                count -= read;
                yield return item;
            }
        }
        public void Encode(IList<byte> buffer)
        {
            JFT check = LFT.YY<IList<byte>>(JFT.YY, buffer, PUT.YY(3161));
            if (buffer == null)
            {
                throw new ArgumentNullException(PUT.YY(3161));
            }
            // Items that are not short write nothing at all, not even a header.
            if (!this.IsShortItem)
            {
                return;
            }
            int size = this.DataSize;
            // Builds the header exactly as Decode takes it apart, including mapping one size value
            // to its special code.
            buffer.Add((byte)((size == CUT.YY(6232) ? CUT.YY(6236) : size) | (byte)this.ItemType << CUT.YY(6240) | this.Tag << CUT.YY(6244)));
            using (IEnumerator<byte> enumerator = this.Data.GetEnumerator())
            {
                byte value;
                while (enumerator.MoveNext())
                {
                    value = enumerator.Current;
                    buffer.Add(value);
                }
            }
        }
        public static void EncodeItems(IEnumerable<EncodedItem> items, IList<byte> buffer)
        {
            JFT check = LFT.YY<IEnumerable<EncodedItem>>(LFT.YY<IList<byte>>(JFT.YY, buffer, PUT.YY(3161)), items, PUT.YY(6172));
            using (IEnumerator<EncodedItem> enumerator = items.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    EncodedItem item = enumerator.Current;
                    item.Encode(buffer);
                }
            }
        }
        public IList<byte> Data
        {
            get
            {
                return this.data;
            }
            private set
            {
                this.data = value;
            }
        }
        public int DataSize
        {
            get
            {
                if (!this.IsShortItem)
                {
                    return CUT.YY(6248);
                }
                return this.Data.Count;
            }
        }
        public uint DataValue
        {
            get
            {
                if (!this.IsShortItem)
                {
                    return (uint)CUT.YY(6252);
                }
                // Combines the data bytes into one unsigned value, each shifted into its own
                // position. Bytes missing from a shorter item come from GetDataByte's fallback.
                return (uint)(this.GetDataByte(CUT.YY(6256)) | this.GetDataByte(CUT.YY(6260)) << CUT.YY(6264) | this.GetDataByte(CUT.YY(6268)) << CUT.YY(6272)) | (uint)this.GetDataByte(CUT.YY(6276)) << CUT.YY(6280);
            }
            set
            {
                // Always stores the low byte, then adds one more byte above the first threshold
                // and two more above the second, so small values use the fewest bytes.
                this.Data.Clear();
                this.Data.Add((byte)value);
                if (value > (uint)CUT.YY(6284))
                {
                    this.Data.Add((byte)(value >> CUT.YY(6288)));
                }
                if (value > (uint)CUT.YY(6292))
                {
                    this.Data.Add((byte)(value >> CUT.YY(6296)));
                    this.Data.Add((byte)(value >> CUT.YY(6300)));
                }
            }
        }
        public int DataValueSigned
        {
            get
            {
                if (!this.IsShortItem)
                {
                    return CUT.YY(6304);
                }
                // Each data length is sign-extended from its own width through the matching cast.
                // For example, two bytes holding 0xFFFF read back as -1 via the short cast.
                if (this.Data.Count == CUT.YY(6308))
                {
                    return (int)this.DataValue;
                }
                if (this.Data.Count == CUT.YY(6312))
                {
                    return (short)this.DataValue;
                }
                if (this.Data.Count == CUT.YY(6316))
                {
                    return (sbyte)this.DataValue;
                }
                return CUT.YY(6320);
            }
            set
            {
                if (value == 0)
                {
                    this.DataValue = (uint)value;
                    return;
                }
                // Values inside the narrow signed range are stored through their low byte. For
                // values below the threshold an extra fixed byte is appended after the DataValue
                // setter has run, widening the stored data.
                if (value >= CUT.YY(6324) && value <= CUT.YY(6328))
                {
                    this.DataValue = (uint)(byte)(sbyte)value;
                    if (value < CUT.YY(6332))
                    {
                        this.Data.Add((byte)CUT.YY(6336));
                        return;
                    }
                }
                else if (value >= CUT.YY(6340) && value <= CUT.YY(6344))
                {
                    this.DataValue = (uint)(ushort)(short)value;
                    if (value < CUT.YY(6348))
                    {
                        this.Data.Add((byte)CUT.YY(6352));
                        this.Data.Add((byte)CUT.YY(6356));
                        return;
                    }
                }
                else
                {
                    this.DataValue = (uint)value;
                }
            }
        }
        public byte Tag
        {
            get
            {
                return this.tag;
            }
            set
            {
                this.tag = value;
            }
        }
        public QVT TagAsQVT
        {
            get
            {
                return (QVT)this.Tag;
            }
            set
            {
                this.Tag = (byte)value;
            }
        }
        public WET TagAsWET
        {
            get
            {
                return (WET)this.Tag;
            }
            set
            {
                this.Tag = (byte)value;
            }
        }
        public YIT TagAsYIT
        {
            get
            {
                return (YIT)this.Tag;
            }
            set
            {
                this.Tag = (byte)value;
            }
        }
        public ZST ItemType
        {
            get
            {
                return this.itemType;
            }
            set
            {
                this.itemType = value;
            }
        }
        /// <summary>
        /// Not short when IsLongItem is true. Otherwise short when the data is empty or its length
        /// is one of three specific counts.
        /// </summary>
        public bool IsShortItem
        {
            get
            {
                if (!this.IsLongItem)
                {
                    if (this.Data.Count != 0)
                    {
                        if (this.Data.Count != CUT.YY(6360))
                        {
                            if (this.Data.Count != CUT.YY(6364))
                            {
                                return this.Data.Count == CUT.YY(6368);
                            }
                        }
                    }
                    return CUT.YY(6372) != 0;
                }
                return CUT.YY(6376) != 0;
            }
        }
        public bool IsLongItem
        {
            get
            {
                // Long-item status requires a specific tag and a specific type, with the data
                // count compared to a limit.
                if (this.Tag == CUT.YY(6380))
                {
                    if ((byte)this.ItemType == CUT.YY(6384))
                    {
                        return (this.Data.Count < CUT.YY(6388) ? 1 : 0) == CUT.YY(6392);
                    }
                }
                return CUT.YY(6396) != 0;
            }
        }
    }
}

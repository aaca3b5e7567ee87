/*
 * Holds one short item of a HID report descriptor, with its type, tag and 0, 1, 2 or 4 data bytes.
 * It converts items to and from the byte stream. Decode reads a header byte and then the data
 * bytes; DecodeItems repeats this across a byte range; Encode writes them back. Missing input
 * bytes are read as zero instead of causing an error. DataValue and DataValueSigned read the data
 * bytes as a little-endian integer, and their setters choose the smallest width that can hold the
 * value.
 */
using System;
using System.Collections.Generic;
using System.Security;
using HidSharp.Utility;

namespace HidSharp.Reports.Items
{ 
    public sealed class EncodedItem
    {
        private System.Collections.Generic.IList<byte> _data;
        private byte _tag;
        private ItemType _itemType;

        public EncodedItem()
        {
            Data = new System.Collections.Generic.List<byte>();
        }

        public override string ToString()
        {

            switch (ItemType)
            {
                case ItemType.Main:
                    return string.Format("{0}({1})", TagForMain, DataValue);
                case ItemType.Global:
                    return string.Format("{0}({1})", TagForGlobal, DataValue);
                case ItemType.Local:
                    return string.Format("{0}({1})", TagForLocal, DataValue);
                default:
                    return ItemType.ToString();
            }
        }

        public void Clear()
        {
            // Resets the item so Decode can reuse it with no leftover bytes from an earlier
            // decode.
            Data.Clear();
            Tag = (byte)0;
            ItemType = (ItemType)(byte)0;
        }

        private byte GetByte(int index)
        {
            // An index past the stored bytes gives 0, which lets DataValue combine up to four
            // bytes whatever the width.
            if (index >= 0 && index < Data.Count)
            {
                return Data[index];
            }
            return 0;
        }

        private static byte ReadByte(System.Collections.Generic.IList<byte> data, ref int offset, ref int count)
        {
            // Once the count is used up, or the offset falls outside data, 0 is returned. count
            // only drops while it is positive, so Decode never reports more bytes than it was
            // given.
            if (count <= 0) { return 0; }
            count -= 1;
            if (offset >= 0 && offset < data.Count)
            {
                return data[offset++];
            }
            return 0;
        }

        public int Decode(System.Collections.Generic.IList<byte> data, int offset, int count)
        {
            Throw.If.OutOfRange(data, offset, count);
            this.Clear();
            int startCount = count;
            // Header layout: bits 0-1 size code, bits 2-3 item type, bits 4-7 tag. Example: 0x05
            // has size code 1, type 1 and tag 0, followed by one data byte.
            byte header = ReadByte(data, ref offset, ref count);
            int size = header & 0x3;
            // Size code 3 means four data bytes, not three.
            if (size == 3) { size = 4; }
            ItemType = (ItemType)(byte)((header >> 2) & 0x3);
            Tag = (byte)(header >> 4);
            for (int i = 0; i < size; i++)
            {
                Data.Add(ReadByte(data, ref offset, ref count));
            }
            // Bytes consumed: the header plus the data bytes actually taken from count.
            return startCount - count;
        }

        public static System.Collections.Generic.IEnumerable<EncodedItem> DecodeItems(System.Collections.Generic.IList<byte> data, int offset, int count)
        {
            Throw.If.OutOfRange(data, offset, count);
            int bytesRead;
            EncodedItem item;
            while (count > 0)
            {
                item = new EncodedItem();
                // Each Decode uses at least the header byte while count is positive, so the loop
                // always moves forward and ends.
                bytesRead = item.Decode(data, offset, count);
                offset += bytesRead;
                count -= bytesRead;
                yield return item;
            }
        }

        public void Encode(System.Collections.Generic.IList<byte> data)
        {
            Throw.If.Null(data, "data");
            if (data == null) { throw new ArgumentNullException("data"); }
            // Invalid items write nothing, not even a header.
            if (!IsValid) { return; }
            int size = DataSize;
            // Builds the header back from size, type and tag, turning a 4-byte size into code 3.
            data.Add((byte)((size == 4 ? 3 : size) | ((byte)ItemType << 2) | (Tag << 4)));
            foreach (byte value in Data)
            {
                data.Add(value);
            }
        }

        public static void Encode(System.Collections.Generic.IEnumerable<EncodedItem> items, System.Collections.Generic.IList<byte> data)
        {
            Throw.If.Null(data, "data").Null(items, "items");
            foreach (EncodedItem item in items)
            {
                item.Encode(data);
            }
        }

        public System.Collections.Generic.IList<byte> Data
        {
            get { return _data; }
            private set { _data = value; }
        }

        public int DataSize
        {
            get
            {
                if (!IsValid) { return 0; }
                return Data.Count;
            }
        }

        public uint DataValue
        {
            get
            {
                if (!IsValid) { return 0; }
                // Little-endian: bytes 34 12 give 0x1234. Missing high bytes count as 0.
                return (uint)(GetByte(0) | GetByte(1) << 8 | GetByte(2) << 16) | (uint)GetByte(3) << 24;
            }
            set
            {
                // Example widths: 0x7F uses one byte, 0x1234 uses two (34 12), 0x12345 uses four.
                // 0 still stores one byte.
                Data.Clear();
                Data.Add((byte)value);
                if (value > byte.MaxValue)
                {
                    Data.Add((byte)(value >> 8));
                }
                if (value > ushort.MaxValue)
                {
                    Data.Add((byte)(value >> 16));
                    Data.Add((byte)(value >> 24));
                }
            }
        }

        public int DataValueSigned
        {
            get
            {
                if (!IsValid) { return 0; }
                // Sign-extends from the stored width, so a single byte 0xFF reads as -1 and the
                // bytes FF 7F read as 32767.
                switch (Data.Count)
                {
                    case 1:
                        return (sbyte)DataValue;
                    case 2:
                        return (short)DataValue;
                    case 4:
                        return (int)DataValue;
                    default:
                        return 0;
                }
            }
            set
            {
                // Passes through the unsigned setter, so any negative value always takes four
                // bytes. A positive value whose top stored bit is set gets the next width, so it
                // does not read back as negative.
                DataValue = (uint)value;
                if (value > 0)
                {
                    if (Data.Count == 1 && value > sbyte.MaxValue) { Data.Add(0); }
                    else if (Data.Count == 2 && value > short.MaxValue) { Data.Add(0); Data.Add(0); }
                }
            }
        }

        public byte Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        public GlobalItemTag TagForGlobal
        {
            get { return (GlobalItemTag)Tag; }
            set { Tag = (byte)value; }
        }

        public LocalItemTag TagForLocal
        {
            get { return (LocalItemTag)Tag; }
            set { Tag = (byte)value; }
        }

        public MainItemTag TagForMain
        {
            get { return (MainItemTag)Tag; }
            set { Tag = (byte)value; }
        }

        public ItemType ItemType
        {
            get { return _itemType; }
            set { _itemType = value; }
        }

        public bool IsValid
        {
            get
            {
                if (!IsLongItem)
                {
                    // A short item may hold only 0, 1, 2 or 4 data bytes, the sizes the header's
                    // size code can express.
                    if (Data.Count != 0 && Data.Count != 1 && Data.Count != 2 && Data.Count != 4)
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
        }

        public bool IsLongItem
        {
            get
            {
                if (ItemType == ItemType.Reserved)
                {
                    if ((byte)Tag == 15)
                    {
                        return Data.Count < 1 + 1 + 2 + 1 + 1 ? true : false;
                    }
                }

                return false;
            }
        }
    }
}

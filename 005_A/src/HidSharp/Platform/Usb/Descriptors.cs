/*
 * Decodes and re-encodes HID report descriptor short items, alongside a trace helper and one
 * shared state object. DecodeFromBytes splits a prefix byte into data size (low two bits), type
 * (next two) and tag (high four), then copies that many data bytes. FromBytes repeats this over a
 * range, and AppendToBytes rebuilds the same prefix, so short items round-trip. Value and
 * SignedValue treat the data bytes as a little-endian number.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace HidSharp.Platform.Usb
{
    /// <summary>
    /// Created once, at type initialization, from what YUV.DF(5444) returns.
    /// </summary>
    static class GlobalState
    {
        public static readonly SharedState Instance = new SharedState(YUV.DF(5444));
    }

    public static class DebugLog
    {
        private static bool _traceEnabled, _traceToStderr;

        /// <summary>
        /// TraceToStderr starts true only if YUV.DF(5448) is nonzero.
        /// </summary>
        static DebugLog()
        {
            TraceToStderr = (YUV.DF(5448) != 0);
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to D and Write disappear from callers built
        /// without TRACE, and their arguments are not evaluated. D throws when b is false.
        /// </summary>
        [Conditional("TRACE")] internal static void D(bool b, string c) { if (!b) { c += " Condition not met!"; throw new InvalidOperationException(c); } }

        /// <summary>
        /// Writes to System.Diagnostics.Trace under the category "HidSharp", and only while Trace
        /// is true.
        /// </summary>
        [Conditional("TRACE")] internal static void Write(string b)                    { if (Trace) { System.Diagnostics.Trace.WriteLine(b, "HidSharp"); } }
        [Conditional("TRACE")] internal static void Write(string b, object c)          { if (Trace) { Write(string.Format(b, c)); } }
        [Conditional("TRACE")] internal static void Write(string b, params object[] c) { if (Trace) { Write(string.Format(b, c)); } }

        public static bool Trace
        {
            get { return _traceEnabled; }
            set { _traceEnabled = value; }
        }

        public static bool TraceToStderr
        {
            get { return _traceToStderr; }
            set { _traceToStderr = value; }
        }
    }

    public sealed class HidReportDescriptorItem
    {
        private IList<byte> _items;
        private byte _tag;
        private HidItemType _type;

        public HidReportDescriptorItem()
        {
            Items = new List<byte>();
        }

        /// <summary>
        /// Reserved-type items have no tag enum, so they print only the numeric tag.
        /// </summary>
        public override string ToString()
        {
            switch (Type)
            {
                case HidItemType.Main:
                    return string.Format("{0} {1}", (object)TagForMain, (object)Value);
                case HidItemType.Global:
                    return string.Format("{0} {1}", (object)TagForGlobal, (object)Value);
                case HidItemType.Local:
                    return string.Format("{0} {1}", (object)TagForLocal, (object)Value);
                default:
                    return Tag.ToString();
            }
        }

        public void Clear()
        {
            this.Items.Clear();
            this.Tag = 0;
            this.Type = HidItemType.Main;
        }

        /// <summary>
        /// Returns 0 past the end, which lets Value read 1- and 2-byte items as if the missing high
        /// bytes were zero.
        /// </summary>
        private byte GetItemDataByte(int index)
        {
            if (index < 0 || index >= this.Items.Count)
            {
                return 0;
            }

            return this.Items[index];
        }

        /// <summary>
        /// Once remainingBytes reaches 0 it returns 0 and changes nothing. An index outside the
        /// list still uses up one remaining byte but yields 0 and leaves index unchanged.
        /// </summary>
        private static byte DecodeShortItem(IList<byte> itemBytes, ref int index, ref int remainingBytes)
        {
            if (remainingBytes <= 0)
            {
                return 0;
            }

            remainingBytes = remainingBytes - 1;
            if (index < 0 || index >= itemBytes.Count)
            {
                return 0; // Treat out of bounds as zero.
            }
            return itemBytes[index++];
        }

        public int DecodeFromBytes(IList<byte> b, int index, int bytes)
        {
            Throw.If.OutOfRange(b, index, bytes);

            Clear();
            int initialBytes = bytes;

            // Example: prefix 0x26 gives size 2, type (0x26 >> 2) & 3 = 1 and tag 2. Size code 3
            // means four data bytes.
            byte prefix = DecodeShortItem(b, ref index, ref bytes);
            int size = (prefix & 3);
            if (size == 3) { size = 4; }
            this.Type = (HidItemType)(byte)((prefix >> 2) & 3);
            this.Tag = (byte)(prefix >> 4);

            // If the range ends early, the missing bytes are filled with zeros, so Items always
            // holds size bytes.
            for (int i = 0; i < size; i++)
            {
                Items.Add(DecodeShortItem(b, ref index, ref bytes));
            }

            // Counts only bytes taken from the range, never the padding: when bytes is positive,
            // the result is at least the prefix byte and at most bytes.
            return initialBytes - bytes;
        }

        /// <summary>
        /// As an iterator, the range check runs only when enumeration starts. Each step consumes at
        /// least the prefix byte, so the loop always ends.
        /// </summary>
        public static IEnumerable<HidReportDescriptorItem> FromBytes(IList<byte> b, int index, int bytes)
        {
            Throw.If.OutOfRange(b, index, bytes);

            while (bytes > 0)
            {
                HidReportDescriptorItem item = new HidReportDescriptorItem();
                int consumed = item.DecodeFromBytes(b, index, bytes);
                index += consumed; bytes -= consumed;
                yield return item;
            }
        }

        public void AppendToBytes(IList<byte> bytes)
        {
            Throw.If.Null(bytes, "bytes");

            if (bytes == null) { throw new ArgumentNullException("bytes"); }
            // Long-form items and items with three data bytes add nothing.
            if (!IsShortForm) { return; }

            int size = DataSize;
            // Size 4 is written back as code 3. Example: type 1, tag 2 and one data byte give 1 |
            // 1 << 2 | 2 << 4 = 0x25.
            bytes.Add((byte)((size == 4 ? 3 : size) | (byte)Type << 2 | Tag << 4));

            foreach (byte v in Items)
            {
                bytes.Add(v);
            }
        }

        public static void AppendToBytes(IEnumerable<HidReportDescriptorItem> source, IList<byte> bytes)
        {
            Throw.If.Null(bytes, "bytes").Null(source, "source");

            foreach (HidReportDescriptorItem item in source)
            {
                item.AppendToBytes(bytes);
            }
        }

        public IList<byte> Items
        {
            get { return _items; }
            private set { _items = value; }
        }

        public int DataSize
        {
            get
            {
                if (!IsShortForm) { return 0; }
                return Items.Count;
            }
        }

        public uint Value
        {
            get
            {
                if (!IsShortForm) { return 0; }
                // Little-endian: {0x34, 0x12} reads as 0x1234, and non-short items read as 0.
                return (uint)(GetItemDataByte(0) | GetItemDataByte(1) << 8) | (uint)GetItemDataByte(2) << 16 | (uint)GetItemDataByte(3) << 24;
            }
            set
            {
                // Keeps the fewest bytes short form allows: one up to 0xFF, two up to 0xFFFF,
                // otherwise four. Example: 0x12345 becomes {0x45, 0x23, 0x01, 0x00}. Zero still
                // stores one byte.
                Items.Clear();
                Items.Add((byte)value);
                if (value > byte.MaxValue)  { Items.Add((byte)(value >> 8)); }
                if (value > ushort.MaxValue) { Items.Add((byte)(value >> 16)); Items.Add((byte)(value >> 24)); }
            }
        }

        public int SignedValue
        {
            // Sign-extends by data width, so {0xFE} reads as -2; an item with no data reads as 0.
            get
            {
                if (!IsShortForm) { return 0; }
                if (Items.Count == 1) { return (sbyte)Value; }
                if (Items.Count == 2) { return (short)Value; }
                if (Items.Count == 4) { return (int)Value; }
                return 0;
            }
            set
            {
                if (value == 0)
                {
                    this.Value = (uint)value;
                }
                else if (value >= sbyte.MinValue && value <= sbyte.MaxValue)
                {
                    // Stores the byte pattern, for example -2 as 0xFE; the YUV.DF comparison may
                    // then append one more byte.
                    this.Value = (uint)(byte)value;
                    if (value < YUV.DF(5912)) { Items.Add((byte)YUV.DF(5916)); }
                }
                else if (value >= short.MinValue && value <= short.MaxValue)
                {
                    this.Value = (uint)(ushort)value;
                    if (value < YUV.DF(5928)) { Items.Add((byte)YUV.DF(5932)); Items.Add((byte)YUV.DF(5936)); }
                }
                else
                {
                    this.Value = (uint)value;
                }
            }
        }

        public byte Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        /// <summary>
        /// TagForMain, TagForGlobal and TagForLocal all read and write the same Tag byte; Type
        /// decides which one applies.
        /// </summary>
        public HidMainItemTag TagForMain
        {
            get { return (HidMainItemTag)Tag; }
            set { this.Tag = (byte)value; }
        }

        public HidGlobalItemTag TagForGlobal
        {
            get { return (HidGlobalItemTag)Tag; }
            set { this.Tag = (byte)value; }
        }

        public HidLocalItemTag TagForLocal
        {
            get { return (HidLocalItemTag)Tag; }
            set { this.Tag = (byte)value; }
        }

        public HidItemType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// A three-byte item is neither short nor long form.
        /// </summary>
        public bool IsShortForm
        {
            get
            {
                if (IsLongForm) { return false; }
                int count = Items.Count;
                return count == 0 || count == 1 || count == 2 || count == 4;
            }
        }

        public bool IsLongForm
        {
            get
            {
                // Tag 15 with Reserved type but fewer than two data bytes still counts as short
                // form.
                if (Tag == 15 && Type == HidItemType.Reserved)
                {
                    return Items.Count >= 2;
                }
                return false;
            }
        }
    }
}

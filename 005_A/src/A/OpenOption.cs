/*
 * Keeps a registry of options, each identified by a Guid and carrying a default value, a display
 * name and a pair of delegates that turn a value into bytes and back. The static constructor
 * registers the built-in options. New adds each option to a shared dictionary under a lock and
 * rejects a Guid that is already present, while FromGuid looks options up there and returns null
 * for an unknown Guid. Because each Guid maps to exactly one instance, reference equality is
 * enough for Equals, and the hash code comes from the Guid.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace A
{
    public sealed partial class OpenOption
    {
        /// <summary>
        /// Shared across threads; both FromGuid and New lock on this dictionary before touching it.
        /// </summary>
        private static Dictionary<Guid, OpenOption> options = new Dictionary<Guid, OpenOption>();

        private LYR deserializer;

        private ZYR serializer;

        public static OpenOption Hid { get; private set; }

        public static OpenOption Utf8String { get; private set; }

        public static OpenOption VisibilityType { get; private set; }

        public static OpenOption VisibilityTime { get; private set; }

        public static OpenOption UpdateInterval { get; private set; }

        public static OpenOption Initial { get; private set; }

        internal static OpenOption SetFlag { get; private set; }

        private OpenOption()
        {
        }

        /// <summary>
        /// Each decoder is paired with the encoder that writes the layout it reads; SetFlag has a
        /// null default, while the others default to their value type's default.
        /// </summary>
        static OpenOption()
        {
            OpenOption.Hid = OpenOption.New(new Guid("3BB32C26-C223-437b-81D2-6FD322AA03C3"), new LYR(OpenOption.DeserializeBoolean), new ZYR(OpenOption.SerializeBoolean), default(bool), "HID");
            OpenOption.Utf8String = OpenOption.New(new Guid("7AE7BB08-CE50-4D35-A21F-BE5C766287DD"), new LYR(OpenOption.DeserializeBoolean), new ZYR(OpenOption.SerializeBoolean), default(bool), "UTF-8 String");
            OpenOption.VisibilityType = OpenOption.New(new Guid("F2C8743E-74C2-423a-BB28-9B0DCAFEE000"), new LYR(OpenOption.DeserializeEnum), new ZYR(OpenOption.SerializeEnum), default(FQR), "Visibility Type");
            OpenOption.VisibilityTime = OpenOption.New(new Guid("69EAB4DF-888E-4338-B68C-72A4A8ACD22C"), new LYR(OpenOption.DeserializeInt32), new ZYR(OpenOption.SerializeInt32), default(int), "Visibility Time");
            OpenOption.UpdateInterval = OpenOption.New(new Guid("DACE8506-DAA6-41D5-A1C1-2ABBDF501548"), new LYR(OpenOption.DeserializeInt32), new ZYR(OpenOption.SerializeInt32), default(int), "Update Interval");
            OpenOption.Initial = OpenOption.New(new Guid("50E273AD-2DE9-4DE5-B938-7D2B7BABA345"), new LYR(OpenOption.DeserializeBoolean), new ZYR(OpenOption.SerializeBoolean), default(bool), "Initial (was Known)");
            OpenOption.SetFlag = OpenOption.New(new Guid("C8F20468-08BD-4904-ACDE-8205E44A8FD3"), new LYR(OpenOption.GX), new ZYR(OpenOption.LX), null, "Set Flag");
        }

        public override bool Equals(object obj)
        {
            return (object)this == obj;
        }

        public override int GetHashCode()
        {
            return this.Guid.GetHashCode();
        }

        public override string ToString()
        {
            return this.FriendlyName;
        }

        public static OpenOption FromGuid(Guid guid)
        {
            lock (OpenOption.options)
            {
                if (OpenOption.options.TryGetValue(guid, out OpenOption option))
                    return option;
                else
                    return null;
            }
        }

        /// <summary>
        /// Without a friendly name, the Guid in braced form is used, e.g.
        /// {3bb32c26-c223-437b-81d2-6fd322aa03c3}.
        /// </summary>
        public static OpenOption New(Guid guid, LYR deserialize, ZYR serialize, object defaultValue = null, string friendlyName = null)
        {
            ISR.FX(ESR.FX, deserialize, "keySource");
            ISR.FX(ESR.FX, serialize, "valueSource");
            lock (OpenOption.options)
            {
                // Registering the same Guid twice throws, so the built-in options' Guids cannot be
                // registered again through New.
                if (OpenOption.options.ContainsKey(guid))
                    throw new ArgumentException();

                var value = new OpenOption();

                value.Guid = guid;
                value.DefaultValue = defaultValue;
                value.FriendlyName = friendlyName ?? guid.ToString("B");
                value.deserializer = deserialize;
                value.serializer = serialize;

                OpenOption.options.Add(guid, value);

                return value;
            }
        }

        private static object DeserializeBoolean(byte[] bytes)
        {
            // An empty array decodes to null instead of throwing; only the lowest bit of the first
            // byte is read, so 0x03 gives true and 0x02 gives false.
            if (bytes.Length < 1)
                return null;
            return (bytes[0] & 1) == 1;
        }

        private static byte[] SerializeBoolean(object value)
        {
            var bytes = new byte[1];
            bytes[0] = (byte)((bool)value ? 1 : 0);
            return bytes;
        }

        private static object DeserializeInt32(byte[] bytes)
        {
            // Fewer than four bytes decode to null; otherwise the first four are read in machine
            // byte order, e.g. {1,0,0,0} gives 1 on a little-endian machine.
            if (bytes.Length < sizeof(int))
                return null;
            return BitConverter.ToInt32(bytes, 0);
        }

        private static byte[] SerializeInt32(object value)
        {
            // Always four bytes, in the same machine byte order that DeserializeInt32 reads.
            return BitConverter.GetBytes((int)value);
        }

        public object Deserialize(byte[] bytes)
        {
            return WMR.FX(this.deserializer, bytes);
        }

        public byte[] Serialize(object value)
        {
            return HMR.FX(this.serializer, value);
        }

        public object DefaultValue { get; private set; }

        public string FriendlyName { get; private set; }

        public Guid Guid { get; private set; }

        private static object DeserializeEnum(byte[] bytes)
        {
            // The enum value is taken from byte 4 of a five-byte record; bytes 0 to 3 are ignored,
            // and a shorter array decodes to null.
            if (bytes.Length < 5)
                return null;
            return (FQR)bytes[4];
        }

        private static byte[] SerializeEnum(object value)
        {
            // Only byte 4 is written and bytes 0 to 3 stay zero, so the result round-trips through
            // DeserializeEnum; the cast keeps just the low eight bits of the enum value.
            var bytes = new byte[5];
            bytes[4] = (byte)(FQR)value;
            return bytes;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Text;


namespace A
{
    /**
        <summary>
            Represents a name space.
        </summary>
    */
    public sealed partial class GNS
    {
        /// <summary>
        /// Every created space is kept here for the life of the process, keyed by its Guid, and all
        /// reads and writes lock this dictionary.
        /// </summary>
        static Dictionary<Guid, GNS> registry = new Dictionary<Guid, GNS>();

        public static GNS BooleanSpace { get; private set; }

        public static GNS SecondBooleanSpace { get; private set; }

        public static GNS EnumSpace { get; private set; }

        public static GNS Int32Space { get; private set; }

        public static GNS SecondInt32Space { get; private set; }

        public static GNS ThirdBooleanSpace { get; private set; }

        internal static GNS PseudoSpace { get; private set; }

        /// <summary>
        /// The built-in spaces are registered before any other code can call Create, so a later
        /// Create with one of their Guids throws ArgumentException.
        /// </summary>
        static GNS()
        {
            BooleanSpace = Create(new Guid(QYS.NH(4875)), BooleanFromBytes, BooleanToBytes, YYS.NH(2124) != 0, QYS.NH(4856));
            SecondBooleanSpace = Create(new Guid(QYS.NH(4979)), BooleanFromBytes, BooleanToBytes, YYS.NH(2128) != 0, QYS.NH(4952));
            EnumSpace = Create(new Guid(QYS.NH(5073)), EnumFromBytes, EnumToBytes, (EFS)YYS.NH(2132), QYS.NH(5056));
            Int32Space = Create(new Guid(QYS.NH(5195)), Int32FromBytes, Int32ToBytes, YYS.NH(2136), QYS.NH(5150));
            SecondInt32Space = Create(new Guid(QYS.NH(5309)), Int32FromBytes, Int32ToBytes, YYS.NH(2140), QYS.NH(5272));
            ThirdBooleanSpace = Create(new Guid(QYS.NH(5386)), BooleanFromBytes, BooleanToBytes, YYS.NH(2144) != 0, QYS.NH(1110));
            // This space uses the QH and YH converters and has a null default value.
            PseudoSpace = Create(new Guid(QYS.NH(5486)), QH, YH, null, QYS.NH(5463));
        }
        private GNS() { }

        /// <summary>
        /// Equality is by reference. Because Create refuses a second space for a Guid, a Guid maps
        /// to one instance, and hashing on Id stays consistent with reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj == this;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }

        /**
            <summary>
                Gets the registered name space associated with the specified <see cref="System.Guid"/>.
            </summary>
            <param name="guid">The <see cref="System.Guid"/> of the name space.</param>
        */
        public static GNS Get(Guid guid)
        {
            lock (registry)
            {
                // Returns null when no space has this Guid. Unknown Guids never throw here.
                GNS space; return registry.TryGetValue(guid, out space) ? space : null;
            }
        }

        /**
            <summary>
                Creates a name space.
                The name space <see cref="System.Guid"/> must be unique,
                so an exception is thrown if a name space already exists.
            </summary>
            <param name="guid">The <see cref="System.Guid"/> of the name space.</param>
            <param name="fromBytes">The byte array to value conversion delegate.</param>
            <param name="toBytes">The value to byte array conversion delegate.</param>
            <param name="defaultValue">The default value.</param>
            <param name="name">The friendly name of the name space.</param>
        */
        public static GNS Create(Guid guid, FNS fromBytes, DNS toBytes, object defaultValue = null, string name = null)
        {
            // Both converter delegates are checked before the lock is taken, so a bad argument
            // never touches the registry.
            JXS.NH(RXS.NH, fromBytes, QYS.NH(4779)); JXS.NH(RXS.NH, toBytes, QYS.NH(4818));

            lock (registry)
            {
                // The uniqueness check and the insert share one lock, so two threads creating the
                // same Guid cannot both succeed.
                if (registry.ContainsKey(guid)) { throw new ArgumentException(); }

                var space = new GNS(); space.Id = guid;
                // When no name is given, the Guid's string form is used, so Name and ToString
                // always return a string.
                space.DefaultValue = defaultValue; space.Name = name ?? guid.ToString(QYS.NH(4853));
                space.fromBytesConverter = fromBytes;
                space.toBytesConverter = toBytes;
                return registry[guid] = space;
            }
        }

        #region Storage

        /// <summary>
        /// All three values are set only inside Create and never change after the space is
        /// registered.
        /// </summary>
        object defaultValue; public object DefaultValue { get { return defaultValue; } private set { defaultValue = value; } }
        string name; public string Name { get { return name; } private set { name = value; } }
        Guid id; public Guid Id { get { return id; } private set { id = value; } }

        /**
            <summary>
                Returns a value based on the specified byte array using the name space.
            </summary>
            <param name="buffer">The byte array to convert.</param>
        */
        public object FromBytes(byte[] buffer) { return AYS.NH(fromBytesConverter, buffer); }

        /**
            <summary>
                Returns a byte array that represents the specified value using the name space.
            </summary>
            <param name="value">The value to convert.</param>
        */
        public byte[] ToBytes(object value) { return BYS.NH(toBytesConverter, value); }

        /**
            <summary>
                Converts a byte array to a <see cref="System.Boolean"/>.
            </summary>
            <param name="buffer">The byte array to convert.</param>
        */
        static object BooleanFromBytes(byte[] buffer)
        {
            // A buffer shorter than the required length yields null, not an exception, and callers
            // must handle a null value.
            return buffer.Length < YYS.NH(2064) ? null : (object)(((buffer[YYS.NH(2068)] & YYS.NH(2072)) == YYS.NH(2076) ? 1 : 0) == YYS.NH(2080));
        }

        /**
            <summary>
                Converts a <see cref="System.Boolean"/> to a byte array.
            </summary>
            <param name="value">The value to convert.</param>
        */
        static byte[] BooleanToBytes(object value)
        {
            var buffer = new byte[YYS.NH(2084)];
            // The bool is unboxed directly, so passing any other type throws InvalidCastException.
            buffer[YYS.NH(2088)] = (byte)((bool)value ? YYS.NH(2096) : YYS.NH(2092));
            return buffer;
        }

        /**
            <summary>
                Converts a byte array to a <see cref="System.Int32"/>.
            </summary>
            <param name="buffer">The byte array to convert.</param>
        */
        static object Int32FromBytes(byte[] buffer)
        {
            // BitConverter reads in the machine's byte order, which is the same order Int32ToBytes
            // writes.
            return buffer.Length < YYS.NH(2100) ? null : (object)BitConverter.ToInt32(buffer, YYS.NH(2104));
        }

        /**
            <summary>
                Converts a <see cref="System.Int32"/> to a byte array.
            </summary>
            <param name="value">The value to convert.</param>
        */
        static byte[] Int32ToBytes(object value)
        {
            // The result is always four bytes, and a non-int value throws InvalidCastException.
            return BitConverter.GetBytes((int)value);
        }

        /**
            <summary>
                Converts a byte array to a <see cref="EFS"/>.
            </summary>
            <param name="buffer">The byte array to convert.</param>
        */
        static object EnumFromBytes(byte[] buffer)
        {
            return buffer.Length < YYS.NH(2108) ? null : (object)(EFS)buffer[YYS.NH(2112)];
        }

        /**
            <summary>
                Converts a <see cref="EFS"/> to a byte array.
            </summary>
            <param name="value">The value to convert.</param>
        */
        static byte[] EnumToBytes(object value)
        {
            var buffer = new byte[YYS.NH(2116)];
            // The enum is cast to a byte, so any underlying value outside one byte is truncated.
            buffer[YYS.NH(2120)] = (byte)(EFS)value;
            return buffer;
        }

        FNS fromBytesConverter;
        DNS toBytesConverter;

        #endregion
    }
}

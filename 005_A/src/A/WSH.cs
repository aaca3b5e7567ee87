/*
 * Defines option keys. Each WSH is created only through Register with a Guid, a parser and
 * serializer pair, a default and a name, and is kept in a static registry that LookUp searches by
 * Guid. The static constructor registers the known modes. Parse and Serialize hand the key's pair
 * to NXI.EE or UXI.EE. Equality is by reference and hashing is by Id, so a key works in
 * dictionaries such as the one CSH keeps.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace A
{
    public sealed partial class WSH
    {
        #region Known Modes

        public static WSH LaunchExclusive { get; private set; }
        public static WSH RetrieveLinkProperties { get; private set; }
        public static WSH TickResolution { get; private set; }
        public static WSH CurrentFrame { get; private set; }
        public static WSH Priority { get; private set; }
        public static WSH LaunchTime { get; private set; }
        internal static WSH ThreadTransparency { get; private set; }

        #endregion

        /// <summary>
        /// Field initializers run before the static constructor body, so the registry exists when
        /// the known modes are registered. Every access to it is locked on the dictionary.
        /// </summary>
        static Dictionary<Guid, WSH> _registry = new Dictionary<Guid, WSH>();

        private TSH _parser;
        private QSH _serializer;

        static WSH()
        {
            LaunchExclusive = Register(new Guid(CXI.EE(5446)), System_Boolean, Boolean_System, TXI.XE(2300) != 0, CXI.EE(5427));
            RetrieveLinkProperties = Register(new Guid(CXI.EE(5550)), System_Boolean, Boolean_System, TXI.XE(2304) != 0, CXI.EE(5523));
            TickResolution = Register(new Guid(CXI.EE(5644)), System_Enum, Enum_System, (XJH)TXI.XE(2308), CXI.EE(5627));
            CurrentFrame = Register(new Guid(CXI.EE(5766)), System_Int32, Int32_System, TXI.XE(2312), CXI.EE(5721));
            Priority = Register(new Guid(CXI.EE(5880)), System_Int32, Int32_System, TXI.XE(2316), CXI.EE(5843));
            LaunchTime = Register(new Guid(CXI.EE(5957)), System_Boolean, Boolean_System, TXI.XE(2320) != 0, CXI.EE(1484));
            // ThreadTransparency is registered with WX and YX as its pair and a null default, so
            // CSH.GetValue yields null for it until a value is set.
            ThreadTransparency = Register(new Guid(CXI.EE(6057)), WX, YX, null, CXI.EE(6034));
        }

        private WSH() { }

        /// <summary>
        /// Gets the type's default value.
        /// </summary>
        public object DefaultValue { get; private set; }

        /// <summary>
        /// Gets the name used to identify the option.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the unique identifier associated with the option.
        /// </summary>
        public Guid Id { get; private set; }

        public override bool Equals(object obj)
        {
            // Reference equality is enough because the private constructor is called only from
            // Register, which refuses a Guid already in the registry, so each Id has a single
            // instance.
            return obj == this;
        }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }

        public static WSH LookUp(Guid guid)
        {
            WSH value;
            lock (_registry)
            {
                if (!_registry.TryGetValue(guid, out value))
                {
                    return null;
                }
            }
            return value;
        }

        public static WSH Register(Guid guid, TSH parser, QSH serializer, object defaultValue = null, string debugIdentifier = null)
        {
            GUH.XE<TSH>(DNH.GE, parser, CXI.EE(5350));
            GUH.XE<QSH>(DNH.GE, serializer, CXI.EE(5389));
            WSH value;
            lock (_registry)
            {
                if (_registry.ContainsKey(guid))
                {
                    // Registering the same Guid twice throws here, before anything is added.
                    throw new ArgumentException();
                }
                value = new WSH();
                value.Id = guid;
                value.DefaultValue = defaultValue;
                // Without a debug identifier, the name is the Guid formatted with a format string
                // from CXI.
                value.Name = debugIdentifier ?? guid.ToString(CXI.EE(5424));
                value._parser = parser;
                value._serializer = serializer;
                _registry.Add(guid, value);
            }
            return value;
        }

        private static object System_Boolean(byte[] buffer)
        {
            // Buffers shorter than the required length parse to null rather than throwing, and the
            // other parsers below do the same.
            if (buffer.Length < TXI.XE(2240))
            {
                return null;
            }
            return ((buffer[TXI.XE(2244)] & TXI.XE(2248)) == TXI.XE(2252) ? 1 : 0) == TXI.XE(2256);
        }
        private static byte[] Boolean_System(object value)
        {
            var buf = new byte[TXI.XE(2260)];
            // The unboxing cast throws for null or for a value that is not a bool, and the other
            // serializers below cast in the same way.
            buf[TXI.XE(2264)] = (byte)((bool)value ? TXI.XE(2272) : TXI.XE(2268));
            return buf;
        }

        private static object System_Int32(byte[] buffer)
        {
            if (buffer.Length < TXI.XE(2276))
            {
                return null;
            }
            // BitConverter uses the machine's byte order, which matches GetBytes in Int32_System
            // on the same machine.
            return BitConverter.ToInt32(buffer, TXI.XE(2280));
        }
        private static byte[] Int32_System(object value)
        {
            return BitConverter.GetBytes((int)value);
        }

        private static object System_Enum(byte[] buffer)
        {
            if (buffer.Length < TXI.XE(2284))
            {
                return null;
            }
            return (XJH)buffer[TXI.XE(2288)];
        }
        private static byte[] Enum_System(object value)
        {
            var buf = new byte[TXI.XE(2292)];
            buf[TXI.XE(2296)] = (byte)(XJH)value;
            return buf;
        }

        public object Parse(byte[] b)
        {
            return NXI.EE(_parser, b);
        }

        public byte[] Serialize(object b)
        {
            return UXI.EE(_serializer, b);
        }
    }
}

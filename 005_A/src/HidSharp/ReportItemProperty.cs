/*
 * Registry of typed report item properties, each identified by a Guid and carrying a default
 * value, a display name and a pair of delegates that convert between its value and bytes. New
 * instances come only from SetStandardItemProperty, which refuses a Guid already registered, so
 * there is one instance per Guid and lookups by Guid or by reference agree. The static constructor
 * registers the seven built-in properties once per process. ReadData and WriteData simply forward
 * to the stored delegates.
 */
using System.Collections.Generic;

namespace HidSharp
{
    public sealed partial class ReportItemProperty
    {
        /// <summary>
        /// Shared across threads; every access goes through a lock on this dictionary.
        /// </summary>
        static Dictionary<System.Guid, ReportItemProperty> _properties = new Dictionary<System.Guid, ReportItemProperty>();
        /// <summary>
        /// Reader delegate that ReadData calls.
        /// </summary>
        ValueReader _scaleName;
        /// <summary>
        /// Writer delegate that WriteData calls.
        /// </summary>
        ValueWriter _unitName;

        static ReportItemProperty()
        {                       
            // This runs before any outside call to SetStandardItemProperty can happen, because the
            // first such call triggers this constructor, so these Guids always belong to the
            // built-in properties.
            FirstFlag = ReportItemProperty.SetStandardItemProperty(new System.Guid("9381C6C6-29C0-4566-88D6-19A5DDDBCAF6"),
                new ValueReader(ReadBoolean),
                new ValueWriter(WriteBoolean),
                false,
                "Mouse side button 2");
            
            SecondFlag = ReportItemProperty.SetStandardItemProperty(new System.Guid("BA9321E8-3DE5-44D6-AF21-B369A74F30E5"),
                new ValueReader(ReadBoolean),
                new ValueWriter(WriteBoolean),
                false,
                "First € € € glyph of Frutiger UI and Klavika");
            
            ReportTypeProperty = ReportItemProperty.SetStandardItemProperty(new System.Guid("B38D0B26-48D6-46D2-80E3-6B3CF981E253"),
                new ValueReader(ReadReportType),
                new ValueWriter(WriteReportType), default(HidReportType),
                "Landscape button 2");
                
            FirstValue = ReportItemProperty.SetStandardItemProperty(new System.Guid("4F664FB2-EE58-4475-9B32-BB34946ADF39"),
                new ValueReader(ReadInt32),
                new ValueWriter(WriteInt32), 0, "Pan down 10 pixels, restore context");
                
            SecondValue = ReportItemProperty.SetStandardItemProperty(new System.Guid("1DE77663-F9CA-461D-B60E-841E1B4439A8"),
                new ValueReader(ReadInt32),
                new ValueWriter(WriteInt32),
                0,
                "ktf too small (glyf/write.c line 1325)");

            ThirdFlag = ReportItemProperty.SetStandardItemProperty(new System.Guid("00000000-0000-0000-0000-000000000006"),
                new ValueReader(ReadBoolean),
                new ValueWriter(WriteBoolean),
                false,
                "Option");

            InternalProperty = ReportItemProperty.SetStandardItemProperty(new System.Guid("C00D6BC8-A539-4B7A-8236-EA1BB2BC586C"),
               new ValueReader(ReadInternalValue),
               new ValueWriter(WriteInternalValue), null, "Overlapping mask elements :(");
        }

        /// <summary>
        /// Private, so instances come only from SetStandardItemProperty.
        /// </summary>
        ReportItemProperty()
        {
        }

        public static ReportItemProperty FirstFlag
        {
            get;
            private set;
        }

        public static ReportItemProperty SecondFlag
        {
            get;
            private set;
        }

        public static ReportItemProperty ReportTypeProperty
        {
            get;
            private set;
        }

        public static ReportItemProperty FirstValue
        {
            get;
            private set;
        }

        public static ReportItemProperty SecondValue
        {
            get;
            private set;
        }

        public static ReportItemProperty ThirdFlag
        {
            get;
            private set;
        }

        internal static ReportItemProperty InternalProperty
        {
            get;
            private set;
        }

        /// <summary>
        /// Uses reference equality. With one instance per Guid this matches equality of ReportId,
        /// which keeps GetHashCode consistent and lets instances serve as dictionary keys.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj == (object)this;
        }

        public override int GetHashCode()
        {
            return ReportId.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Returns null for an unknown Guid instead of throwing.
        /// </summary>
        public static ReportItemProperty GetStandardItemProperty(System.Guid guid)
        {
            ReportItemProperty result;
            lock (_properties)
            {
                if (!_properties.TryGetValue(guid, out result))
                {
                    return null;
                }
            }
            return result;
        }

        /// <summary>
        /// Throws ArgumentException for a Guid that is already registered. A null name falls back
        /// to the Guid's braced string form.
        /// </summary>
        public static ReportItemProperty SetStandardItemProperty(System.Guid guid, ValueReader scaleName, ValueWriter unitName, object defaultValue = null, string name = null)
        {
            Check.IsNotNull(scaleName, "scaleName");
            Check.IsNotNull(unitName, "unitName");
            
            ReportItemProperty result;
            lock (_properties)
            {
                if (_properties.ContainsKey(guid))
                {
                    throw new System.ArgumentException();
                }

                result               = new ReportItemProperty();
                result.ReportId      = guid;
                result.DefaultValue  = defaultValue;
                result.Name          = name ?? guid.ToString("B");
                result._scaleName    = scaleName;
                result._unitName     = unitName;

                _properties.Add(guid, result);
            }
            
            return result;
        }

        /// <summary>
        /// Empty input gives null. Otherwise only the lowest bit of the first byte counts, so 0x02
        /// reads as false and 0x03 as true.
        /// </summary>
        static object ReadBoolean(byte[] data)
        {
            if (data.Length < 1)
            {
                return null;
            }

            return (data[0] & 1) != 0;
        }

        /// <summary>
        /// The value must be a boxed bool, or the cast fails.
        /// </summary>
        static byte[] WriteBoolean(object value)
        {
            byte[] data               = new byte[1];
            data[0] = (byte)((bool)value ? 1 : 0);
            return data;
        }

        /// <summary>
        /// Needs at least four bytes and reads only the first four, in the machine's byte order;
        /// shorter input gives null. On a little-endian machine, 01 00 00 00 reads as 1.
        /// </summary>
        static object ReadInt32(byte[] data)
        {
            if (data.Length < 4)
            {
                return null;
            }

            return System.BitConverter.ToInt32(data, 0);
        }

        /// <summary>
        /// Produces four bytes in the machine's byte order; the value must be a boxed int.
        /// </summary>
        static byte[] WriteInt32(object value)
        {
            return System.BitConverter.GetBytes((int)value);
        }
        
        public object ReadData(byte[] buffer)
        {
            return _scaleName(buffer);
        }

        public byte[] WriteData(object value)
        {
            return _unitName(value);
        }

        public object DefaultValue
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }
        
        public System.Guid ReportId
        {
            get;
            private set;
        }

        /// <summary>
        /// Empty input gives null; otherwise any first-byte value is cast to HidReportType as is.
        /// </summary>
        static object ReadReportType(byte[] data)
        {
            if (data.Length < 1)
            {
                return null;
            }

            return (HidReportType)data[0];
        }

        /// <summary>
        /// Writes the enum as a single byte, keeping only its low eight bits.
        /// </summary>
        static byte[] WriteReportType(object value)
        {
            byte[] data                       = new byte[1];
            data[0]       = (byte)(HidReportType)value;
            return data;
        }
    }
}

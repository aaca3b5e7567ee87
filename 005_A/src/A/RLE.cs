/*
 * Keeps a process-wide registry of options, each identified by a Guid and carrying a pair of
 * delegates that convert its value to and from a byte array, plus a default value and a short
 * name. The static constructor registers the built-in options through Register, which rejects
 * duplicate keys, and FromKey looks options up, returning null for unknown keys. Deserialize and
 * Serialize pass the stored delegates to helpers together with the data. The private Parse and
 * Serialize methods are the converters for Boolean, Int32 and enum values, and each parser returns
 * null when the array is too short.
 */
using System;
using System.Collections.Generic;

namespace A {
  public sealed partial class RLE {
    /// <summary>
    /// Shared by all threads, so every read and write shown goes through a lock on this dictionary.
    /// </summary>
    static Dictionary<Guid, RLE> _options = new Dictionary<Guid, RLE>();

    BLE _deserialize;
    ULE _serialize;

    public object DefaultValue { get; private set; }
    public string ShortName { get; private set; }
    public Guid Key { get; private set; }

    public static RLE BooleanOption1 { get; private set; }
    public static RLE BooleanOption2 { get; private set; }
    public static RLE EnumOption { get; private set; }
    public static RLE IntegerOption1 { get; private set; }
    public static RLE IntegerOption2 { get; private set; }
    public static RLE BooleanOption3 { get; private set; }
    internal static RLE InternalOption { get; private set; }

    static RLE() {
      // Boolean defaults are formed by comparing a constant with zero, so they are boxed bools,
      // matching the cast in SerializeBoolean.
      BooleanOption1 = Register(new Guid(LBE.LD(4915)), new BLE(ParseBoolean), new ULE(SerializeBoolean), DBE.LD(2176) != 0, LBE.LD(4896));
      BooleanOption2 = Register(new Guid(LBE.LD(5019)), new BLE(ParseBoolean), new ULE(SerializeBoolean), DBE.LD(2180) != 0, LBE.LD(4992));
      EnumOption = Register(new Guid(LBE.LD(5113)), new BLE(ParseEnum), new ULE(SerializeEnum), (MEE)DBE.LD(2184), LBE.LD(5096));
      IntegerOption1 = Register(new Guid(LBE.LD(5235)), new BLE(ParseInt32), new ULE(SerializeInt32), DBE.LD(2188), LBE.LD(5190));
      IntegerOption2 = Register(new Guid(LBE.LD(5349)), new BLE(ParseInt32), new ULE(SerializeInt32), DBE.LD(2192), LBE.LD(5312));
      BooleanOption3 = Register(new Guid(LBE.LD(5426)), new BLE(ParseBoolean), new ULE(SerializeBoolean), DBE.LD(2196) != 0, LBE.LD(1110));
      InternalOption = Register(new Guid(LBE.LD(5526)), new BLE(PD), new ULE(BD), null, LBE.LD(5503));
    }

    RLE() { }
    /// <summary>
    /// Reference equality is enough because instances are only created inside Register, where keys
    /// are unique. This also keeps the Key-based hash consistent with Equals.
    /// </summary>
    public override bool Equals(object obj) { return obj == this; }
    public override int GetHashCode() { return Key.GetHashCode(); }
    public override string ToString() { return ShortName; }

    public static RLE FromKey(Guid key) {
      RLE option; lock (_options) return _options.TryGetValue(key, out option) ? option : null;
    }

    public static RLE Register(Guid key, BLE deserialize, ULE serialize, object defaultValue = null, string shortName = null) {
      CXE.LD<BLE>(NXE.LD, deserialize, LBE.LD(4819));
      CXE.LD<ULE>(NXE.LD, serialize, LBE.LD(4858));
      RLE option; lock (_options) {
        // A duplicate key throws before anything is added, so the first registration of that key
        // stays in place.
        if (_options.ContainsKey(key)) throw new ArgumentException();
        _options.Add(key, option = new RLE { Key = key, DefaultValue = defaultValue, ShortName = shortName ?? key.ToString(LBE.LD(4893)),
          _deserialize = deserialize, _serialize = serialize });
      }
      return option;
    }

    static object ParseBoolean(byte[] data) {
      if (data.Length < DBE.LD(2116)) return null;
      return ((data[DBE.LD(2120)] & DBE.LD(2124)) == DBE.LD(2128) ? 1 : 0) == DBE.LD(2132);
    }

    static byte[] SerializeBoolean(object value) {
      var data = new byte[DBE.LD(2136)];
      data[DBE.LD(2140)] = (byte)((bool)value ? DBE.LD(2148) : DBE.LD(2144));
      return data;
    }

    static object ParseInt32(byte[] data) {
      if (data.Length < DBE.LD(2152)) return null;
      // BitConverter reads four bytes in the machine's byte order, the same order SerializeInt32
      // writes with GetBytes.
      return BitConverter.ToInt32(data, DBE.LD(2156));
    }

    static byte[] SerializeInt32(object value) { return BitConverter.GetBytes((int)value); }

    public object Deserialize(byte[] data) { return BBE.LD(_deserialize, data); }
    public byte[] Serialize(object value) { return UBE.LD(_serialize, value); }

    static object ParseEnum(byte[] data) {
      if (data.Length < DBE.LD(2160)) return null;
      return (MEE)data[DBE.LD(2164)];
    }

    static byte[] SerializeEnum(object value) {
      var data = new byte[DBE.LD(2168)];
      // Only the low byte of the enum's integer value is kept, which matches ParseEnum reading a
      // single byte back.
      data[DBE.LD(2172)] = (byte)(int)(MEE)value;
      return data;
    }
  }
}

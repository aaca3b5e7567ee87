/*
 * Keeps a process-wide registry of options keyed by Guid, each holding an id, a default value, a
 * friendly name and two delegates that turn bytes into a value and back. The static constructor
 * creates the registry and then registers seven options through ET, storing each one in its own
 * static field read by a get_ accessor. TT looks options up by Guid, and RT and AT hand an
 * option's own delegates to XTL.BB and JTL.BB.
 */
using A;
using HidSharp;
using System;

namespace A
{
	public sealed partial class MXA
	{
		/// <summary>
		/// Shared by TT and ET and guarded by locking on this dictionary itself; ET rejects
		/// repeats, so each Guid maps to one option.
		/// </summary>
		private static System.Collections.Generic.Dictionary<System.Guid, MXA> registry;

		private TXA deserializer;

		private EXA serializer;

		private static MXA booleanOptionA;

		private static MXA booleanOptionB;

		private static MXA enumOption;

		private static MXA integerOptionA;

		private static MXA integerOptionB;

		private static MXA booleanOptionC;

		private static MXA internalOption;

		private object defaultValue;

		private string friendlyName;

		private System.Guid id;

		private static TXA enumDeserializer;

		private static EXA enumSerializer;

		private static TXA internalDeserializer;

		private static EXA internalSerializer;

		/// <summary>
		/// The registry must be assigned first because ET locks on it, and a lock on null throws. A
		/// repeated Guid among these registrations would make ET throw and fail type
		/// initialization.
		/// </summary>
		static MXA()
		{
			MXA.registry = new System.Collections.Generic.Dictionary<System.Guid, MXA>();
			TXA booleanDeserializer = new TXA(MXA.DeserializeBoolean);
			EXA booleanSerializer = new EXA(MXA.SerializeBoolean);
			object input = ATL.EB(2124) != 0;
			string byData = RTL.BB(4856);
			MXA.SetBooleanOptionA(MXA.ET(new System.Guid(RTL.BB(4875)), booleanDeserializer, booleanSerializer, input, byData));
			TXA booleanDeserializer2 = new TXA(MXA.DeserializeBoolean);
			EXA booleanSerializer2 = new EXA(MXA.SerializeBoolean);
			object input2 = ATL.EB(2128) != 0;
			string byData2 = RTL.BB(4952);
			MXA.SetBooleanOptionB(MXA.ET(new System.Guid(RTL.BB(4979)), booleanDeserializer2, booleanSerializer2, input2, byData2));
			// The enum delegates are created once and cached in static fields, while the boolean
			// and integer delegates are built fresh for each option.
			if (MXA.enumDeserializer == null)
			{
				MXA.enumDeserializer = new TXA(MXA.DeserializeEnum);
			}
			TXA enumDeserializerValue = MXA.enumDeserializer;
			if (MXA.enumSerializer == null)
			{
				MXA.enumSerializer = new EXA(MXA.SerializeEnum);
			}
			EXA enumSerializerValue = MXA.enumSerializer;
			object input3 = (AWA)ATL.EB(2132);
			string byData3 = RTL.BB(5056);
			MXA.SetEnumOption(MXA.ET(new System.Guid(RTL.BB(5073)), enumDeserializerValue, enumSerializerValue, input3, byData3));
			TXA integerDeserializer = new TXA(MXA.DeserializeInteger);
			EXA integerSerializer = new EXA(MXA.SerializeInteger);
			object input4 = ATL.EB(2136);
			string byData4 = RTL.BB(5150);
			MXA.SetIntegerOptionA(MXA.ET(new System.Guid(RTL.BB(5195)), integerDeserializer, integerSerializer, input4, byData4));
			TXA integerDeserializer2 = new TXA(MXA.DeserializeInteger);
			EXA integerSerializer2 = new EXA(MXA.SerializeInteger);
			object input5 = ATL.EB(2140);
			string byData5 = RTL.BB(5272);
			MXA.SetIntegerOptionB(MXA.ET(new System.Guid(RTL.BB(5309)), integerDeserializer2, integerSerializer2, input5, byData5));
			TXA booleanDeserializer3 = new TXA(MXA.DeserializeBoolean);
			EXA booleanSerializer3 = new EXA(MXA.SerializeBoolean);
			object input6 = ATL.EB(2144) != 0;
			string byData6 = RTL.BB(1110);
			MXA.SetBooleanOptionC(MXA.ET(new System.Guid(RTL.BB(5386)), booleanDeserializer3, booleanSerializer3, input6, byData6));
			if (MXA.internalDeserializer == null)
			{
				MXA.internalDeserializer = new TXA(MXA.UT);
			}
			TXA internalDeserializerValue = MXA.internalDeserializer;
			if (MXA.internalSerializer == null)
			{
				MXA.internalSerializer = new EXA(MXA.GT);
			}
			EXA internalSerializerValue = MXA.internalSerializer;
			// The internal option is registered with no default value, so get_LT returns null for
			// it.
			object input7 = null;
			string byData7 = RTL.BB(5463);
			MXA.SetInternalOption(MXA.ET(new System.Guid(RTL.BB(5486)), internalDeserializerValue, internalSerializerValue, input7, byData7));
		}

		private MXA()
		{
		}

		/// <summary>
		/// Uses reference equality, which matches id equality because there is one instance per
		/// registered Guid, so hashing by id stays consistent with it.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj == this;
		}

		public override int GetHashCode()
		{
			return this.get_OT().GetHashCode();
		}

		public override string ToString()
		{
			return this.get_PT();
		}

		/// <summary>
		/// Returns null rather than throwing for an unregistered Guid.
		/// </summary>
		public static MXA TT(System.Guid b)
		{
			MXA result;
			lock (MXA.registry)
			{
				MXA option;
				if (!MXA.registry.TryGetValue(b, out option))
				{
					option = null;
				}
				result = option;
			}
			return result;
		}

		/// <summary>
		/// The check and the insert happen under one lock, so two threads registering the same Guid
		/// cannot both succeed; the second gets ArgumentException. A null f makes the friendly name
		/// the Guid text formatted with RTL.BB(4853).
		/// </summary>
		public static MXA ET(System.Guid b, TXA c, EXA d, object e = null, string f = null)
		{
			OYA.EB<TXA>(PYA.get_QB(), c, RTL.BB(4779));
			OYA.EB<EXA>(PYA.get_QB(), d, RTL.BB(4818));
			MXA result;
			lock (MXA.registry)
			{
				if (MXA.registry.ContainsKey(b))
				{
					throw new System.ArgumentException();
				}
				MXA option = new MXA();
				option.SetId(b);
				option.SetDefaultValue(e);
				option.SetFriendlyName((f == null) ? b.ToString(RTL.BB(4853)) : f);
				option.deserializer = c;
				option.serializer = d;
				result = option;
				MXA.registry.Add(b, result);
			}
			return result;
		}

		/// <summary>
		/// Returns null when the array is shorter than ATL.EB(2064); otherwise it masks one byte,
		/// compares it, and turns that 1-or-0 outcome into a bool by comparing it with
		/// ATL.EB(2080).
		/// </summary>
		private static object DeserializeBoolean(byte[] b)
		{
			object result;
			if (b.Length < ATL.EB(2064))
			{
				result = null;
			}
			else
			{
				result = (((b[ATL.EB(2068)] & ATL.EB(2072)) == ATL.EB(2076)) ? 1 : 0) == ATL.EB(2080);
			}
			return result;
		}

		/// <summary>
		/// Unboxes b as bool, so a null or non-bool argument throws.
		/// </summary>
		private static byte[] SerializeBoolean(object b)
		{
			byte[] array = new byte[ATL.EB(2084)];
			int index = ATL.EB(2088);
			int value;
			if (!(bool)b)
			{
				value = ATL.EB(2092);
			}
			else
			{
				value = ATL.EB(2096);
			}
			array[index] = (byte)value;
			return array;
		}

		/// <summary>
		/// Short arrays give null; otherwise BitConverter reads four bytes in the machine's byte
		/// order and throws if fewer than four remain from the offset.
		/// </summary>
		private static object DeserializeInteger(byte[] b)
		{
			object result;
			if (b.Length < ATL.EB(2100))
			{
				result = null;
			}
			else
			{
				result = System.BitConverter.ToInt32(b, ATL.EB(2104));
			}
			return result;
		}

		/// <summary>
		/// Writes four bytes in the machine's byte order, matching what DeserializeInteger reads; b
		/// must be a boxed int.
		/// </summary>
		private static byte[] SerializeInteger(object b)
		{
			return System.BitConverter.GetBytes((int)b);
		}

		/// <summary>
		/// RT and AT pass the delegates fixed at registration to XTL.BB and JTL.BB, together with
		/// the input.
		/// </summary>
		public object RT(byte[] b)
		{
			return XTL.BB(this.deserializer, b);
		}

		public byte[] AT(object b)
		{
			return JTL.BB(this.serializer, b);
		}

		public static MXA get_XB()
		{
			return MXA.booleanOptionA;
		}

		private static void SetBooleanOptionA(MXA b)
		{
			MXA.booleanOptionA = b;
		}

		public static MXA get_JB()
		{
			return MXA.booleanOptionB;
		}

		private static void SetBooleanOptionB(MXA b)
		{
			MXA.booleanOptionB = b;
		}

		public static MXA get_YB()
		{
			return MXA.enumOption;
		}

		private static void SetEnumOption(MXA b)
		{
			MXA.enumOption = b;
		}

		public static MXA get_WB()
		{
			return MXA.integerOptionA;
		}

		private static void SetIntegerOptionA(MXA b)
		{
			MXA.integerOptionA = b;
		}

		public static MXA get_DB()
		{
			return MXA.integerOptionB;
		}

		private static void SetIntegerOptionB(MXA b)
		{
			MXA.integerOptionB = b;
		}

		public static MXA get_ZB()
		{
			return MXA.booleanOptionC;
		}

		private static void SetBooleanOptionC(MXA b)
		{
			MXA.booleanOptionC = b;
		}

		internal static MXA get_QT()
		{
			return MXA.internalOption;
		}

		private static void SetInternalOption(MXA b)
		{
			MXA.internalOption = b;
		}

		public object get_LT()
		{
			return this.defaultValue;
		}

		private void SetDefaultValue(object b)
		{
			this.defaultValue = b;
		}

		public string get_PT()
		{
			return this.friendlyName;
		}

		private void SetFriendlyName(string b)
		{
			this.friendlyName = b;
		}

		public System.Guid get_OT()
		{
			return this.id;
		}

		private void SetId(System.Guid b)
		{
			this.id = b;
		}

		/// <summary>
		/// The byte is cast to AWA without checking it against the enum's defined values.
		/// </summary>
		private static object DeserializeEnum(byte[] b)
		{
			object result;
			if (b.Length < ATL.EB(2108))
			{
				result = null;
			}
			else
			{
				result = (AWA)b[ATL.EB(2112)];
			}
			return result;
		}

		/// <summary>
		/// Unboxes b as AWA and narrows it to one byte, the form DeserializeEnum reads back.
		/// </summary>
		private static byte[] SerializeEnum(object b)
		{
			byte[] array = new byte[ATL.EB(2116)];
			array[ATL.EB(2120)] = (byte)(AWA)b;
			return array;
		}
	}
}

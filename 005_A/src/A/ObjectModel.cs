/*
 * Defines typed options and a bag that stores values for them. TSR instances are created only
 * through the registering factory, which keeps one per Guid in a static locked table, so reference
 * equality and hashing by Id agree. Each TSR carries a default value and a pair of converters to
 * and from byte arrays. RSR maps options to values and answers with the option's default when no
 * value is stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace A
{
	public abstract class QSR
	{
		public abstract QNR EQ { get; }
		public override string ToString() { return EQ.ToString(); }
	}

	public sealed class RSR : ICloneable
	{
		private Dictionary<TSR, object> _options;
		public RSR() { _options = new Dictionary<TSR, object>(); }

		/// <summary>
		/// Copies the entries into a new dictionary, so a clone can gain or lose entries without
		/// affecting its source; the stored values themselves are shared.
		/// </summary>
		private RSR(Dictionary<TSR, object> existing)
		{
			_options = new Dictionary<TSR, object>(existing);
		}

		public RSR QQ()
		{
			return new RSR(_options);
		}

		object ICloneable.Clone() { return QQ(); }

		public object QQ(TSR key)
		{
			PYR.EQ(JYR.Start, key, PQL.EQ(4766));

			object value;
			if (!_options.TryGetValue(key, out value))
				return key.DefaultValue;
			return value;
		}

		public IEnumerable<TSR> adg() { return _options.Keys; }

		public bool adh(TSR key)
		{
			PYR.EQ(JYR.Start, key, PQL.EQ(4766));
			return _options.ContainsKey(key);
		}

		public void QQ(TSR key, object value)
		{
			PYR.EQ(JYR.Start, key, PQL.EQ(4766));

			// Storing null removes the entry, so later reads fall back to the option's default.
			if (value != null)
				_options[key] = value;
			else
				_options.Remove(key);
		}
	}

	public sealed partial class TSR
	{
		private static Dictionary<Guid, TSR> _options;
		private LSR _fromRaw;
		private ZSR _toRaw;

		static TSR()
		{
			// The table must exist before the registrations below, since each of them locks on it
			// and adds to it.
			_options = new Dictionary<Guid, TSR>();

			BoolOptionA = EQ(
				new Guid(PQL.EQ(4875)),
				new LSR(BoolFromRaw), new ZSR(BoolToRaw), VQL.EQ(2128) != 0, PQL.EQ(4856));
			BoolOptionB = EQ(
				new Guid(PQL.EQ(4979)),
				new LSR(BoolFromRaw), new ZSR(BoolToRaw), VQL.EQ(2132) != 0, PQL.EQ(4952));

			EnumOption = EQ(
				new Guid(PQL.EQ(5073)),
				new LSR(EnumFromRaw),
				new ZSR(EnumToRaw),
				(MDR)VQL.EQ(2136), PQL.EQ(5056));

			Int32OptionA = EQ(
				new Guid(PQL.EQ(5195)),
				new LSR(Int32FromRaw), new ZSR(Int32ToRaw), VQL.EQ(2140), PQL.EQ(5150));
			Int32OptionB = EQ(
				new Guid(PQL.EQ(5309)),
				new LSR(Int32FromRaw), new ZSR(Int32ToRaw), VQL.EQ(2144), PQL.EQ(5272));

			BoolOptionC = EQ(
				new Guid(PQL.EQ(5386)),
				new LSR(BoolFromRaw), new ZSR(BoolToRaw), VQL.EQ(2148) != 0, PQL.EQ(1110));

			RawOption = EQ(
				new Guid(PQL.EQ(5486)),
				new LSR(GQ),
				new ZSR(WQ),
				null, PQL.EQ(5463));
		}

		private TSR() { }

		public static TSR BoolOptionA { get; private set; }
		public static TSR BoolOptionB { get; private set; }
		public static TSR EnumOption { get; private set; }
		public static TSR Int32OptionA { get; private set; }
		public static TSR Int32OptionB { get; private set; }
		public static TSR BoolOptionC { get; private set; }
		internal static TSR RawOption { get; private set; }

		/// <summary>
		/// Identity comparison is enough because the registry hands out one instance per Guid.
		/// </summary>
		public override bool Equals(object obj) { return object.ReferenceEquals(obj, this); }
		public override int GetHashCode() { return Id.GetHashCode(); }
		public override string ToString() { return Name; }

		public static TSR EQ(Guid key)
		{
			lock (_options)
			{
				TSR value;
				if (!_options.TryGetValue(key, out value))
					return null;

				return value;
			}
		}

		public static TSR EQ(Guid guid, LSR fromRaw, ZSR toRaw, object defaultValue = null, string name = null)
		{
			PYR.EQ(JYR.Start, fromRaw, PQL.EQ(4779));
			PYR.EQ(JYR.Start, toRaw, PQL.EQ(4818));

			lock (_options)
			{
				// A Guid can be registered only once; a second attempt throws ArgumentException.
				if (_options.ContainsKey(guid))
					throw new ArgumentException();

				var property = new TSR();
				property.Id = guid;
				property.DefaultValue = defaultValue;
				// An option registered without a name is named from the Guid's text form.
				property.Name = name ?? guid.ToString(PQL.EQ(4853));
				property._fromRaw = fromRaw;
				property._toRaw = toRaw;

				_options.Add(guid, property);
				return property;
			}
		}

		private static object BoolFromRaw(byte[] raw)
		{
			// Input that is too short yields null instead of an exception; the Int32 and enum
			// readers follow the same rule.
			if (raw.Length < VQL.EQ(2068))
				return null;
			return ((raw[VQL.EQ(2072)] & VQL.EQ(2076)) == VQL.EQ(2080) ? 1 : 0) == VQL.EQ(2084);
		}

		private static byte[] BoolToRaw(object value)
		{
			var raw = new byte[VQL.EQ(2088)];
			raw[VQL.EQ(2092)] = (byte)((bool)value ? VQL.EQ(2100) : VQL.EQ(2096));
			return raw;
		}

		private static object Int32FromRaw(byte[] raw)
		{
			if (raw.Length < VQL.EQ(2104))
				return null;
			// BitConverter uses the machine's byte order, matching Int32ToRaw, which always
			// produces four bytes.
			return BitConverter.ToInt32(raw, VQL.EQ(2108));
		}

		private static byte[] Int32ToRaw(object value)
		{
			return BitConverter.GetBytes((int)value);
		}

		public object LQ(byte[] raw) { return BQL.EQ(_fromRaw, raw); }
		public byte[] ZQ(object value) { return EHL.EQ(_toRaw, value); }

		public object DefaultValue { get; private set; }

		public string Name { get; private set; }

		public Guid Id { get; private set; }

		private static object EnumFromRaw(byte[] raw)
		{
			if (raw.Length < VQL.EQ(2112))
				return null;
			return (MDR)raw[VQL.EQ(2116)];
		}

		private static byte[] EnumToRaw(object value)
		{
			var raw = new byte[VQL.EQ(2120)];
			// Only the low eight bits of the enum's value are stored.
			raw[VQL.EQ(2124)] = (byte)(MDR)value;
			return raw;
		}
	}
}

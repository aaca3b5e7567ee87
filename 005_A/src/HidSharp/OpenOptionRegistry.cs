/*
 * Defines OpenOption, a setting identified by object identity whose values convert to and from
 * bytes, along with a process-wide registry of options keyed by Guid. The static constructor
 * registers the built-in options one after another, each with its deserializer, serializer,
 * default value and friendly name, and stores them in the static properties. Register is public,
 * so further options can be added later. FromGuid and Register use the registry dictionary under a
 * lock, and Register refuses a Guid already present. Deserialize and Serialize forward to the
 * delegates captured at registration.
 */
using System;
using System.Collections.Generic;
using System.Text;
using OpenOptionDeserializer = HidSharp.DataBytesToObject;
using OpenOptionSerializer = HidSharp.ObjectToDataBytes;

namespace HidSharp
{
	public sealed class OpenOption
	{
		/// <summary>
		/// The registry; it also serves as the lock object for every lookup and registration.
		/// </summary>
		private static Dictionary<Guid, OpenOption> _options;

		private OpenOptionDeserializer _deserialize;

		private OpenOptionSerializer _serialize;

		private static OpenOption _exclusive;

		private static OpenOption _interruptible;

		private static OpenOption _priority;

		private static OpenOption _timeoutIfInterruptible;

		private static OpenOption _timeoutIfTransient;

		private static OpenOption _transient;

		private static OpenOption _service;

		private object _defaultValue;

		private string _friendlyName;

		private Guid _guid;

		static OpenOption()
		{
			// The dictionary must exist before the first Register call below, because Register
			// locks on it and adds to it.
			OpenOption._options = new Dictionary<Guid, OpenOption>();
			OpenOptionDeserializer deserializeExclusive = DeserializeBoolean;
			OpenOptionSerializer serializeExclusive = SerializeBoolean;
			object defaultExclusive = (CUT.YY(2300) != 0);
			string exclusiveName = PUT.YY(5427);
			OpenOption.Exclusive = OpenOption.Register(new Guid(PUT.YY(5446)), deserializeExclusive, serializeExclusive, defaultExclusive, exclusiveName);
			OpenOptionDeserializer deserializeInterruptible = DeserializeBoolean;
			OpenOptionSerializer serializeInterruptible = SerializeBoolean;
			object defaultInterruptible = (CUT.YY(2304) != 0);
			string interruptibleName = PUT.YY(5523);
			OpenOption.Interruptible = OpenOption.Register(new Guid(PUT.YY(5550)), deserializeInterruptible, serializeInterruptible, defaultInterruptible, interruptibleName);
			OpenOptionDeserializer deserializePriority = bytes =>
			{
				// A buffer shorter than the required length yields null rather than throwing, as
				// the boolean and integer deserializers also do.
				if (bytes.Length < CUT.YY(2284))
				{
					return null;
				}
				return (OpenPriority)bytes[CUT.YY(2288)];
			};
			OpenOptionSerializer serializePriority = value =>
			{
				byte[] bytes = new byte[CUT.YY(2292)];
				// The value is cast to OpenPriority before the byte conversion, so a value of an
				// unrelated type throws InvalidCastException.
				bytes[CUT.YY(2296)] = (byte)(OpenPriority)value;
				return bytes;
			};
			object defaultPriority = (OpenPriority)CUT.YY(2308);
			string priorityName = PUT.YY(5627);
			OpenOption.Priority = OpenOption.Register(new Guid(PUT.YY(5644)), deserializePriority, serializePriority, defaultPriority, priorityName);
			OpenOptionDeserializer deserializeTimeoutIfInterruptible = DeserializeInt32;
			OpenOptionSerializer serializeTimeoutIfInterruptible = SerializeInt32;
			object defaultTimeoutIfInterruptible = CUT.YY(2312);
			string timeoutIfInterruptibleName = PUT.YY(5721);
			OpenOption.TimeoutIfInterruptible = OpenOption.Register(new Guid(PUT.YY(5766)), deserializeTimeoutIfInterruptible, serializeTimeoutIfInterruptible, defaultTimeoutIfInterruptible, timeoutIfInterruptibleName);
			OpenOptionDeserializer deserializeTimeoutIfTransient = DeserializeInt32;
			OpenOptionSerializer serializeTimeoutIfTransient = SerializeInt32;
			object defaultTimeoutIfTransient = CUT.YY(2316);
			string timeoutIfTransientName = PUT.YY(5843);
			OpenOption.TimeoutIfTransient = OpenOption.Register(new Guid(PUT.YY(5880)), deserializeTimeoutIfTransient, serializeTimeoutIfTransient, defaultTimeoutIfTransient, timeoutIfTransientName);
			OpenOptionDeserializer deserializeTransient = DeserializeBoolean;
			OpenOptionSerializer serializeTransient = SerializeBoolean;
			object defaultTransient = (CUT.YY(2320) != 0);
			string transientName = PUT.YY(1484);
			OpenOption.Transient = OpenOption.Register(new Guid(PUT.YY(5957)), deserializeTransient, serializeTransient, defaultTransient, transientName);
			// Service is registered with delegates that always throw, so it can be stored in a
			// configuration but cannot be converted to or from bytes.
			OpenOptionDeserializer deserializeService = bytes =>
			{
				throw new NotSupportedException();
			};
			OpenOptionSerializer serializeService = value =>
			{
				throw new NotSupportedException();
			};
			// With a null default, GetOption on a configuration that has no Service entry returns
			// null.
			object defaultService = null;
			string serviceName = PUT.YY(6034);
			OpenOption.Service = OpenOption.Register(new Guid(PUT.YY(6057)), deserializeService, serializeService, defaultService, serviceName);
		}

		private OpenOption()
		{
		}

		public static OpenOption Exclusive
		{
			get
			{
				return OpenOption._exclusive;
			}
			private set
			{
				OpenOption._exclusive = value;
			}
		}

		public static OpenOption Interruptible
		{
			get
			{
				return OpenOption._interruptible;
			}
			private set
			{
				OpenOption._interruptible = value;
			}
		}

		public static OpenOption Priority
		{
			get
			{
				return OpenOption._priority;
			}
			private set
			{
				OpenOption._priority = value;
			}
		}

		public static OpenOption TimeoutIfInterruptible
		{
			get
			{
				return OpenOption._timeoutIfInterruptible;
			}
			private set
			{
				OpenOption._timeoutIfInterruptible = value;
			}
		}

		public static OpenOption TimeoutIfTransient
		{
			get
			{
				return OpenOption._timeoutIfTransient;
			}
			private set
			{
				OpenOption._timeoutIfTransient = value;
			}
		}

		public static OpenOption Transient
		{
			get
			{
				return OpenOption._transient;
			}
			private set
			{
				OpenOption._transient = value;
			}
		}

		internal static OpenOption Service
		{
			get
			{
				return OpenOption._service;
			}
			private set
			{
				OpenOption._service = value;
			}
		}

		/// <summary>
		/// Equality is by reference; equal options are the same object and so always produce the
		/// same Guid-based hash.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj == (object)this;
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
			lock (OpenOption._options)
			{
				OpenOption option;
				// An unknown Guid returns null rather than throwing.
				if (!OpenOption._options.TryGetValue(guid, out option))
				{
					option = null;
				}
				return option;
			}
		}

		public static OpenOption Register(Guid guid, OpenOptionDeserializer deserialize, OpenOptionSerializer serialize, object defaultValue = null, string friendlyName = null)
		{
			Throw.If.Null(deserialize, PUT.YY(5350));
			Throw.If.Null(serialize, PUT.YY(5389));
			lock (OpenOption._options)
			{
				// A duplicate Guid throws ArgumentException before anything is built, which leaves
				// the existing registration untouched.
				if (OpenOption._options.ContainsKey(guid))
				{
					throw new ArgumentException();
				}
				OpenOption option = new OpenOption();
				option.Guid = guid;
				option.DefaultValue = defaultValue;
				string name = friendlyName;
				// Without a friendly name, the Guid's string form in the format given here becomes
				// the name that ToString returns.
				if (friendlyName == null)
				{
					name = guid.ToString(PUT.YY(5424));
				}
				option.FriendlyName = name;
				option._deserialize = deserialize;
				option._serialize = serialize;
				OpenOption._options.Add(guid, option);
				return option;
			}
		}

		private static object DeserializeBoolean(byte[] bytes)
		{
			if (bytes.Length < CUT.YY(2240))
			{
				return null;
			}
			// One byte, selected and masked by fixed constants, decides the result; the rest of
			// the array is ignored.
			return ((bytes[CUT.YY(2244)] & CUT.YY(2248)) == CUT.YY(2252) ? 1 : 0) == CUT.YY(2256);
		}

		private static byte[] SerializeBoolean(object value)
		{
			byte[] bytes = new byte[CUT.YY(2260)];
			// Casting to bool means a value that is not a boxed bool throws instead of being
			// converted.
			bytes[CUT.YY(2264)] = (byte)((!(bool)value) ? CUT.YY(2268) : CUT.YY(2272));
			return bytes;
		}

		private static object DeserializeInt32(byte[] bytes)
		{
			if (bytes.Length < CUT.YY(2276))
			{
				return null;
			}
			// BitConverter reads four bytes in the machine's native byte order, the same order
			// SerializeInt32 writes, so values round-trip on one machine.
			return BitConverter.ToInt32(bytes, CUT.YY(2280));
		}

		private static byte[] SerializeInt32(object value)
		{
			// The cast unboxes the value, so only a boxed int is accepted.
			return BitConverter.GetBytes((int)value);
		}

		/// <summary>
		/// Both conversions run the delegates given to Register; for Service they throw
		/// NotSupportedException.
		/// </summary>
		public object Deserialize(byte[] bytes)
		{
			return this._deserialize(bytes);
		}

		public byte[] Serialize(object value)
		{
			return this._serialize(value);
		}

		public object DefaultValue
		{
			get
			{
				return this._defaultValue;
			}
			private set
			{
				this._defaultValue = value;
			}
		}

		public string FriendlyName
		{
			get
			{
				return this._friendlyName;
			}
			private set
			{
				this._friendlyName = value;
			}
		}

		public Guid Guid
		{
			get
			{
				return this._guid;
			}
			private set
			{
				this._guid = value;
			}
		}
	}
}

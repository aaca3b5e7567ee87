/*
 * Loads a byte table from an embedded manifest resource and serves interned, length-prefixed
 * UTF-16 strings from it by byte offset; loading may DES-decrypt and then inflate the resource
 * into shared buffers, under a lock. Around that sit an abstract device that opens streams,
 * optionally tied to a guard object so that closing the stream releases the guard and losing the
 * guard interrupts the stream. An abstract stream base keeps lock-free event lists and runs its
 * Begin/End calls over the synchronous Read and Write. Also included are a settings struct with
 * validated setters, a reference-counted close helper, a lazily loaded interface and endpoint
 * list, a binder that fills static delegate fields from metadata tokens, and a static selector
 * that starts the first usable manager on a background thread.
 */
namespace A {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Reflection;
	using System.Threading;
	using System.Runtime.InteropServices;
	using System.Security.Cryptography;
	using System.Globalization;
	using System.Text;
	using System.Reflection.Emit;
	using System.IO.Compression;

	internal sealed class PQL
	{
		/// <summary>
		/// Holds the decoded string table. It is filled once by the static constructor and read by
		/// EQ(int) at byte offsets.
		/// </summary>
		internal static readonly byte[] av = null;
		static PQL()
		{
			if (PQL.av == null)
			{
				// The resource name comes from a Base64 literal decoded as UTF-8.
				string qa = Encoding.UTF8.GetString(Convert.FromBase64String("SGlkU2hhcnAk"));
				Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(qa);
				PQL.av = JQL.EQ(97L, stream);
			}
		}

		/// <summary>
		/// The length prefix is 1, 2 or 4 bytes. If the top bit is clear, the byte itself is the
		/// length (0..127). The bit pattern 10 gives a 14-bit length across two bytes, and 11 gives
		/// a 30-bit length across four bytes. For example, 0x81 0x04 gives (0x01&lt;&lt;8)|0x04 =
		/// 260 bytes, which decode as UTF-16 to 130 characters.
		/// </summary>
		internal static string EQ(int s)
		{
			int num = 0;
			if ((PQL.av[s] & 0x80) == 0)
			{
				num = (int)PQL.av[s];
				s++;
			}
			else if ((PQL.av[s] & 0x40) == 0)
			{
				num = (int)(PQL.av[s] & ~0x80) << 8;
				num |= (int)PQL.av[s + 1];
				s += 2;
			}
			else
			{
				num = (int)(PQL.av[s] & ~0xC0) << 24;
				num |= (int)PQL.av[s + 1] << 16;
				num |= (int)PQL.av[s + 2] << 8;
				num |= (int)PQL.av[s + 3];
				s += 4;
			}
			// A zero length returns empty without reading any text bytes after the prefix.
			if (num < 1)
			{
				return string.Empty;
			}
			string qa = Encoding.Unicode.GetString(PQL.av, s, num);
			// Interning makes repeated lookups at the same offset return one shared instance.
			return string.Intern(qa);
		}
	}

	internal sealed class JQL
	{
		static JQL()
		{
			JQL.decryptBuffer = null;
			JQL.inflateBuffer = null;
			// These sentinel capacities tell the worker to size a buffer from its input length
			// rather than from a fixed value.
			JQL.decryptCapacity = 0x7fffffff;
			JQL.inflateCapacity = -2147483648;
			JQL.decryptBuffer = new MemoryStream(0);
			JQL.inflateBuffer = new MemoryStream(0);
			JQL.syncRoot = new object();
		}

		/// <summary>
		/// Reads the 16 hex digits after "PublicKeyToken=" in the assembly's full name and returns
		/// them as 8 bytes in text order. For example, 0123456789abcdef becomes 01 23 45 67 89 ab
		/// cd ef. The result is null when there is no token, when the token is "null", or when
		/// parsing fails.
		/// </summary>
		private static byte[] GetPublicKeyToken(Assembly s)
		{
			byte[] result;
			try
			{
				string fullName = s.FullName;
				int num = fullName.IndexOf("PublicKeyToken=");
				if (num < 0)
				{
					num = fullName.IndexOf("publickeytoken=");
				}
				if (num < 0)
				{
					result = null;
				}
				else
				{
					// 15 is the length of the "PublicKeyToken=" prefix, so the index now points at
					// the first character of the value.
					num += 15;
					if (fullName[num] == 'n' || fullName[num] == 'N')
					{
						result = null;
					}
					else
					{
						string value = fullName.Substring(num, 16);
						long value2 = long.Parse(value, NumberStyles.HexNumber);
						byte[] array = BitConverter.GetBytes(value2);
						// BitConverter yields little-endian bytes on common platforms, so
						// reversing them restores the order the digits were written in.
						Array.Reverse(array);
						result = array;
					}
				}
			}
			catch
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// The worker reuses the two static MemoryStreams, so calls are serialized on syncRoot to
		/// keep concurrent loads from overwriting each other's output.
		/// </summary>
		internal static byte[] EQ(Stream s)
		{
			byte[] result = null;
			object obj = null;
			Monitor.Enter(obj = JQL.syncRoot);
			try
			{
				result = JQL.EQ(97L, (object)s);
			}
			finally
			{
				Monitor.Exit(obj);
			}
			return result;
		}

		/// <summary>
		/// Tries the locked path first. Any exception falls back to calling the worker directly on
		/// the stream, starting at the position the failed attempt left behind.
		/// </summary>
		internal static byte[] EQ(long s, Stream stream)
		{
			byte[] result;
			try
			{
				result = JQL.EQ(stream);
			}
			catch
			{
				result = JQL.EQ(97L, (object)stream);
			}
			return result;
		}

		/// <summary>
		/// Header layout: three ignored bytes, then one flags byte that is bitwise-complemented.
		/// Bit 2 of the result requests DES decryption and bit 8 requests inflation. For example,
		/// 0xF5 complements to low byte 0x0A, so both steps run. At end of stream ReadByte returns
		/// -1, which complements to 0, so neither step runs.
		/// </summary>
		internal static byte[] EQ(long s, object manifest)
		{
			Stream stream = manifest as Stream;
			Stream stream2 = stream;
			MemoryStream memoryStream = null;
			byte[] result;
			for (int i = 1; i < 4; i++)
			{
				int num = stream.ReadByte();
			}
			ushort num2 = (ushort)stream.ReadByte();
			num2 = (ushort)~num2;
			if ((num2 & 2) != 0)
			{
				// The DES header holds an 8-byte IV followed by an 8-byte key. If every key byte
				// is zero, the key is taken from the executing assembly's public key token
				// instead.
				DESCryptoServiceProvider dESCryptoServiceProvider = new DESCryptoServiceProvider();
				byte[] array = new byte[8];
				int num3 = stream.Read(array, 0, array.Length);
				dESCryptoServiceProvider.IV = array;
				byte[] array2 = new byte[8];
				int num4 = stream.Read(array2, 0, array2.Length);
				bool flag = true;
				foreach (byte b in array2)
				{
					if (b != 0)
					{
						flag = false;
						break;
					}
				}
				if (flag)
				{
					array2 = JQL.GetPublicKeyToken(Assembly.GetExecutingAssembly());
				}
				dESCryptoServiceProvider.Key = array2;
				if (JQL.decryptBuffer == null)
				{
					if (JQL.decryptCapacity == 0x7fffffff)
					{
						JQL.decryptBuffer.Capacity = (int)stream.Length;
					}
					else
					{
						JQL.decryptBuffer.Capacity = JQL.decryptCapacity;
					}
				}
				// Resets the shared buffer to its start so each load writes from offset zero.
				JQL.decryptBuffer.Position = 0L;
				ICryptoTransform cryptoTransform = dESCryptoServiceProvider.CreateDecryptor();
				int inputBlockSize = cryptoTransform.InputBlockSize;
				int outputBlockSize = cryptoTransform.OutputBlockSize;
				byte[] array3 = new byte[cryptoTransform.OutputBlockSize];
				byte[] array4 = new byte[cryptoTransform.InputBlockSize];
				int num5 = (int)stream.Position;
				// Transforms whole blocks only while more than one block remains, so the last
				// block reaches TransformFinalBlock, which removes the padding. For example, with
				// the cipher text at positions 20..43 of a 44-byte stream, two blocks are
				// transformed in the loop and the block at 36 is finished by TransformFinalBlock.
				while (num5 + inputBlockSize < stream.Length)
				{
					int num6 = stream.Read(array4, 0, inputBlockSize);
					int count = cryptoTransform.TransformBlock(array4, 0, inputBlockSize, array3, 0);
					JQL.decryptBuffer.Write(array3, 0, count);
					num5 += inputBlockSize;
				}
				int num7 = stream.Read(array4, 0, (int)(stream.Length - (long)num5));
				byte[] array5 = cryptoTransform.TransformFinalBlock(array4, 0, (int)(stream.Length - (long)num5));
				JQL.decryptBuffer.Write(array5, 0, array5.Length);
				// The decrypted buffer, rewound to its start, becomes the input for inflation, so
				// the two steps chain when both flags are set.
				stream2 = JQL.decryptBuffer;
				stream2.Position = 0L;
				memoryStream = JQL.decryptBuffer;
			}
			if ((num2 & 8) != 0)
			{
				if (JQL.inflateBuffer == null)
				{
					if (JQL.inflateCapacity == -2147483648)
					{
						JQL.inflateBuffer.Capacity = (int)stream2.Length * 2;
					}
					else
					{
						JQL.inflateBuffer.Capacity = JQL.inflateCapacity;
					}
				}
				JQL.inflateBuffer.Position = 0L;
				DeflateStream deflateStream = new DeflateStream(stream2, CompressionMode.Decompress);
				int num8 = 1000;
				byte[] array6 = new byte[num8];
				int num9;
				// Reads in chunks of 1000 bytes and stops at the first read that returns fewer,
				// including a read that returns zero.
				do
				{
					num9 = deflateStream.Read(array6, 0, num8);
					if (num9 > 0)
					{
						JQL.inflateBuffer.Write(array6, 0, num9);
					}
				}
				while (num9 >= num8);
				memoryStream = JQL.inflateBuffer;
			}
			// If neither step ran, the raw bytes after the header are returned as they are.
			if (memoryStream != null)
			{
				result = memoryStream.ToArray();
			}
			else
			{
				byte[] array7 = new byte[stream.Length - stream.Position];
				int num10 = stream.Read(array7, 0, array7.Length);
				result = array7;
			}
			return result;
		}

		/// <summary>
		/// Guards decryptBuffer and inflateBuffer, which every call of the worker shares.
		/// </summary>
		private static readonly object syncRoot;

		private static readonly int decryptCapacity;

		private static readonly int inflateCapacity;

		private static readonly MemoryStream decryptBuffer;

		private static readonly MemoryStream inflateBuffer;
	}

	public abstract class ZPR
	{
		/// <summary>
		/// Subclasses open the real stream here. EQ(RSR) calls it and may wrap it with a guard.
		/// </summary>
		protected abstract JPR QQ(RSR s);

		public bool RH(out JPR jpr)
		{
			return this.RH(null, out jpr);
		}

		public bool RH(RSR s, out JPR jpr)
		{
			System.Exception ex;
			return this.RH(s, out jpr, out ex);
		}

		/// <summary>
		/// Turns any exception thrown while opening into a false result, with the exception passed
		/// out and jpr set to null.
		/// </summary>
		public bool RH(RSR s, out JPR jpr, out Exception ex)
		{
			bool result;
			try
			{
				jpr = this.RH(s);
				ex = null;
				result = true;
			}
			catch (Exception ex2)
			{
				jpr = null;
				ex = ex2;
				result = false;
			}
			return result;
		}

		public virtual bool TQ(Guid s)
		{
			bool result;
			result = false;
			return result;
		}

		public JPR RH()
		{
			return this.RH(null);
		}

		/// <summary>
		/// A null options object is replaced by a fresh default RSR, so EQ(RSR) can always read
		/// options from it.
		/// </summary>
		public JPR RH(RSR s)
		{
			JPR result;
			if (s == null)
			{
				s = new RSR();
			}
			result = this.EQ(s);
			return result;
		}

		/// <summary>
		/// When the boolean option keyed by TSR.get_EQ() is set, a UPR named by ZQ(s) is created
		/// and its EQ called before the stream opens. Once the stream is open, closing it calls the
		/// guard's HQ, and the guard's event interrupts the stream and writes a log entry. If
		/// opening throws, the guard's HQ is called before the exception is rethrown.
		/// </summary>
		protected virtual JPR EQ(RSR s)
		{
			bool flag = (bool)s.QQ(TSR.get_EQ());
			ZPR.OpenContext context = new ZPR.OpenContext();
			context.Guard = null;
			if (flag)
			{
				string name = this.ZQ(s);
				context.Guard = new UPR(this, name, s);
				context.Guard.EQ();
			}
			try
			{
				context.OpenedStream = this.QQ(s);
				if (flag)
				{
					JPR jpr = context.OpenedStream;
					jpr.add_YQ(context.OnStreamClosed);
					UPR upr = context.Guard;
					upr.add_EQ(new EventHandler(context.OnGuardLost));
				}
			}
			catch
			{
				if (flag)
				{
					context.Guard.HQ();
				}
				throw;
			}
			return context.OpenedStream;
		}

		/// <summary>
		/// By default the guard name is the device's LQ value. Subclasses may derive it from the
		/// options.
		/// </summary>
		protected virtual string ZQ(RSR s)
		{
			return this.LQ;
		}

		public abstract string RQ();

		public abstract string HQ();

		public abstract string LQ { get; }

		/// <summary>
		/// Holds the guard and the stream together so each event handler can reach the other
		/// object.
		/// </summary>
		private sealed class OpenContext
		{
			public OpenContext()
			{
			}

			public void OnStreamClosed(object s, EventArgs e)
			{
				this.Guard.HQ();
			}

			public void OnGuardLost(object s, EventArgs e)
			{
				// Raises the stream's interrupted notification before the log call.
				this.OpenedStream.ZQ();
				DBR.EQ(PQL.EQ(13162));
			}

			public UPR Guard;

			public JPR OpenedStream;
		}
	}

	internal struct OPR
	{
		/// <summary>
		/// Builds the default values once into cj. Because cj is a readonly field, calling a setter
		/// on it would change only a temporary copy, so copy it into a variable before changing it.
		/// </summary>
		static OPR()
		{
			OPR defaults = default(OPR);
			defaults.ck = VQL.EQ(364);
			defaults.cl = VQL.EQ(368);
			defaults.cm = (YBR)VQL.EQ(372);
			defaults.cn = VQL.EQ(376);
			OPR.cj = defaults;
		}

		/// <summary>
		/// Each setter throws NotSupportedException for an out-of-range value before it locks.
		/// Under the caller's lock it stores the value and writes changed only when the value
		/// actually differs, so an equal value leaves changed as it was.
		/// </summary>
		public void EQ(int s, object syncRoot, ref bool changed)
		{
			if (s < VQL.EQ(328))
			{
				throw new NotSupportedException();
			}
			lock (syncRoot)
			{
				if (this.ck == s)
				{
					return;
				}
				this.ck = s;
				changed = VQL.EQ(332) != 0;
			}
		}

		public void QQ(int s, object syncRoot, ref bool changed)
		{
			if (s < VQL.EQ(336) || s > VQL.EQ(340))
			{
				throw new NotSupportedException();
			}
			lock (syncRoot)
			{
				if (this.cl == s)
				{
					return;
				}
				this.cl = s;
				changed = VQL.EQ(344) != 0;
			}
		}

		public void EQ(YBR s, object syncRoot, ref bool changed)
		{
			lock (syncRoot)
			{
				if (this.cm == s)
				{
					return;
				}
				this.cm = s;
				changed = VQL.EQ(348) != 0;
			}
		}

		public void HQ(int s, object syncRoot, ref bool changed)
		{
			if (s < VQL.EQ(352) || s > VQL.EQ(356))
			{
				throw new NotSupportedException();
			}
			lock (syncRoot)
			{
				if (this.cn == s)
				{
					return;
				}
				this.cn = s;
				changed = VQL.EQ(360) != 0;
			}
		}

		public static readonly OPR cj;

		public int ck;

		public int cl;

		public YBR cm;

		public int cn;
	}

	internal sealed class SQL
	{
		static SQL()
		{
			if (typeof(MulticastDelegate) != null)
			{
				SQL.moduleHandle = Assembly.GetExecutingAssembly().GetModules()[0].ModuleHandle;
			}
		}

		/// <summary>
		/// Resolves a type and a method from metadata tokens in this module's first module. It then
		/// assigns a delegate for that method to every static non-public field of the type,
		/// ignoring any field whose binding throws. The value 16777215 selects resolution without a
		/// generic type context.
		/// </summary>
		public static void QQ(int typeToken, int methodToken, int genericTypeToken)
		{
			Type proxyType = Type.GetTypeFromHandle(SQL.moduleHandle.ResolveTypeHandle(typeToken));
			MethodBase resolved;
			if (genericTypeToken == 16777215)
			{
				resolved = MethodBase.GetMethodFromHandle(SQL.moduleHandle.ResolveMethodHandle(methodToken));
			}
			else
			{
				resolved = MethodBase.GetMethodFromHandle(SQL.moduleHandle.ResolveMethodHandle(methodToken), SQL.moduleHandle.ResolveTypeHandle(genericTypeToken));
			}
			MethodInfo target = (MethodInfo)resolved;
			foreach (FieldInfo field in proxyType.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.GetField))
			{
				try
				{
					Delegate proxy;
					if (target.IsStatic)
					{
						proxy = Delegate.CreateDelegate(field.FieldType, target);
					}
					else
					{
						// Instance methods need a wrapper whose first argument is the target.
						// Value types take it by reference so calls can change the original. For
						// example, a two-parameter instance method becomes a wrapper with three
						// arguments, loaded with Ldarg_0 through Ldarg_2.
						ParameterInfo[] parameters = target.GetParameters();
						int argumentCount = parameters.Length + 1;
						Type[] argumentTypes = new Type[argumentCount];
						if (target.DeclaringType.IsValueType)
						{
							argumentTypes[0] = target.DeclaringType.MakeByRefType();
						}
						else
						{
							argumentTypes[0] = typeof(object);
						}
						for (int i = 1; i < argumentCount; i++)
						{
							argumentTypes[i] = parameters[i - 1].ParameterType;
						}
						DynamicMethod method = new DynamicMethod(string.Empty, target.ReturnType, argumentTypes, proxyType, true);
						ILGenerator il = method.GetILGenerator();
						il.Emit(OpCodes.Ldarg_0);
						if (argumentCount > 1)
						{
							il.Emit(OpCodes.Ldarg_1);
						}
						if (argumentCount > 2)
						{
							il.Emit(OpCodes.Ldarg_2);
						}
						if (argumentCount > 3)
						{
							il.Emit(OpCodes.Ldarg_3);
						}
						for (int i = 4; i < argumentCount; i++)
						{
							il.Emit(OpCodes.Ldarg_S, i);
						}
						// A field marked FamilyOrAssembly causes a virtual call; any other field
						// causes a direct call.
						il.Emit(field.IsFamilyOrAssembly ? OpCodes.Callvirt : OpCodes.Call, target);
						il.Emit(OpCodes.Ret);
						proxy = method.CreateDelegate(proxyType);
					}
					field.SetValue(null, proxy);
				}
				catch (Exception)
				{
				}
			}
		}

		private static readonly ModuleHandle moduleHandle;
	}

	public abstract class JPR : Stream
	{
		protected JPR(ZPR device)
		{
			// The device is passed through PYR.EQ before it is stored. get_YQ returns it later.
			PYR.EQ<ZPR>(JYR.get_EQ(), device);
			this.device = device;
		}

		public abstract override int ReadTimeout { get; set; }

		public abstract override int WriteTimeout { get; set; }

		public void add_YQ(EventHandler handler)
		{
			JPR.UpdateHandlers(ref this.closedHandlers, handler, true);
		}

		public void remove_YQ(EventHandler handler)
		{
			JPR.UpdateHandlers(ref this.closedHandlers, handler, false);
		}

		public void add_CQ(EventHandler handler)
		{
			JPR.UpdateHandlers(ref this.interruptedHandlers, handler, true);
		}

		public void remove_CQ(EventHandler handler)
		{
			JPR.UpdateHandlers(ref this.interruptedHandlers, handler, false);
		}

		/// <summary>
		/// Lock-free add or remove: takes a snapshot, builds the new delegate list, and publishes
		/// it only if the field still holds the snapshot, retrying after a concurrent change.
		/// Removing a handler that is not present leaves the list as it was.
		/// </summary>
		private static void UpdateHandlers(ref EventHandler field, EventHandler handler, bool add)
		{
			while (true)
			{
				EventHandler snapshot = field;
				EventHandler updated = add
					? (EventHandler)Delegate.Combine(snapshot, handler)
					: (EventHandler)Delegate.Remove(snapshot, handler);
				if (Interlocked.CompareExchange(ref field, updated, snapshot) == snapshot)
				{
					return;
				}
			}
		}

		/// <summary>
		/// Exceptions from the close notification are logged rather than rethrown, so base.Dispose
		/// runs in every case.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				this.LQ();
			}
			catch (Exception ex)
			{
				DBR.EQ(PQL.EQ(2130), ex);
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Validates the buffer range before queuing work. The request object carries the arguments
		/// to WSR, which runs the synchronous Read. EndRead returns the count Read produced.
		/// </summary>
		public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
		{
			JPR.ReadRequest request = new JPR.ReadRequest();
			request.Buffer = buffer;
			request.Offset = offset;
			request.Count = count;
			request.Owner = this;
			PYR.EQ<byte>(JYR.get_EQ(), request.Buffer, request.Offset, request.Count);
			return WSR<int>.EQ(new WSR<int>.FSR(request.Run), callback, state);
		}

		public override int EndRead(IAsyncResult asyncResult)
		{
			return WSR<int>.EQ(asyncResult);
		}

		public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
		{
			JPR.WriteRequest request = new JPR.WriteRequest();
			request.Buffer = buffer;
			request.Offset = offset;
			request.Count = count;
			request.Owner = this;
			PYR.EQ<byte>(JYR.get_EQ(), request.Buffer, request.Offset, request.Count);
			return WSR<int>.EQ(new WSR<int>.FSR(request.Run), callback, state);
		}

		public override void EndWrite(IAsyncResult asyncResult)
		{
			WSR<int>.EQ(asyncResult);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Overrides should still raise the closed notification through YQ or base.LQ, because a
		/// guard opened by ZPR is released only by that event.
		/// </summary>
		protected virtual void LQ()
		{
			this.YQ();
		}

		protected void YQ()
		{
			// Copying the handler to a local keeps a concurrent remove from clearing it between
			// the null check and the call.
			EventHandler handler = this.closedHandlers;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Raises the interrupted notification. ZPR's guard-lost handler calls this.
		/// </summary>
		protected internal virtual void ZQ()
		{
			this.CQ();
		}

		protected void CQ()
		{
			EventHandler handler = this.interruptedHandlers;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		public override bool CanRead
		{
			get
			{
				return VQL.EQ(380) != 0;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return VQL.EQ(384) != 0;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return VQL.EQ(388) != 0;
			}
		}

		public override bool CanTimeout
		{
			get
			{
				return VQL.EQ(392) != 0;
			}
		}

		public ZPR get_YQ()
		{
			return this.device;
		}

		public override long Length
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public override long Position
		{
			get
			{
				throw new NotSupportedException();
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public object Tag
		{
			get
			{
				return this.tag;
			}
			set
			{
				this.tag = value;
			}
		}

		private EventHandler closedHandlers;

		private EventHandler interruptedHandlers;

		private ZPR device;

		private object tag;

		private sealed class ReadRequest
		{
			public int Run()
			{
				return this.Owner.Read(this.Buffer, this.Offset, this.Count);
			}

			public JPR Owner;

			public byte[] Buffer;

			public int Offset;

			public int Count;
		}

		private sealed class WriteRequest
		{
			public int Run()
			{
				this.Owner.Write(this.Buffer, this.Offset, this.Count);
				return VQL.EQ(6940);
			}

			public JPR Owner;

			public byte[] Buffer;

			public int Offset;

			public int Count;
		}
	}

	internal abstract class VPR : PPR
	{
		protected VPR(WPR s) : base(s)
		{
		}

		internal abstract void TQ();

		/// <summary>
		/// Resets the close flag and the reference count to their starting table values.
		/// </summary>
		internal void YQ()
		{
			this.closePending = VQL.EQ(424);
			this.refCount = VQL.EQ(428);
		}

		/// <summary>
		/// Only the caller whose compare-exchange finds closed equal to 0 gets a result computed
		/// from closePending. Every later caller gets the fixed table value.
		/// </summary>
		internal bool act()
		{
			if (Interlocked.CompareExchange(ref this.closed, VQL.EQ(432), VQL.EQ(436)) == 0)
			{
				return (this.closePending == VQL.EQ(440) ? 1 : 0) == VQL.EQ(444);
			}
			return VQL.EQ(448) != 0;
		}

		/// <summary>
		/// Adds to the count only while it is non-zero, retrying on contention, so a count that has
		/// reached zero can never be revived.
		/// </summary>
		internal bool CQ()
		{
			while (true)
			{
				int current = this.refCount;
				if (current == 0)
				{
					return VQL.EQ(452) != 0;
				}
				if (Interlocked.CompareExchange(ref this.refCount, current + VQL.EQ(456), current) == current)
				{
					return VQL.EQ(460) != 0;
				}
			}
		}

		/// <summary>
		/// Throws the closed exception when the object is marked closed or the count is already
		/// zero.
		/// </summary>
		internal void acv()
		{
			if (this.closed != 0 || !this.CQ())
			{
				throw VPR.CreateClosedException();
			}
		}

		/// <summary>
		/// The release that brings the count to zero runs TQ, but only if a close is pending.
		/// </summary>
		internal void DQ()
		{
			if (Interlocked.Decrement(ref this.refCount) == 0)
			{
				if (this.closePending != 0)
				{
					this.TQ();
				}
			}
		}

		private static Exception CreateClosedException()
		{
			return ASR.EQ();
		}

		private int closePending;

		private int closed;

		private int refCount;
	}

	internal sealed class NPR : SPR
	{
		public NPR(VVR s, NBR.MKR descriptor)
		{
			this.device = s;
			this.db = descriptor;
			this.syncRoot = new object();
		}

		/// <summary>
		/// Loads the interfaces once under the lock, through a callback that the device runs with a
		/// handle. A failed load throws and leaves the cache empty, so the next call tries again.
		/// Callers get a copy, so they cannot change the cached array.
		/// </summary>
		public override KYR[] EQ()
		{
			lock (this.syncRoot)
			{
				if (this.interfaces == null)
				{
					if (!this.device.RH(new Func<IntPtr, bool>(this.LoadInterfaces)))
					{
						throw VSR.EQ((ZPR)this.device, PQL.EQ(2552));
					}
				}
			}
			return (KYR[])this.interfaces.Clone();
		}

		public override PVR RQ
		{
			get
			{
				return this.device;
			}
		}

		public override QNR LQ
		{
			get
			{
				return this.db.EQ.EQ();
			}
		}

		/// <summary>
		/// Reads the interface descriptors and then, for each one, its endpoints, which are wrapped
		/// into BYR.kr. If any read returns null, the method stops without storing anything, so no
		/// partial list is kept.
		/// </summary>
		private bool LoadInterfaces(IntPtr handle)
		{
			NBR.IKR[] descriptors = NBR.EQ(handle, ref this.db);
			if (descriptors == null)
			{
				return VQL.EQ(584) != 0;
			}
			List<BYR> list = new List<BYR>();
			for (int i = VQL.EQ(588); i < descriptors.Length; i += VQL.EQ(604))
			{
				BYR item = new BYR(descriptors[i]);
				list.Add(item);
				NBR.SKR[] endpoints = NBR.EQ(handle, ref item.kq);
				if (endpoints == null)
				{
					return VQL.EQ(592) != 0;
				}
				List<HSR> endpointList = new List<HSR>();
				for (int j = VQL.EQ(596); j < endpoints.Length; j += VQL.EQ(600))
				{
					endpointList.Add(new HSR(endpoints[j]));
				}
				item.kr = endpointList.ToArray();
			}
			this.interfaces = list.ToArray();
			return VQL.EQ(608) != 0;
		}

		internal NBR.MKR db;

		private BYR[] interfaces;

		private VVR device;

		private object syncRoot;
	}

	[Guid("0C263D05-0D58-4c6c-AEA7-EB9E0C5338A2")]
	[ComVisible(true)]
	public abstract class YPR : JPR
	{
		/// <summary>
		/// These setters call abstract overrides before the derived constructor body runs, so the
		/// overrides must not depend on fields that constructor sets.
		/// </summary>
		protected YPR(TPR s) : base(s)
		{
			this.ReadTimeout = VQL.EQ(628);
			this.WriteTimeout = VQL.EQ(632);
		}

		public abstract void FQ(byte[] buffer, int offset, int count);

		public abstract void GQ(byte[] buffer, int offset, int count);

		public override void Flush()
		{
		}

		public void FQ(byte[] buffer)
		{
			PYR.EQ<byte[]>(JYR.get_EQ(), buffer, PQL.EQ(2647));
			this.FQ(buffer, VQL.EQ(612), buffer.Length);
		}

		/// <summary>
		/// Allocates a buffer of the size reported by the device's UQ(), reads into it once, and
		/// trims it to the byte count actually read.
		/// </summary>
		public new byte[] YQ()
		{
			byte[] buffer = new byte[this.get_YQ().UQ()];
			int count = this.YQ(buffer);
			Array.Resize<byte>(ref buffer, count);
			return buffer;
		}

		public int YQ(byte[] buffer)
		{
			PYR.EQ<byte[]>(JYR.get_EQ(), buffer, PQL.EQ(2647));
			return this.Read(buffer, VQL.EQ(616), buffer.Length);
		}

		public void GQ(byte[] buffer)
		{
			PYR.EQ<byte[]>(JYR.get_EQ(), buffer, PQL.EQ(2647));
			this.GQ(buffer, VQL.EQ(620), buffer.Length);
		}

		public void acw(byte[] buffer)
		{
			PYR.EQ<byte[]>(JYR.get_EQ(), buffer, PQL.EQ(2647));
			this.Write(buffer, VQL.EQ(624), buffer.Length);
		}

		public new TPR get_YQ()
		{
			return (TPR)base.get_YQ();
		}
	}

	internal sealed class ZVR : WPR
	{
		protected override JPR QQ(RSR s)
		{
			return new DEL(this);
		}

		internal static ZVR RH(string name)
		{
			ZVR device = new ZVR();
			device.name = name;
			return device;
		}

		public override string RQ()
		{
			return this.name;
		}

		/// <summary>
		/// Accepts any GUID the base accepts. Otherwise it matches only CSR.get_HQ().
		/// </summary>
		public override bool TQ(Guid s)
		{
			if (!base.TQ(s))
			{
				return s == CSR.get_HQ();
			}
			return VQL.EQ(912) != 0;
		}

		public override string LQ
		{
			get
			{
				return this.name;
			}
		}

		private string name;
	}

	internal sealed class FVR
	{
		/// <summary>
		/// Chooses the first candidate whose get_IQ() is true and calls its JQ() on this thread. It
		/// then starts JQ(object) on a named background thread and blocks until the event passed to
		/// that thread is set. If no candidate qualifies, EQ stays null and no thread is started.
		/// </summary>
		static FVR()
		{
			VAR[] candidates = new VAR[VQL.EQ(916)];
			candidates[VQL.EQ(920)] = new MEL();
			candidates[VQL.EQ(924)] = new KDR();
			candidates[VQL.EQ(928)] = new AAR();
			candidates[VQL.EQ(932)] = new VDR();
			for (int i = VQL.EQ(936); i < candidates.Length; i += VQL.EQ(948))
			{
				VAR candidate = candidates[i];
				if (candidate.get_IQ())
				{
					ManualResetEvent ready = new ManualResetEvent(VQL.EQ(940) != 0);
					FVR.EQ = candidate;
					FVR.EQ.JQ();
					Thread thread = new Thread(new ParameterizedThreadStart(FVR.EQ.JQ));
					thread.IsBackground = VQL.EQ(944) != 0;
					thread.Name = PQL.EQ(3340);
					FVR.managerThread = thread;
					FVR.managerThread.Start(ready);
					ready.WaitOne();
					return;
				}
			}
		}

		public static readonly VAR EQ;

		/// <summary>
		/// Holds the manager thread so it stays referenced for as long as the type is loaded.
		/// </summary>
		private static readonly Thread managerThread;
	}
}

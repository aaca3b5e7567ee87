/*
 * A base for queue-driven device streams. Reads take byte arrays from a Queue<byte[]>, and writes
 * post XUA items to a Queue<XUA> and wait for another party to mark them done. Both use the queue
 * itself as the monitor and wait against a deadline computed by KM. Both bracket their work with
 * HM and SM on _refCount, so HE runs only when the last user leaves. FM puts a null into the read
 * queue to mark the end of the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
namespace A
{
	internal abstract class JUA : GUA
	{
		private NWA _refCount;

		private int _readTimeout;

		private int _writeTimeout;

		public sealed override int ReadTimeout
		{
			get
			{
				return this._readTimeout;
			}
			set
			{
				this._readTimeout = value;
			}
		}

		public sealed override int WriteTimeout
		{
			get
			{
				return this._writeTimeout;
			}
			set
			{
				this._writeTimeout = value;
			}
		}

		protected JUA(MUA device) : base(device)
		{
		}

		internal abstract void HE();

		internal void EM()
		{
			this._refCount.MB();
		}

		internal bool MM()
		{
			return this._refCount.NB();
		}

		internal bool NM()
		{
			return this._refCount.HB();
		}

		internal void HM()
		{
			this._refCount.SB();
		}

		internal void SM()
		{
			if (this._refCount.IB())
			{
				this.HE();
			}
		}

		internal static int KM(int startTime, int timeout)
		{
			// Returns the time left until the deadline, capped at timeout. With start 5000,
			// timeout 1000 and TickCount 5300, the raw 700 is bounded from below by ATL.EB(636)
			// and from above by 1000.
			return Math.Min(timeout, Math.Max(ATL.EB(636), startTime + timeout - Environment.TickCount));
		}

		internal void FM(Queue<byte[]> queue)
		{
			object obj = queue;
			lock (obj)
			{
				// A null is added unless one is already at the head; PulseAll wakes every blocked
				// reader.
				if (queue.Count == 0 || queue.Peek() != null)
				{
					queue.Enqueue(null);
					Monitor.PulseAll(queue);
				}
			}
		}

		internal int UM(byte[] buffer, int offset, int count, Queue<byte[]> queue)
		{
			OYA.NB(PYA.QB, buffer, offset, count);
			// A zero count returns without taking a reference or waiting.
			if (count == 0)
			{
				return ATL.EB(640);
			}
			int readTimeout = this.ReadTimeout;
			int startTime = Environment.TickCount;
			this.HM();
			int result;
			try
			{
				object obj = queue;
				lock (obj)
				{
					while (queue.Count <= ATL.EB(644))
					{
						int timeout = JUA.KM(startTime, readTimeout);
						this._refCount.RB();
						if (!Monitor.Wait(queue, timeout))
						{
							throw new TimeoutException();
						}
					}
					// The null marker is only peeked, not removed, so every later read also fails
					// with IOException.
					if (queue.Peek() == null)
					{
						throw new IOException(RTL.BB(2660));
					}
					byte[] array = queue.Dequeue();
					// The whole packet is dequeued, so bytes beyond count are dropped: a 64-byte
					// packet read with count 10 loses 54 bytes.
					count = Math.Min(count, array.Length);
					Array.Copy(array, ATL.EB(648), buffer, offset, count);
					result = count;
				}
			}
			finally
			{
				this.SM();
			}
			return result;
		}

		internal void CM(byte[] buffer, int offset, int count, Queue<JUA.XUA> queue, bool feature, int maxLength)
		{
			OYA.NB(PYA.QB, buffer, offset, count);
			// Data beyond maxLength is cut off without an error.
			count = Math.Min(count, maxLength);
			if (count == 0)
			{
				return;
			}
			int writeTimeout = this.WriteTimeout;
			int startTime = Environment.TickCount;
			this.HM();
			try
			{
				object obj = queue;
				lock (obj)
				{
					// Waiting for an empty queue allows only one pending write at a time.
					while (queue.Count != 0)
					{
						int timeout = JUA.KM(startTime, writeTimeout);
						this._refCount.RB();
						if (!Monitor.Wait(queue, timeout))
						{
							throw new TimeoutException();
						}
					}
					// The data is copied so the caller may reuse its buffer once this returns.
					byte[] array = new byte[count];
					Array.Copy(buffer, offset, array, ATL.EB(652), count);
					JUA.XUA item = new JUA.XUA
					{
						QB = array,
						EB = feature
					};
					queue.Enqueue(item);
					Monitor.PulseAll(queue);
					// MB is set by whoever consumes the item; on timeout the item is left in the
					// queue.
					while (!item.MB)
					{
						int timeout2 = JUA.KM(startTime, writeTimeout);
						this._refCount.RB();
						if (!Monitor.Wait(queue, timeout2))
						{
							throw new TimeoutException();
						}
					}
					if (!item.BB)
					{
						throw new IOException(RTL.BB(2695));
					}
				}
			}
			finally
			{
				this.SM();
			}
		}

		/// <summary>
		/// One pending write: QB holds the data, EB the feature flag, BB the success result and MB
		/// the completion flag.
		/// </summary>
		internal sealed class XUA
		{
			public byte[] QB;

			public bool BB;

			public bool EB;

			public volatile bool MB;
		}
	}
}

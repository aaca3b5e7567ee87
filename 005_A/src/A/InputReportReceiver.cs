/*
 * Turns a stream into a queue of input reports. Start issues a chain of asynchronous reads into a
 * scratch array, OnDataReceived appends each completed read to a growing shared buffer under
 * syncRoot, and TryRead slices whole reports off the front of that buffer. The wait handle is set
 * when bytes arrive or reading stops, and reset when TryRead finds nothing complete, so consumers
 * can block on it between TryRead calls. A read error or the end of the stream ends the chain,
 * clears the running flag and raises Stopped. Started, Received and Stopped are raised outside the
 * lock.
 */
using System;
using System.Threading;

namespace A
{
	public sealed class InputReportReceiver
	{
		private EventHandler started;
		private EventHandler received;
		private EventHandler stopped;
		/// <summary>
		/// Holds received bytes. Reports are consumed from bufferOffset up to bufferCount, and the
		/// indexes go back to zero only when every byte has been consumed or the data is discarded.
		/// </summary>
		private byte[] buffer;
		private int bufferOffset;
		private int bufferCount;
		private int maxInputReportLength;
		private RQU device;
		/// <summary>
		/// Volatile so IsRunning can be read without taking syncRoot.
		/// </summary>
		private volatile bool isRunning;
		private ACU stream;
		private object syncRoot;
		/// <summary>
		/// Starts unsignaled; when signaled, there may be data for TryRead or the reader has
		/// stopped.
		/// </summary>
		private ManualResetEvent waitHandle;
		public InputReportReceiver(RQU device)
		{
			KMU.XK<RQU>(XMU.XK, device, XBO.XK(5571));
			this.maxInputReportLength = device.XK;
			// The initial capacity holds 64 maximum-length reports, and OnDataReceived doubles it
			// as needed.
			this.buffer = new byte[this.maxInputReportLength * 64];

			this.device = device;

			this.syncRoot = new object();
			this.waitHandle = new ManualResetEvent(false);
		}

		#region Events

		public event EventHandler Started
		{
			add
			{
				EventHandler handler = this.started;
				EventHandler original;
				// Lock-free subscription: the combined delegate is built from a snapshot and
				// published only if the field still holds that snapshot; otherwise the loop
				// retries with the value another thread stored.
				do
				{
					original = handler;
					var updated = (EventHandler)Delegate.Combine(original, value);
					handler = Interlocked.CompareExchange(ref this.started, updated, original);
				}
				while ((object)handler != (object)original);
			}
			remove
			{
				EventHandler handler = this.started;
				EventHandler original;
				do
				{
					original = handler;
					var updated = (EventHandler)Delegate.Remove(original, value);
					handler = Interlocked.CompareExchange(ref this.started, updated, original);
				}
				while ((object)handler != (object)original);
			}
		}

		/// <summary>
		/// Uses the same compare-and-swap loop as Started, on the received field.
		/// </summary>
		public event EventHandler Received
		{
			add
			{
				EventHandler handler = this.received;
				EventHandler original;
				do
				{
					original = handler;
					var updated = (EventHandler)Delegate.Combine(original, value);
					handler = Interlocked.CompareExchange(ref this.received, updated, original);
				}
				while ((object)handler != (object)original);
			}
			remove
			{
				EventHandler handler = this.received;
				EventHandler original;
				do
				{
					original = handler;
					var updated = (EventHandler)Delegate.Remove(original, value);
					handler = Interlocked.CompareExchange(ref this.received, updated, original);
				}
				while ((object)handler != (object)original);
			}
		}

		/// <summary>
		/// Uses the same compare-and-swap loop as Started, on the stopped field.
		/// </summary>
		public event EventHandler Stopped
		{
			add
			{
				EventHandler handler = this.stopped;
				EventHandler original;
				do
				{
					original = handler;
					var updated = (EventHandler)Delegate.Combine(original, value);
					handler = Interlocked.CompareExchange(ref this.stopped, updated, original);
				}
				while ((object)handler != (object)original);
			}
			remove
			{
				EventHandler handler = this.stopped;
				EventHandler original;
				do
				{
					original = handler;
					var updated = (EventHandler)Delegate.Remove(original, value);
					handler = Interlocked.CompareExchange(ref this.stopped, updated, original);
				}
				while ((object)handler != (object)original);
			}
		}

		#endregion

		public void Start(ACU stream)
		{
			KMU.XK<ACU>(XMU.XK, stream);

			// Read asynchronously and use fixed buffer.
			lock (this.syncRoot)
			{
				var data = new {
					Parent = this,
					Stream = stream,
				};

				var maxLength = this.maxInputReportLength;
				{
					// With a zero maximum report length, Start returns without reading, without
					// setting the running flag and without raising Started.
					if (maxLength == 0) { return; }
				}

				data.Stream.ReadTimeout = Timeout.Infinite;

				// Only one read chain may run per receiver, so a second Start before Stopped has
				// fired throws.
				if (this.isRunning)
				{
					throw new InvalidOperationException(XBO.XK(5506));
				}

				this.isRunning = true;
				this.stream = data.Stream;

				// Every read lands in this array, 128 maximum-length reports long; OnDataReceived
				// copies the bytes out before action issues the next read into the same array.
				var bytes = new byte[maxLength * 128];

				// Set up the method.
				Action action = null;
				// action and callback refer to each other, so both are declared first; each
				// completion calls action again, which forms a read loop without a blocking
				// thread.
				AsyncCallback callback = null;

				action = delegate()
				{
					try
					{
						// A synchronous throw from BeginRead ends the chain as a stop instead of
						// reaching Start's caller or the callback.
						data.Stream.BeginRead(bytes, 0, bytes.Length, callback, null);
					}
					catch
					{
						// Stop monitoring.
						data.Parent.OnStopped();
					}
				};

				callback = delegate(IAsyncResult r)
				{
					int count;
					try
					{
						count = data.Stream.EndRead(r);
					}
					catch
					{
						// Stop monitoring.
						data.Parent.OnStopped();
						return;
					}

					// The end of the stream has been reached? Stop monitoring.
					if (count == 0)
					{
						data.Parent.OnStopped();
						return;
					}

					data.Parent.OnDataReceived(bytes, 0, count);

					// Continue reading.
					action.Invoke();
				};

				// Runs before the first read is issued, so a completion that sets the handle is
				// not cleared.
				this.waitHandle.Reset();

				// Start it off.
				action.Invoke();
			}

			// Raised after the lock is released, so handlers run without syncRoot held.
			var handler = this.started;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Called from the read chain. Clearing the stream and setting the handle wakes waiters,
		/// and TryRead then returns false because the running flag is clear.
		/// </summary>
		private void OnStopped()
		{
			lock (this.syncRoot)
			{
				this.isRunning = false;
				this.stream = null;
				this.waitHandle.Set();
			}

			var handler = this.stopped;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Discards all buffered bytes. Callers in TryRead already hold syncRoot, and the monitor
		/// lets the same thread enter it again.
		/// </summary>
		private void ClearBuffer()
		{
			// Reset buffer.
			lock (this.syncRoot)
			{
				this.bufferOffset = 0;
				this.bufferCount = 0;
				this.waitHandle.Reset();
			}
		}

		private void OnDataReceived(byte[] bytes, int offset, int count)
		{
			KMU.XK<byte>(KMU.XK<byte[]>(XMU.XK, bytes, XBO.XK(1835)), bytes, offset, count);

			lock (this.syncRoot)
			{
				var maxLength = this.maxInputReportLength;
				{
					if (maxLength == 0) { return; }
				}

				// checked throws OverflowException instead of wrapping if the total would exceed
				// the int range.
				var newCount = checked(this.bufferCount + count);

				var newLength = this.buffer.Length;

				// Example: with a capacity of 640 holding 600 bytes, receiving 100 gives a
				// newCount of 700, so the capacity doubles once to 1280.
				while (newLength < newCount)
				{
					newLength = checked(newLength * 2);
				}

				Array.Resize(ref this.buffer, newLength);
				Array.Copy(bytes, 0, this.buffer, this.bufferCount, count);
				this.bufferCount += count;
				this.waitHandle.Set();
			}

			var handler = this.received;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		public bool TryRead(byte[] buffer, int offset, out JKO report)
		{
			KMU.XK<byte>(KMU.XK<byte[]>(XMU.XK, buffer), buffer, offset, this.maxInputReportLength);

			lock (this.syncRoot)
			{
				{
					// Once stopped, TryRead returns false even if complete reports remain in the
					// buffer.
					if (!this.isRunning) { report = null; return false; }
				}

				if (this.bufferOffset >= this.bufferCount)
				{
					this.waitHandle.Reset();
					report = null; return false;
				}

				// The byte at bufferOffset selects the report. If the device rejects it, every
				// buffered byte is dropped, because the next report boundary cannot be located.
				if (!this.device.XK(OAU.Input, this.buffer[this.bufferOffset], out report))
				{
					// Data doesn't match the device we're pulling out of, reset buffer.
					this.ClearBuffer();
					report = null; return false;
				}

				// Example: with bufferCount 10, offset 0 and length 4, end is 4 and the offset
				// moves to 4, then to 8; a third call gives end 12, past 10, and waits for more
				// bytes.
				var length = report.XK;

				var end = this.bufferOffset + length;

				if (end > this.bufferCount)
				{
					// Data isn't available, can't copy a report together.
					this.waitHandle.Reset();
					report = null; return false;
				}

				Array.Copy(this.buffer, this.bufferOffset, buffer, offset, length);
				// Consuming the buffer exactly rewinds it and resets the handle, so the next
				// TryRead waits for fresh data.
				if (end == this.bufferCount) { this.ClearBuffer(); }
				else { this.bufferOffset = end; }

				return true;
			}
		}

		public bool IsRunning
		{
			get { return this.isRunning; }
		}

		public RQU Device
		{
			get { return this.device; }
		}

		public ACU Stream
		{
			get { return this.stream; }
		}

		public WaitHandle WaitHandle
		{
			// Callers can block on this until data arrives or reading stops, then call TryRead.
			get { return this.waitHandle; }
		}

	}
}

/*
 * Collects input reports from a JOW stream in the background and hands them out one at a time. CI
 * starts a chain of asynchronous reads. Each completed read goes through AppendReport into a
 * growable byte buffer and signals dataAvailable, and a read error or a zero-byte read ends the
 * chain through StopReading. NI takes one complete report from the front of the buffer, learning
 * its length from its first byte through the descriptor. syncRoot guards the buffer, the indices
 * and the stream, and the II, AI and FI events are raised only after the lock is released.
 */
using System;
using System.Threading;

namespace A
{
	public sealed class CYW
	{
		/// <summary>
		/// Received bytes sit in buffer from bufferStart up to, but not including, bufferEnd.
		/// Capacity starts at three maximum-size reports and only ever grows.
		/// </summary>
		private byte[] buffer;

		private int bufferStart;

		private int bufferEnd;

		private int maxInputReportLength;

		private ALW reportDescriptor;

		private volatile bool running;

		private JOW stream;

		private object syncRoot;

		/// <summary>
		/// Set when bytes are appended or reading stops, and reset when NI finds the buffer empty
		/// or holding only part of a report. YI exposes it so callers can wait on it.
		/// </summary>
		private ManualResetEvent dataAvailable;

		public event EventHandler II;

		public event EventHandler AI;

		public event EventHandler FI;

		public CYW(ALW b)
		{
			ZYW.FI<ALW>(TYW.II, b, "[HID] Spoofing device!");
			this.maxInputReportLength = b.CA;
			this.buffer = new byte[this.maxInputReportLength * 3];
			this.reportDescriptor = b;
			this.syncRoot = new object();
			this.dataAvailable = new ManualResetEvent(false);
		}

		public void CI(JOW b)
		{
			ZYW.FI<JOW>(TYW.II, b);
			object syncObject;
			Monitor.Enter(syncObject = this.syncRoot);
			try
			{
				int maxLength = this.maxInputReportLength;
				// With a zero report length nothing is started and II is not raised.
				if (maxLength == 0)
				{
					return;
				}
				// Reads wait without a time limit, so an idle device does not end the loop; only
				// a device error or a closed stream stops it.
				b.ReadTimeout = Timeout.Infinite;
				if (this.running)
				{
					throw new InvalidOperationException("[HID] Already reading device!");
				}
				this.running = true;
				this.stream = b;
				byte[] readBuffer = new byte[maxLength * 1];
				// Both delegates start as null so each can refer to the other. Only one read is
				// outstanding at a time, because each completion queues the next one.
				Action beginRead = null;
				AsyncCallback endRead = null;
				beginRead = delegate
				{
					try
					{
						b.BeginRead(readBuffer, 0, readBuffer.Length, endRead, null);
					}
					catch
					{
						this.StopReading();
					}
				};
				endRead = delegate(IAsyncResult ar)
				{
					int count;
					try
					{
						count = b.EndRead(ar);
					}
					catch
					{
						this.StopReading();
						return;
					}
					// A zero-byte read means the stream has ended.
					if (count == 0)
					{
						this.StopReading();
						return;
					}
					this.AppendReport(readBuffer, 0, count);
					beginRead();
				};
				this.dataAvailable.Reset();
				beginRead();
			}
			finally
			{
				Monitor.Exit(syncObject);
			}
			EventHandler eventHandler = this.II;
			if (eventHandler != null)
			{
				eventHandler(this, EventArgs.Empty);
			}
		}

		private void StopReading()
		{
			object syncObject;
			Monitor.Enter(syncObject = this.syncRoot);
			try
			{
				this.running = false;
				this.stream = null;
				// Setting the event wakes threads waiting on YI, so they see HI turn false.
				this.dataAvailable.Set();
			}
			finally
			{
				Monitor.Exit(syncObject);
			}
			EventHandler eventHandler = this.FI;
			if (eventHandler != null)
			{
				eventHandler(this, EventArgs.Empty);
			}
		}

		private void ClearBuffer()
		{
			object syncObject;
			Monitor.Enter(syncObject = this.syncRoot);
			try
			{
				this.bufferStart = 0;
				this.bufferEnd = 0;
				this.dataAvailable.Reset();
			}
			finally
			{
				Monitor.Exit(syncObject);
			}
		}

		private void AppendReport(byte[] b, int c, int d)
		{
			ZYW.MI<byte>(ZYW.FI<byte[]>(TYW.II, b, "report"), b, c, d);
			object syncObject;
			Monitor.Enter(syncObject = this.syncRoot);
			try
			{
				if (this.maxInputReportLength == 0)
				{
					return;
				}
				// Capacity doubles until the data fits. With 192 bytes, bufferEnd 180 and a
				// 64-byte read, 244 bytes are needed, so 192 becomes 384. Checked arithmetic
				// throws on overflow.
				int num = checked(this.bufferEnd + d);
				int num2 = this.buffer.Length;
				while (num2 < num)
				{
					num2 = checked(num2 * 2);
				}
				Array.Resize<byte>(ref this.buffer, num2);
				Array.Copy(b, 0, this.buffer, this.bufferEnd, d);
				this.bufferEnd += d;
				this.dataAvailable.Set();
			}
			finally
			{
				Monitor.Exit(syncObject);
			}
			EventHandler eventHandler = this.AI;
			if (eventHandler != null)
			{
				eventHandler(this, EventArgs.Empty);
			}
		}

		public bool NI(byte[] b, int c, out DIO d)
		{
			ZYW.MI<byte>(ZYW.FI<byte[]>(TYW.II, b), b, c, this.maxInputReportLength);
			object syncObject;
			Monitor.Enter(syncObject = this.syncRoot);
			bool result;
			try
			{
				if (!this.running)
				{
					d = null;
					result = false;
				}
				else
				{
					if (this.bufferStart >= this.bufferEnd)
					{
						this.dataAvailable.Reset();
						d = null;
						result = false;
					}
					else
					{
						// The first buffered byte picks the report through the descriptor. If it
						// names no known report, all buffered data is dropped.
						if (!this.reportDescriptor.NI(ENW.MI, this.buffer[this.bufferStart], out d))
						{
							this.ClearBuffer();
							d = null;
							result = false;
						}
						else
						{
							int wi = d.WI;
							int num = this.bufferStart + wi;
							// Only part of the report has arrived. It stays buffered, and false is
							// returned until more comes.
							if (num > this.bufferEnd)
							{
								this.dataAvailable.Reset();
								d = null;
								result = false;
							}
							else
							{
								Array.Copy(this.buffer, this.bufferStart, b, c, wi);
								// The indices return to zero only when the buffer is fully
								// drained. With start 0, end 16 and an 8-byte report, the first
								// call leaves start at 8, and the second reaches end and resets
								// both indices.
								if (num == this.bufferEnd)
								{
									this.ClearBuffer();
								}
								else
								{
									this.bufferStart = num;
								}
								result = true;
							}
						}
					}
				}
			}
			finally
			{
				Monitor.Exit(syncObject);
			}
			return result;
		}

		public bool HI
		{
			get
			{
				return this.running;
			}
		}

		public ALW LI
		{
			get
			{
				return this.reportDescriptor;
			}
		}

		public JOW VI
		{
			get
			{
				return this.stream;
			}
		}

		public WaitHandle YI
		{
			get
			{
				return this.dataAvailable;
			}
		}
	}
}

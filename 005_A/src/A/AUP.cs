/*
 * Collects bytes that an asynchronous read loop pulls from a TZP stream and hands them back one
 * report at a time. QN starts the loop while holding syncRoot. ReadLoop.EndRead passes each chunk
 * to Append and then issues the next BeginRead, and a read that throws or returns zero bytes ends
 * the loop through Stop. Append grows receiveBuffer and signals dataAvailable. UN asks the QPP
 * descriptor about the report that starts at readOffset and copies it out only once all of its
 * bytes have arrived. The buffer and offsets are changed only under syncRoot, and the three events
 * are raised after that lock is released.
 */
using System;
using System.Threading;

namespace A
{
	public sealed class AUP
	{
		/// <summary>
		/// Handler lists for the FN, NN and ON events; the add_ and remove_ methods update them
		/// with a compare-exchange loop so that concurrent subscribers do not overwrite each
		/// other's changes.
		/// </summary>
		private EventHandler startedHandler;
		private EventHandler receivedHandler;
		private EventHandler stoppedHandler;
		/// <summary>
		/// Unread data lies from readOffset up to writeOffset; ClearBuffer rewinds both offsets
		/// together, and the array itself is never shrunk.
		/// </summary>
		private byte[] receiveBuffer;
		private int readOffset;
		private int writeOffset;
		/// <summary>
		/// Taken from descriptor.get_KO(); when it is zero, QN returns without starting a read and
		/// Append drops incoming data.
		/// </summary>
		private int reportLength;
		private QPP reportDescriptor;
		/// <summary>
		/// Marked volatile so that get_XN can read it without taking syncRoot.
		/// </summary>
		private volatile bool running;
		private TZP currentStream;
		private object syncRoot;
		/// <summary>
		/// Set by Append and Stop; reset when UN finds the buffer empty or the next report
		/// incomplete, by ClearBuffer, and by QN. get_TN exposes it so callers can wait before
		/// calling UN.
		/// </summary>
		private ManualResetEvent dataAvailable;

		public AUP(QPP descriptor)
		{
			YUP check = IUP.ON(YUP.get_FN(), descriptor, MSP.NN(8131));
			reportLength = descriptor.get_KO();
			// The starting capacity is a multiple of the report length; Append enlarges it when a
			// chunk does not fit.
			receiveBuffer = new byte[reportLength * DSP.ON(3716)];
			reportDescriptor = descriptor;
			syncRoot = new object();
			dataAvailable = new ManualResetEvent(DSP.ON(3720) != 0);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void add_FN(EventHandler value)
		{
			// The combined list is published only if the field still holds the value read;
			// otherwise it retries. For example, if two threads both read null, one wins and the
			// other sees current != original and combines again with the winner's delegate.
			EventHandler current = startedHandler;
			EventHandler original;
			do
			{
				original = current;
				EventHandler combined = (EventHandler)Delegate.Combine(original, value);
				current = Interlocked.CompareExchange<EventHandler>(ref startedHandler, combined, original);
			}
			while ((object)current != (object)original);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void remove_FN(EventHandler value)
		{
			// Uses the same retry loop as add_FN, but with Delegate.Remove; removing a handler
			// that is not in the list leaves the list unchanged.
			EventHandler current = startedHandler;
			EventHandler original;
			do
			{
				original = current;
				EventHandler remaining = (EventHandler)Delegate.Remove(original, value);
				current = Interlocked.CompareExchange<EventHandler>(ref startedHandler, remaining, original);
			}
			while ((object)current != (object)original);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void add_NN(EventHandler value)
		{
			EventHandler current = receivedHandler;
			EventHandler original;
			do
			{
				original = current;
				EventHandler combined = (EventHandler)Delegate.Combine(original, value);
				current = Interlocked.CompareExchange<EventHandler>(ref receivedHandler, combined, original);
			}
			while ((object)current != (object)original);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void remove_NN(EventHandler value)
		{
			EventHandler current = receivedHandler;
			EventHandler original;
			do
			{
				original = current;
				EventHandler remaining = (EventHandler)Delegate.Remove(original, value);
				current = Interlocked.CompareExchange<EventHandler>(ref receivedHandler, remaining, original);
			}
			while ((object)current != (object)original);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void add_ON(EventHandler value)
		{
			EventHandler current = stoppedHandler;
			EventHandler original;
			do
			{
				original = current;
				EventHandler combined = (EventHandler)Delegate.Combine(original, value);
				current = Interlocked.CompareExchange<EventHandler>(ref stoppedHandler, combined, original);
			}
			while ((object)current != (object)original);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void remove_ON(EventHandler value)
		{
			EventHandler current = stoppedHandler;
			EventHandler original;
			do
			{
				original = current;
				EventHandler remaining = (EventHandler)Delegate.Remove(original, value);
				current = Interlocked.CompareExchange<EventHandler>(ref stoppedHandler, remaining, original);
			}
			while ((object)current != (object)original);
		}

		/// <summary>
		/// Starts reading from stream: under syncRoot it sets the read timeout, refuses a second
		/// start while running, records the stream, allocates the read buffer and issues the first
		/// read; the FN event fires after the lock is released.
		/// </summary>
		public void QN(TZP stream)
		{
			int length;
			ReadLoop loop;
			EventHandler handler;
			StartState state = new StartState();
			state.Stream = stream;
			state.Owner = this;
			YUP check = IUP.ON(YUP.get_FN(), state.Stream);
			object lockObject;
			Monitor.Enter(lockObject = syncRoot);
			try
			{
				loop = new ReadLoop();
				loop.State = state;
				length = reportLength;
				// A zero report length returns here before running, currentStream or any event is
				// touched.
				if (length == 0)
					return;
				state.Stream.ReadTimeout = DSP.ON(3660);
				// The ReadTimeout on the new stream has already been set by the time this check
				// throws.
				if (running)
					throw new InvalidOperationException(MSP.NN(8066));
				running = DSP.ON(3664) != 0;
				currentStream = state.Stream;
				loop.Data = new byte[length * DSP.ON(3668)];
				loop.BeginReadAction = null;
				loop.ReadCallback = null;
				// Both delegates are created once and reused for every later read, which lets
				// EndRead chain straight into the next BeginRead.
				loop.BeginReadAction = new Action(loop.BeginRead);
				loop.ReadCallback = new AsyncCallback(loop.EndRead);
				loop.BeginReadAction();
				// Append needs syncRoot, so a read that completes on another thread cannot signal
				// dataAvailable before this reset runs.
				dataAvailable.Reset();
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
			handler = startedHandler;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		/// <summary>
		/// Reached from the read loop on any read failure or end of stream; it clears currentStream
		/// and sets dataAvailable so waiters wake up and see get_XN change.
		/// </summary>
		private void Stop()
		{
			EventHandler handler;
			object lockObject;
			Monitor.Enter(lockObject = syncRoot);
			try
			{
				running = DSP.ON(3672) != 0;
				currentStream = null;
				dataAvailable.Set();
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
			handler = stoppedHandler;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		private void ClearBuffer()
		{
			object lockObject;
			Monitor.Enter(lockObject = syncRoot);
			try
			{
				// Rewinding both offsets discards everything buffered. UN calls this while already
				// holding syncRoot, which works because Monitor is reentrant.
				readOffset = DSP.ON(3676);
				writeOffset = DSP.ON(3680);
				dataAvailable.Reset();
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		private void Append(byte[] data, int offset, int count)
		{
			YUP check = IUP.DN(IUP.ON(YUP.get_FN(), data, MSP.NN(3144)), data, offset, count);
			int required;
			int capacity;
			EventHandler handler;
			object lockObject;
			Monitor.Enter(lockObject = syncRoot);
			try
			{
				if (reportLength == 0)
					return;
				// checked arithmetic makes an oversized total throw OverflowException instead of
				// wrapping to a small value.
				required = checked(writeOffset + count);
				capacity = receiveBuffer.Length;
				// Multiplies the capacity repeatedly until it reaches the required size. For
				// example, with 64 bytes of capacity, writeOffset 60 and count 10, required is 70,
				// and the loop runs until the capacity is at least 70.
				for (; capacity < required; capacity = checked(capacity * DSP.ON(3684)))
				{
				}
				Array.Resize<byte>(ref receiveBuffer, capacity);
				Array.Copy(data, DSP.ON(3688), receiveBuffer, writeOffset, count);
				writeOffset += count;
				dataAvailable.Set();
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
			handler = receivedHandler;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		/// <summary>
		/// Tries to take one complete report. It returns without one when stopped, when the buffer
		/// is empty, when the descriptor rejects the first byte, or when the report is only partly
		/// received. Example: with readOffset 0, writeOffset 10 and an 8-byte report, it copies 8
		/// bytes and readOffset becomes 8; on the next call end is 16, which is past 10, so it
		/// waits.
		/// </summary>
		public bool UN(byte[] buffer, int offset, out XAP report)
		{
			YUP check = IUP.DN(IUP.ON(YUP.get_FN(), buffer), buffer, offset, reportLength);
			int length, end;
			object lockObject;
			Monitor.Enter(lockObject = syncRoot);
			try
			{
				if (!running)
				{
					report = null;
					return DSP.ON(3692) != 0;
				}
				if (readOffset >= writeOffset)
				{
					dataAvailable.Reset();
					report = null;
					return DSP.ON(3696) != 0;
				}
				// The byte at readOffset is what the descriptor uses to pick the report; if it is
				// rejected, all buffered data is discarded rather than skipping a single byte.
				if (!reportDescriptor.UN((RBP)DSP.ON(3700), receiveBuffer[readOffset], out report))
				{
					ClearBuffer();
					report = null;
					return DSP.ON(3704) != 0;
				}
				length = report.get_PN();
				end = readOffset + length;
				if (end > writeOffset)
				{
					dataAvailable.Reset();
					report = null;
					return DSP.ON(3708) != 0;
				}
				Array.Copy(receiveBuffer, readOffset, buffer, offset, length);
				// Once the data is fully consumed, the offsets rewind to zero, so later appends
				// start at the front instead of pushing writeOffset ever higher.
				if (end == writeOffset)
					ClearBuffer();
				else
					readOffset = end;
				return DSP.ON(3712) != 0;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public bool get_XN()
		{
			return running;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public QPP get_YN()
		{
			return reportDescriptor;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public TZP get_WN()
		{
			return currentStream;
		}

		/// <summary>
		/// The handle to wait on before calling UN; it stays signaled after Stop.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public WaitHandle get_TN()
		{
			return dataAvailable;
		}

		/// <summary>
		/// Pairs the owner with the stream so the read loop can reach both.
		/// </summary>
		private sealed class StartState
		{
			public AUP Owner;
			public TZP Stream;
		}

		/// <summary>
		/// One read in flight at a time: each completion appends its bytes and issues the next
		/// read, until a failure or a zero-byte read calls Stop.
		/// </summary>
		private sealed class ReadLoop
		{
			public StartState State;
			public byte[] Data;
			public Action BeginReadAction;
			public AsyncCallback ReadCallback;

			public void BeginRead()
			{
				try
				{
					// An exception while starting a read, including one thrown synchronously on
					// the first call from QN, stops the owner instead of propagating.
					State.Stream.BeginRead(Data, DSP.ON(7564), Data.Length, ReadCallback, null);
				}
				catch
				{
					State.Owner.Stop();
				}
			}

			public void EndRead(IAsyncResult result)
			{
				int count;
				try
				{
					count = State.Stream.EndRead(result);
				}
				catch
				{
					State.Owner.Stop();
					return;
				}
				// A zero-byte read marks the end of the stream.
				if (count == 0)
				{
					State.Owner.Stop();
					return;
				}
				State.Owner.Append(Data, DSP.ON(7568), count);
				// Append has already copied the bytes out of Data, so the next read can refill
				// that same array.
				BeginReadAction();
			}
		}
	}
}

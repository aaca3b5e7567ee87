/*
 * Stream over a device that receives input reports through a native callback into a bounded queue
 * and sends output through a second queue. KS opens the device, retrying up to 30 times with 200
 * ms pauses, then calls HS and starts the read and write background threads. TM copies each
 * accepted input report into a byte array and enqueues it in SA. Read, Write and NF hand these
 * queues to the base helpers MM and GM. Dispose sets CA, wakes both queues, polls the read thread
 * until it joins, then joins the write thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;
namespace HidSharp
{
	internal sealed partial class JNW : COW
	{
		private Queue<byte[]> SA = new Queue<byte[]>();

		private Queue<ROW> XA = new Queue<ROW>();

		private IntPtr HI;

		private IntPtr ZA;

		private Thread JA;

		private Thread RA;

		private volatile bool CA;

		internal JNW(ZLW device)
			: base(device)
		{
			Thread readThread = new Thread(JM);
			readThread.IsBackground = true;
			readThread.Name = "Read Thread";
			JA = readThread;
			Thread writeThread = new Thread(RM);
			writeThread.IsBackground = true;
			writeThread.Name = "Write Thread";
			RA = writeThread;
		}

		internal void KS(OWW.XWW id)
		{
			IntPtr handle;
			int attempt = 0;
			int maxAttempts = 30;
			while (true)
			{
				OWW.XWW entryId = id.FI();
				using (OWW.CWW service = OWW.TF(OWW.VM(360, ref entryId)))
				{
					string message;
					if (service.SI)
					{
						handle = OWW.HS(IntPtr.Zero, OWW.CWW.MI(service));
						if (handle != IntPtr.Zero)
						{
							OWW.GWW result = OWW.LS(handle, OWW.FWW.Default);
							if (result == 0)
							{
								break;
							}
							OWW.CS(handle);
							message = string.Format("UDID {0}: {1}.", entryId.ToString(), result);
						}
						else
						{
							message = string.Format("UDID {0}: Unable to open the socket.", entryId.ToString());
						}
					}
					else
					{
						message = string.Format("UDID {0}: Unable to create the socket.", entryId.ToString());
					}
					// On the 30th failed attempt the last failure message is thrown through XLW.II
					// instead of retrying.
					if (++attempt == maxAttempts)
					{
						throw XLW.II(RS, message);
					}
					AIO.SI("{0} Trying again..", message);
					Thread.Sleep(200);
				}
			}
			// This line is reached only through the break, so handle is the one for which LS
			// returned zero.
			HI = handle;
			HS();
			JA.Start();
			RA.Start();
		}

		protected override void Dispose(bool disposing)
		{
			if (!LS())
			{
				return;
			}
			// CA is set before the pulses below, so any waiter they wake already sees it.
			CA = true;
			try
			{
				lock (SA)
				{
					Monitor.PulseAll(SA);
				}
			}
			catch
			{
			}
			try
			{
				lock (XA)
				{
					Monitor.PulseAll(XA);
				}
			}
			catch
			{
			}
			while (true)
			{
				// Loops in 20 ms Join steps, calling OWW.XS on ZA whenever it is non-zero, until
				// the read thread joins. A Join that throws also ends the loop.
				IntPtr runLoop = ZA;
				if (runLoop != IntPtr.Zero)
				{
					OWW.XS(runLoop);
				}
				try
				{
					if (JA.Join(20))
					{
						break;
					}
				}
				catch
				{
					break;
				}
			}
			try
			{
				RA.Join();
			}
			catch
			{
			}
			PS();
			AFO.AI(this, disposing);
		}

		internal override void WF()
		{
			OWW.CS(HI);
			HI = IntPtr.Zero;
		}

		private void TM(IntPtr context, OWW.GWW result, IntPtr sender, OWW.MWW type, uint reportId, IntPtr report, IntPtr reportLength)
		{
			// Only reports of type 0 with a zero result and a non-zero length are queued.
			if (result == 0 && !(reportLength == IntPtr.Zero) && type == 0)
			{
				bool flag = ((ZLW)RS).QS;
				// Reserves 0 or 1 leading report-ID byte ahead of the report data, depending on the device
				// flag.
				int offset = flag ? 0 : 1;
				// With reportLength 8 and the flag false, this makes a 9-byte buffer with the data
				// at 1..8 and byte 0 left zero. checked makes an oversized length throw instead of
				// wrapping.
				byte[] buffer = new byte[checked((int)reportLength + offset)];
				Marshal.Copy(report, buffer, offset, (int)reportLength);
				Queue<byte[]> queue = SA;
				lock (queue)
				{
					// The queue is capped at 50 buffers, so reports that arrive while it is full
					// are dropped and no pulse is sent for them.
					if (queue.Count < 50)
					{
						queue.Enqueue(buffer);
						Monitor.PulseAll(queue);
					}
				}
			}
		}

		private void ZM(IntPtr context, OWW.GWW result, IntPtr sender)
		{
			SM(SA);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return MM(buffer, offset, count, SA);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			// Write and NF share GM and XA. They differ only in the flag they pass and in whether
			// RS.DF or RS.TF supplies the last argument.
			GM(buffer, offset, count, XA, true, RS.DF());
		}

		public override void NF(byte[] buffer, int offset, int count)
		{
			GM(buffer, offset, count, XA, false, RS.TF());
		}
	}
}

/*
 * Opens the port named by device.EK() through BAU and locks it. It saves the port's original
 * settings in rh and keeps a working copy in KK, which TK rewrites from ri whenever the rj flag is
 * set. The handle lives in rk, and setting changes and teardown synchronize on the XK object. Both
 * Dispose and the constructor's failure path undo the open in the same order: restore rh, unlock,
 * close.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
namespace A
{
	internal sealed partial class IEO : HCU
	{
		internal IEO(GJU device) : base(device)
		{
			XK = new object();
			ri = SCU.cj;
			rj = KBO.XK(5344) != 0;
			int result;
			BAU.AJU error;
			var portName = device.EK();
			int handle = BAU.XK(new Func<int>(() => BAU.XK(portName, (BAU.QJU)KBO.XK(5896))));
			// If the open fails, one specific last-error code is raised through NQU.ys with the
			// port name, and any other code through NQU.XK with the error's name.
			if (handle < KBO.XK(5348))
			{
				error = (BAU.AJU)Marshal.GetLastWin32Error();
				if ((int)error == KBO.XK(5352))
				{
					throw NQU.ys(device, string.Concat(XBO.XK(2277), portName, XBO.XK(2356)));
				}
				throw NQU.XK(device, string.Concat(XBO.XK(1514), error.ToString(), XBO.XK(1575)));
			}
			result = BAU.XK(new Func<int>(() => BAU.KK(handle, BAU.ey)));
			if (result < KBO.XK(5356))
			{
				int closeResult = BAU.XK(new Func<int>(() => BAU.XK(handle)));
				throw new IOException(XBO.XK(2359));
			}
			result = BAU.XK(new Func<int>(() => BAU.XK(handle, out rh)));
			if (result < KBO.XK(5360))
			{
				// Only the steps that succeeded are undone: here the lock is released before
				// closing, while a failed lock above only closes the handle.
				int unlockResult = BAU.XK(new Func<int>(() => BAU.KK(handle, BAU.ez)));
				int closeResult = BAU.XK(new Func<int>(() => BAU.XK(handle)));
				throw new IOException(XBO.XK(2442));
			}
			// KK starts as a copy of the saved settings and is passed by ref to BAU.XK, so rh
			// keeps the unmodified original for restoring later.
			KK = rh;
			BAU.XK(ref KK);
			rk = handle;
			try
			{
				NK();
				TK();
			}
			catch
			{
				// rk is set to the same value Dispose writes, so the handle closed here does not
				// stay in the field.
				Interlocked.Exchange(ref rk, KBO.XK(5116));
				int restoreResult = BAU.XK(new Func<int>(() => BAU.XK(handle, KBO.XK(5900), ref rh)));
				int unlockResult = BAU.XK(new Func<int>(() => BAU.KK(handle, BAU.ez)));
				int closeResult = BAU.XK(new Func<int>(() => BAU.XK(handle)));
				throw;
			}
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				object syncRoot;
				Monitor.Enter(syncRoot = XK);
				try
				{
					// Interlocked.Exchange removes the handle from rk atomically, so a second
					// Dispose sees the replacement value instead of the handle. Errors are
					// swallowed so UBO.XK still runs.
					int handle = Interlocked.Exchange(ref rk, KBO.XK(5116));
					if (handle >= KBO.XK(5120))
					{
						int restoreResult = BAU.XK(new Func<int>(() => BAU.XK(handle, KBO.XK(5900), ref rh)));
						int unlockResult = BAU.XK(new Func<int>(() => BAU.KK(handle, BAU.ez)));
						int closeResult = BAU.XK(new Func<int>(() => BAU.XK(handle)));
					}
				}
				finally
				{
					Monitor.Exit(syncRoot);
				}
			}
			catch
			{
			}
			UBO.XK(this, disposing);
		}

		public override void Flush()
		{
			// rk is read once, so the check and the call use the same handle even if Dispose swaps
			// rk at the same time.
			int handle = rk;
			if (handle >= KBO.XK(5124))
			{
				int result = BAU.XK(new Func<int>(() => BAU.KK(handle)));
			}
		}

		/// <summary>
		/// Returns the milliseconds left until startTime plus timeout, capped at KBO.XK(5136). For
		/// example, start 1000, timeout 500 and TickCount 1300 give 200 before the cap. A timeout
		/// below its threshold yields a fixed value instead, and a remainder below its threshold
		/// throws TimeoutException.
		/// </summary>
		private static int NK(int startTime, int timeout)
		{
			int remaining;
			if (timeout < KBO.XK(5128))
			{
				remaining = KBO.XK(5132);
			}
			else
			{
				remaining = Math.Min(KBO.XK(5136), startTime + timeout - Environment.TickCount);
				if (remaining < KBO.XK(5140))
				{
					throw new TimeoutException(XBO.XK(1934));
				}
			}
			return remaining;
		}

		private void TK()
		{
			int result;
			object syncRoot;
			Monitor.Enter(syncRoot = XK);
			try
			{
				int handle = rk;
				// Work runs only with a live handle and rj set. rj is reset only after every call
				// succeeds, so a failure leaves it set and the next TK tries again.
				if (handle >= KBO.XK(5276))
				{
					if (rj)
					{
						int baudRate = ri.ck;
						int dataBits = ri.cl;
						SKO parity = ri.cm;
						int stopBits = ri.cn;
						// The stored baud rate is never below the KBO.XK(5920) floor.
						result = BAU.XK(new Func<int>(() => BAU.XK(ref KK, (uint)Math.Max(KBO.XK(5920), baudRate))));
						if (result < KBO.XK(5280))
						{
							throw new IOException(XBO.XK(2174));
						}
						// Each field is masked off and then set: data bits choose one of two
						// values, parity sets bits for two cases and none otherwise, and stop bits
						// add bits for one value only.
						uint flags = KK.EK;
						flags &= (uint)KBO.XK(5284);
						if (dataBits == KBO.XK(5288))
						{
							flags |= (uint)KBO.XK(5292);
						}
						else
						{
							flags |= (uint)KBO.XK(5296);
						}
						flags &= (uint)KBO.XK(5300);
						if ((int)parity == KBO.XK(5304))
						{
							flags |= (uint)KBO.XK(5308);
						}
						else if ((int)parity == KBO.XK(5312))
						{
							flags |= (uint)KBO.XK(5316);
						}
						flags &= (uint)KBO.XK(5320);
						if (stopBits == KBO.XK(5324))
						{
							flags |= (uint)KBO.XK(5328);
						}
						KK.EK = flags;
						result = BAU.XK(new Func<int>(() => BAU.XK(handle, KBO.XK(5912), ref KK)));
						if (result < KBO.XK(5332))
						{
							throw new IOException(XBO.XK(2211));
						}
						result = BAU.XK(new Func<int>(() => BAU.XK(handle, KBO.XK(5916))));
						if (result < KBO.XK(5336))
						{
							throw new IOException(XBO.XK(2246));
						}
						rj = KBO.XK(5340) != 0;
					}
				}
			}
			finally
			{
				Monitor.Exit(syncRoot);
			}
		}

		public override int EK
		{
			get
			{
				return ri.ck;
			}
			set
			{
				// Setters pass the value, the XK lock and a reference to rj to ri, while getters
				// read ri directly.
				ri.XK(value, XK, ref rj);
			}
		}

		public override int BK
		{
			get
			{
				return ri.cl;
			}
			set
			{
				ri.KK(value, XK, ref rj);
			}
		}

		public override SKO ZK
		{
			get
			{
				return ri.cm;
			}
			set
			{
				ri.XK(value, XK, ref rj);
			}
		}

		public override int RK
		{
			get
			{
				return ri.cn;
			}
			set
			{
				ri.EK(value, XK, ref rj);
			}
		}

		public override int ReadTimeout
		{
			get
			{
				return rl;
			}
			set
			{
				rl = value;
			}
		}

		public override int WriteTimeout
		{
			get;
			set;
		}
	}
}

/*
 * Stream over a device: reads come from a queue of byte arrays in XK, and writes go to a queue of
 * QCU items in ml. Two background threads are built around NK and TK. The static NK resolves a
 * path through VQU and opens the result with BAU. Dispose wakes anyone waiting on either queue,
 * joins both threads, then calls YK, and UK closes the handle held in mm.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
namespace A
{
	internal sealed partial class KXO : LCU
	{
		internal KXO(TCU device) : base(device)
		{
			XK = new Queue<byte[]>();
			ml = new Queue<LCU.QCU>();
			mm = KBO.XK(3828);
			Thread readThread = new Thread(new ThreadStart(this.NK));
			readThread.IsBackground = KBO.XK(3832) != 0;
			readThread.Name = XBO.XK(2917);
			mn = readThread;
			Thread writeThread = new Thread(new ThreadStart(TK));
			writeThread.IsBackground = KBO.XK(3836) != 0;
			writeThread.Name = XBO.XK(2938);
			KK = writeThread;
		}

		/// <summary>
		/// A handle is returned only when the context, the device and the device path all resolve
		/// and the open succeeds; every other outcome ends in an exception. The finally blocks
		/// release the device and then the context, even when returning or throwing.
		/// </summary>
		internal static int NK(string path, FCU device, BAU.QJU flags)
		{
			IntPtr udev = VQU.get_XE().KK();
			if (IntPtr.Zero != udev)
			{
				try
				{
					IntPtr udevDevice = VQU.get_XE().CK(udev, path);
					if (IntPtr.Zero != udevDevice)
					{
						try
						{
							var devicePath = VQU.get_XE().QK(udevDevice);
							if (devicePath != null)
							{
								int handle = BAU.XK(new Func<int>(() => BAU.XK(devicePath, flags)));
								if (handle < KBO.XK(3668))
								{
									BAU.AJU error = (BAU.AJU)Marshal.GetLastWin32Error();
									if ((int)error == KBO.XK(3672))
									{
										throw NQU.ys(device, string.Concat(XBO.XK(6801), devicePath, XBO.XK(2356)));
									}
									throw NQU.XK(device, string.Concat(XBO.XK(4283), error.ToString(), XBO.XK(1575)));
								}
								return handle;
							}
						}
						finally
						{
							VQU.get_XE().AK(udevDevice);
						}
					}
				}
				finally
				{
					VQU.get_XE().BK(udev);
				}
			}
			throw new FileNotFoundException(XBO.XK(6886));
		}

		protected override void Dispose(bool disposing)
		{
			UBO.XK(this, disposing);
			// Base disposal always runs, and the remaining teardown runs only when yc() is true.
			if (!yc())
			{
				return;
			}
			mo = KBO.XK(3680) != 0;
			try
			{
				Queue<byte[]> inputQueue;
				// PulseAll requires holding the queue's monitor, so each queue is entered before
				// it is pulsed.
				Monitor.Enter(inputQueue = XK);
				try
				{
					Monitor.PulseAll(XK);
				}
				finally
				{
					Monitor.Exit(inputQueue);
				}
			}
			catch
			{
			}
			try
			{
				Queue<LCU.QCU> outputQueue;
				Monitor.Enter(outputQueue = ml);
				try
				{
					Monitor.PulseAll(ml);
				}
				finally
				{
					Monitor.Exit(outputQueue);
				}
			}
			catch
			{
			}
			try
			{
				// Join on a thread that was never started throws ThreadStateException, and the
				// empty catches let disposal still reach YK.
				mn.Join();
			}
			catch
			{
			}
			try
			{
				KK.Join();
			}
			catch
			{
			}
			YK();
		}

		internal override void UK()
		{
			int result = BAU.XK(new Func<int>(CloseHandle));
			// mm is reset after closing so the closed handle value does not remain in the field.
			mm = KBO.XK(3684);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return NK(buffer, offset, count, XK);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			NK(buffer, offset, count, ml, KBO.XK(3808) != 0, get_NK().TK());
		}

		private int CloseHandle()
		{
			return BAU.XK(mm);
		}
	}
}

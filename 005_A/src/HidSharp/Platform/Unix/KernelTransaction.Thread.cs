/*
 * Holds per-transaction state for kernel device streams: a queue of received reports, a queue of
 * write transfer results, a handle, and two named worker threads that the constructor creates but
 * does not start. Read and Write pass caller buffers through PerformTransferWithBounce with the
 * matching queue, and Write also supplies the stream's output buffer. Dispose sets the stop flag,
 * wakes waiters on both queues, joins both threads and then releases the device.
 * OpenDeviceFromSysPath resolves a sysfs path to a device node through udev and opens it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace HidSharp.Platform.Unix
{
	sealed partial class KernelTransaction : BaseTransaction
	{
		Queue<byte[]> _readQueue;
		Queue<TransferResult> _writeQueue;
		int _handle;
		Thread _writeThread;
		Thread _readThread;
		bool _threadStop;
		
		internal KernelTransaction(KernelStream stream)
			: base(stream)
		{
			_readQueue = new Queue<byte[]>();
			_writeQueue = new Queue<TransferResult>();
			_handle = Constants.Int32(4864);
			
			_writeThread = new Thread(WriteThreadProc);
			_writeThread.IsBackground = Constants.Int32(4868) != 0;
			_writeThread.Name = Strings.Get(4653);
			
			_readThread = new Thread(ReadThreadProc);
			_readThread.IsBackground = Constants.Int32(4872) != 0;
			_readThread.Name = Strings.Get(4674);
		}
		
		internal static int OpenDeviceFromSysPath(string sysPath, BaseStream stream, NativeMethods.OpenFlags flags)
		{
			// The udev context and the device object are each unreferenced in finally blocks, in
			// reverse order of creation, whether open succeeds or throws. A null context, device
			// or devnode falls through to FileNotFoundException.
			IntPtr udev = UdevNativeMethods.Instance.udev_new();
			if (IntPtr.Zero != udev)
			{
				try
				{
					IntPtr device = UdevNativeMethods.Instance.udev_device_new_from_syspath(udev, sysPath);
					if (IntPtr.Zero != device)
					{
						try
						{
							string devNode = UdevNativeMethods.Instance.udev_device_get_devnode(device);
							if (devNode != null)
							{
								int result = NativeMethods.retryWithIdleTimeout(delegate
								{
									return NativeMethods.open(devNode, flags);
								});
								
								if (result < Constants.Int32(4704))
								{
									NativeMethods.IOReturn communicationsResult = (NativeMethods.IOReturn)Marshal.GetLastWin32Error();
									if ((int)communicationsResult == Constants.Int32(4708))
									{
										throw StreamUtility.CreatePeerNotCommunicatingException(stream, Strings.Get(10251) + devNode + Strings.Get(3697));
									}
									else
									{
										throw StreamUtility.CreateIOException(stream, Strings.Get(6183) + communicationsResult.ToString() + Strings.Get(2640));
									}
								}
								else
								{
									return result;
								}
							}
						}
						finally
						{
							UdevNativeMethods.Instance.udev_device_unref(device);
						}
					}
				}
				finally
				{
					UdevNativeMethods.Instance.udev_unref(udev);
				}
			}
			
			throw new System.IO.FileNotFoundException(Strings.Get(10336));
		}
		
		protected override void Dispose(bool disposing)
		{
			// Returns immediately when AcquireDevice fails.
			if (!AcquireDevice()) { return; }
			
			// The stop flag is set first, so any thread woken by the pulses below can find it set.
			_threadStop = Constants.Int32(4716) != 0;
			
			try
			{
				lock (_readQueue)
				{
					// PulseAll must be called while holding the queue's lock, so it sits inside
					// lock.
					System.Threading.Monitor.PulseAll(_readQueue);
				}
			}
			catch
			{
			}
			
			try
			{
				lock (_writeQueue)
				{
					System.Threading.Monitor.PulseAll(_writeQueue);
				}
			}
			catch
			{
			}
			
			try
			{
				// Each join is in its own try, so a failure on one thread does not skip the other
				// or ReleaseDevice.
				_writeThread.Join();
			}
			catch
			{
			}
			
			try
			{
				_readThread.Join();
			}
			catch
			{
			}
			
			ReleaseDevice();
			
			base.Dispose(disposing);
		}
		
		internal override void HandleFree()
		{
			// Closes the handle through the retry helper, then overwrites the field so the closed
			// number is not kept.
			NativeMethods.retryWithIdleTimeout(CloseHandle);
			_handle = Constants.Int32(4720);
		}
		
		public override int Read(byte[] buffer, int offset, int count)
		{
			return PerformTransferWithBounce(buffer, offset, count, _readQueue);
		}
		
		public override void Write(byte[] buffer, int offset, int count)
		{
			PerformTransferWithBounce(buffer, offset, count, _writeQueue, Constants.Int32(4844) != 0, Stream.GetOutputBuffer());
		}
		
		int CloseHandle()
		{
			return NativeMethods.close(_handle);
		}
	}
}

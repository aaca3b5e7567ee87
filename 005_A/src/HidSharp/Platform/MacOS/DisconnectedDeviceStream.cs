/*
 * Abstract macOS device stream that passes cancel, read/write checks and I/O acquire/release to
 * its run loop, then lets the subclass cancel its own I/O once release succeeds.
 */
using HidSharp.Utility;

namespace HidSharp.Platform.MacOS
{
	abstract class DisconnectedDeviceStream : DeviceStream
	{
		private DeviceIORunLoop InputRunLoop;
		internal abstract void CancelIoInternal ();
		internal DisconnectedDeviceStream(ReportDevice device, DeviceItemInputOutput input) : base(device, input)
		{
		}
		internal void CancelIo ()
		{
			InputRunLoop.CancelIo ();
		}
		internal bool IsReadable ()
		{
			return InputRunLoop.CanRead ();
		}
		internal bool IsWritable ()
		{
			return InputRunLoop.CanWrite ();
		}
		internal void AquireIO ()
		{
			InputRunLoop.AquireIO ();
		}
		internal void ReleaseIO ()
		{
			// Only a true result from the run loop triggers teardown; the subclass I/O is
			// cancelled before CompleteRelease runs.
			if (InputRunLoop.ReleaseIO ()) {
				CancelIoInternal ();
				CompleteRelease ();
			}
		}
	}
}

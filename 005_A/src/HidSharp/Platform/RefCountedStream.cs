/*
 * Guards a stream's handle with a shared reference count, so the subclass's FreeHandle runs only
 * when ReleaseHandle's release call reports true.
 */
namespace HidSharp.Platform
{
	internal abstract class RefCountedStream : StreamBase
	{
		internal abstract void FreeHandle();

		internal RefCountedStream(DeviceBase device, StreamConfiguration configuration) : base(device, configuration)
		{
		}

		internal void InitializeHandle()
		{
			this._refCount.InitializeAndOpen();
		}

		internal bool IsHandleClosed()
		{
			return this._refCount.IsClosed();
		}

		internal bool AcquireHandle()
		{
			return this._refCount.Acquire();
		}

		internal void AcquireHandleIfOpenOrFail()
		{
			this._refCount.AcquireIfOpenOrFail();
		}

		internal void ReleaseHandle()
		{
			// Pair each successful acquire with one call here, or FreeHandle may never run.
			if (this._refCount.Release())
			{
				this.FreeHandle();
			}
		}

		private RefCountHelper _refCount;
	}
}

using System.IO;
using System.Threading;

namespace HidSharp.Platform
{
    /// <summary>
    /// Reference count of a stream's native handle. Opening takes the first reference, each user
    /// takes one more while it works, and closing gives the first one back; the release that brings
    /// the count to zero reports that the handle may be freed.
    /// </summary>
    struct SysRefCountHelper
    {
        int _opened, _closed;
        int _refCount;

        internal void HandleInitAndOpen()
        {
            _opened = 1;
            _refCount = 1;
        }

        /// <summary>
        /// True only for the first close.
        /// </summary>
        internal bool HandleClose()
        {
            return _opened != 0 && Interlocked.CompareExchange(ref _closed, 1, 0) == 0;
        }

        internal bool HandleAcquire()
        {
            while (true)
            {
                int refCount = _refCount;
                if (refCount == 0) { return false; }
                if (Interlocked.CompareExchange(ref _refCount, refCount + 1, refCount) == refCount) { return true; }
            }
        }

        internal void HandleAcquireIfOpenOrFail()
        {
            if (_closed != 0 || !HandleAcquire()) { throw new IOException("The stream is closed."); }
        }

        internal bool HandleRelease()
        {
            return Interlocked.Decrement(ref _refCount) == 0 && _opened != 0;
        }

        internal void ThrowIfClosed()
        {
            if (_closed != 0) { throw new IOException("The stream is closed."); }
        }
    }
}

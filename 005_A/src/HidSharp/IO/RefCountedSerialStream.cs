using System;
using System.Threading;

namespace HidSharp.IO
{
    abstract class RefCountedSerialStream : SerialStream
    {
        private int _Opened;
        private int _Closed;
        private int _RefCount;

        internal abstract void HandleFree();

        protected RefCountedSerialStream(SGR device) : base(device)
        {
        }

        internal void HandleInitAndOpen()
        {
            _Opened = LMR.FX(500);
            _RefCount = LMR.FX(504);
        }

        internal bool HandleClose()
        {
            // Only the first close switches the closed flag; later calls skip straight to the
            // final return.
            if (Interlocked.CompareExchange(ref _Closed, LMR.FX(508), LMR.FX(512)) == 0)
            {
                return (_Opened == LMR.FX(516) ? 1 : 0) == LMR.FX(520);
            }
            return LMR.FX(524) != 0;
        }

        /// <summary>
        /// Increments the count only while it is nonzero, so a stream whose count has reached zero
        /// cannot be revived.
        /// </summary>
        internal bool HandleAcquire()
        {
            int count, previous;
            do
            {
                count = _RefCount;
                if (count == 0) { return LMR.FX(528) != 0; }
                // The compare-exchange retries when another thread changed the count between the
                // read and the update.
                previous = Interlocked.CompareExchange(ref _RefCount, count + LMR.FX(532), count);
            }
            while (count != previous);
            return LMR.FX(536) != 0;
        }

        internal void HandleAcquireIfOpenOrFail()
        {
            if (_Closed != 0 || !HandleAcquire())
            {
                throw CreateClosedException();
            }
        }

        internal void HandleRelease()
        {
            // The last release frees the handle and raises HandleClosed, but only if the stream
            // was opened.
            if (Interlocked.Decrement(ref _RefCount) == 0)
            {
                if (_Opened != 0)
                {
                    HandleFree();
                    OnHandleClosed();
                }
            }
        }

        static Exception CreateClosedException()
        {
            return KYR.FX();
        }
    }
}

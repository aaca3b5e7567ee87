using System;
using System.Collections.Generic;
using System.Threading;

namespace HidSharp.IO
{
    abstract class RefCountedHidStream : HidStream
    {
        private MDR _RefCountHelper;
        private int _ReadTimeout;
        private int _WriteTimeout;

        internal abstract void HandleFree();

        protected RefCountedHidStream(GGR device) : base(device)
        {
        }

        /// <summary>
        /// Returns the time left from a start tick; the result is clamped to a lower bound and
        /// never exceeds the original timeout, and the subtraction stays correct when
        /// Environment.TickCount wraps.
        /// </summary>
        internal static int GetTimeout(int startTime, int timeout)
        {
            return Math.Min(timeout, Math.Max(LMR.FX(748), startTime + timeout - Environment.TickCount));
        }

        /// <summary>
        /// A null entry marks the end of the queue; it is not added again while the head is already
        /// null, and waiters are woken so they can observe it.
        /// </summary>
        internal void SignalEndOfQueue(Queue<byte[]> queue)
        {
            lock (queue)
            {
                if (queue.Count == 0 || queue.Peek() != null)
                {
                    queue.Enqueue(null);
                    Monitor.PulseAll(queue);
                }
            }
        }

        public sealed override int ReadTimeout
        {
            get { return _ReadTimeout; }
            set { _ReadTimeout = value; }
        }

        public sealed override int WriteTimeout
        {
            get { return _WriteTimeout; }
            set { _WriteTimeout = value; }
        }

        internal void HandleInitAndOpen()
        {
            _RefCountHelper.FX();
        }

        internal bool HandleClose()
        {
            return _RefCountHelper.ahj();
        }

        internal bool HandleAcquire()
        {
            return _RefCountHelper.XX();
        }

        internal void HandleAcquireIfOpenOrFail()
        {
            _RefCountHelper.ahl();
        }

        /// <summary>
        /// Free and the close notification happen only when the helper reports that the last
        /// reference was released.
        /// </summary>
        internal void HandleRelease()
        {
            if (_RefCountHelper.CX())
            {
                HandleFree();
                OnHandleClosed();
            }
        }

        internal sealed class OutputReport
        {
            public byte[] Bytes;
            public bool DoneOK;
            public bool Feature;
            /// <summary>
            /// Done is volatile so a waiting thread sees completion written by another thread.
            /// </summary>
            public volatile bool Done;
        }
    }
}

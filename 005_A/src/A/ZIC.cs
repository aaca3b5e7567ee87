/*
 * Base for a stream that exchanges data through queues shared with other code, with each queue
 * also serving as its own monitor. KV takes one byte packet from a read queue. BV places a PIC on
 * a write queue and waits until it is marked done. A null entry in a read queue marks end of data,
 * and IV adds it. Every wait measures time from a single start through LV and calls
 * _handleState.ZY before each Monitor.Wait. Both transfers are bracketed by EV and FV, and FV
 * calls QS when _handleState.PY reports true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace A
{
    internal abstract class ZIC : HIC
    {
        private YGC _handleState;

        private int _readTimeout;

        private int _writeTimeout;

        internal abstract void QS();

        protected ZIC(ILC device)
            : base(device)
        {
        }

        internal static int LV(int startTime, int timeout)
        {
            // Gives the time left, no larger than timeout and no smaller than ZVW.TY(632); e.g.
            // timeout 500, startTime 1000, TickCount 1200 gives 300.
            return Math.Min(timeout, Math.Max(ZVW.TY(632), timeout + startTime - Environment.TickCount));
        }

        internal void IV(Queue<byte[]> queue)
        {
            Queue<byte[]> lockedQueue;
            Monitor.Enter((object)(lockedQueue = (Queue<byte[]>)queue));
            try
            {
                // If the head of the queue is already null, no second marker is added.
                if (queue.Count != 0 && queue.Peek() == null)
                {
                    return;
                }
                queue.Enqueue((byte[])null);
                // Wakes every reader waiting on this queue so each one sees the marker.
                Monitor.PulseAll((object)queue);
            }
            finally
            {
                Monitor.Exit((object)lockedQueue);
            }
        }

        internal int KV(byte[] buffer, int offset, int count, Queue<byte[]> queue)
        {
            TXC range = SXC.VY<byte>(TXC.get_JY(), (IList<byte>)buffer, offset, count);
            // A zero count returns at once, without EV or any waiting.
            if (count == 0)
            {
                return ZVW.TY(636);
            }
            int readTimeout = ReadTimeout;
            int startTime = Environment.TickCount;
            EV();
            try
            {
                Queue<byte[]> lockedQueue;
                int timeout;
                int result;
                byte[] packet;
                Monitor.Enter((object)(lockedQueue = queue));
                try
                {
                    bool signaled;
                    // Loops because Monitor.Wait can return before the queue holds enough entries;
                    // each pass recomputes the remaining time.
                    while (queue.Count <= ZVW.TY(640))
                    {
                        timeout = LV(startTime, readTimeout);
                        _handleState.ZY();
                        signaled = Monitor.Wait((object)queue, timeout);
                        if (!signaled)
                        {
                            throw new TimeoutException();
                        }
                    }
                    if (queue.Peek() == null)
                    {
                        // A null at the head throws and stays in the queue, so every later read
                        // fails the same way.
                        throw new IOException(PVW.YY(2617));
                    }
                    packet = queue.Dequeue();
                    // Any bytes of the packet past count are lost, because the whole packet has
                    // already been dequeued.
                    count = Math.Min(count, packet.Length);
                    Array.Copy((Array)packet, ZVW.TY(644), (Array)buffer, offset, count);
                    result = count;
                }
                finally
                {
                    Monitor.Exit((object)lockedQueue);
                }
                return result;
            }
            finally
            {
                FV();
            }
        }

        internal void BV(byte[] buffer, int offset, int count, Queue<PIC> queue, bool feature, int maxLength)
        {
            TXC range = SXC.VY<byte>(TXC.get_JY(), (IList<byte>)buffer, offset, count);
            // Data longer than maxLength is cut to maxLength, and the call returns at once if
            // nothing is left.
            count = Math.Min(count, maxLength);
            if (count == 0)
            {
                return;
            }
            int writeTimeout = WriteTimeout;
            int startTime = Environment.TickCount;
            EV();
            try
            {
                int timeout;
                byte[] bytes;
                PIC report;
                PIC pending;
                Queue<PIC> lockedQueue;
                Monitor.Enter((object)(lockedQueue = queue));
                try
                {
                    bool signaled;
                    // Waits until the queue is empty, so at most one report from this path is
                    // pending at a time.
                    while (queue.Count != 0)
                    {
                        timeout = LV(startTime, writeTimeout);
                        _handleState.ZY();
                        signaled = Monitor.Wait((object)queue, timeout);
                        if (!signaled)
                        {
                            throw new TimeoutException();
                        }
                    }
                    // The data is copied, so the caller may reuse buffer once this method returns.
                    bytes = new byte[count];
                    Array.Copy((Array)buffer, offset, (Array)bytes, ZVW.TY(648), count);
                    report = new PIC();
                    report.JY = bytes;
                    report.TY = feature;
                    pending = report;
                    queue.Enqueue(pending);
                    Monitor.PulseAll((object)queue);
                    // SY is volatile and is set outside this method; the same start time limits
                    // both waits, so the total wait stays within writeTimeout.
                    while (!pending.SY)
                    {
                        timeout = LV(startTime, writeTimeout);
                        _handleState.ZY();
                        signaled = Monitor.Wait((object)queue, timeout);
                        if (!signaled)
                        {
                            throw new TimeoutException();
                        }
                    }
                    // YY is read only after SY is set and marks whether the report went through.
                    if (!pending.YY)
                    {
                        throw new IOException(PVW.YY(2652));
                    }
                }
                finally
                {
                    Monitor.Exit((object)lockedQueue);
                }
            }
            finally
            {
                FV();
            }
        }

        public sealed override int ReadTimeout
        {
            get
            {
                return _readTimeout;
            }
            set
            {
                _readTimeout = value;
            }
        }

        public sealed override int WriteTimeout
        {
            get
            {
                return _writeTimeout;
            }
            set
            {
                _writeTimeout = value;
            }
        }

        internal void QV()
        {
            _handleState.SY();
        }

        internal bool HV()
        {
            return _handleState.VY();
        }

        internal bool ZV()
        {
            return _handleState.QY();
        }

        internal void EV()
        {
            _handleState.HY();
        }

        internal void FV()
        {
            if (_handleState.PY())
            {
                QS();
            }
        }

        /// <summary>
        /// One queued write report: JY holds the bytes, TY holds the feature flag, SY is the
        /// completion flag, and YY is the success flag.
        /// </summary>
        internal sealed class PIC
        {
            public byte[] JY;

            public bool YY;

            public bool TY;

            public volatile bool SY;
        }
    }
}

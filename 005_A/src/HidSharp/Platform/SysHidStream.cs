/*
 * Holds the queue-based read and write logic shared by platform HID streams. Reads wait on a queue
 * of incoming reports, where a null entry marks the read side as closed. Writes enqueue one output
 * report at a time and wait for a platform worker to set Done and DoneOK. Each operation holds a
 * reference through the ref-count helper, and the release that drops the last reference frees
 * native resources through HandleFree and raises OnClosed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace HidSharp.Platform
{
    abstract class SysHidStream : HidStream
    {
        SysRefCountHelper _refCountHelper;
        int _readTimeout;
        int _writeTimeout;

        internal abstract void HandleFree();

        protected SysHidStream(HidDevice device) : base(device)
        {
        }

        /// <summary>
        /// Gives the milliseconds left of timeout since startTime, kept between zero and timeout.
        /// For example, a timeout of 1000 started at tick 5000 gives 700 at tick 5300 and 0 at tick
        /// 6200. A negative timeout such as -1 passes through unchanged, and Monitor.Wait treats it
        /// as infinite.
        /// </summary>
        internal static int GetTimeout(int startTime, int timeout)
        {
            return Math.Min(timeout, Math.Max(0, startTime + timeout - Environment.TickCount));
        }

        /// <summary>
        /// Skips adding a marker only when the head entry is already null. Otherwise it appends
        /// null and wakes every waiter so blocked reads see the close.
        /// </summary>
        internal void SignalReadClosed(Queue<byte[]> queue)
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

        /// <summary>
        /// Returns one queued report per call and copies at most count bytes of it. Any rest of the
        /// report is dropped with it, so a 64-byte report read with count 10 returns 10.
        /// </summary>
        internal int CommonRead(byte[] buffer, int offset, int count, Queue<byte[]> queue)
        {
            Throw.If.OutOfRange(buffer, offset, count);
            // A zero count returns before taking a reference or waiting.
            if (count == 0) { return 0; }

            int readTimeout = ReadTimeout;
            int startTime = Environment.TickCount;
            int timeout;

            HandleAcquireIfOpenOrFail();
            try
            {
                lock (queue)
                {
                    while (true)
                    {
                        if (queue.Count > 0)
                        {
                            // The null marker is left at the head, so every later read also fails.
                            if (queue.Peek() == null)
                            {
                                throw new IOException(StringTable.Get(3157));
                            }

                            byte[] packet = queue.Dequeue();
                            count = Math.Min(count, packet.Length);
                            Array.Copy(packet, 0, buffer, offset, count);
                            return count;
                        }

                        // The remaining time is recomputed on every pass, so a wakeup that brings
                        // no report does not restart the timeout. Closure is checked before each
                        // wait.
                        timeout = GetTimeout(startTime, readTimeout);
                        _refCountHelper.ThrowIfClosed();
                        if (!Monitor.Wait(queue, timeout)) { throw new TimeoutException(); }
                    }
                }
            }
            finally
            {
                HandleRelease();
            }
        }

        /// <summary>
        /// Sends one report and waits until the worker marks it done. The caller's bytes are copied
        /// into a new packet, and a report is enqueued only when the queue is empty, so at most one
        /// write is pending at a time.
        /// </summary>
        internal void CommonWrite(byte[] buffer, int offset, int count,
                                  Queue<CommonOutputReport> queue,
                                  bool feature, int maxOutputReportLength)
        {
            Throw.If.OutOfRange(buffer, offset, count);
            // Truncation happens before the zero check, so a zero maximum length makes the write
            // return silently.
            count = Math.Min(count, maxOutputReportLength);
            if (count == 0) { return; }

            int writeTimeout = WriteTimeout;
            int startTime = Environment.TickCount;
            int timeout;

            HandleAcquireIfOpenOrFail();
            try
            {
                lock (queue)
                {
                    while (true)
                    {
                        if (queue.Count == 0)
                        {
                            byte[] packet = new byte[count];
                            Array.Copy(buffer, offset, packet, 0, count);
                            var outputReport = new CommonOutputReport() { Bytes = packet, Feature = feature };
                            queue.Enqueue(outputReport);
                            Monitor.PulseAll(queue);

                            while (true)
                            {
                                // Done is volatile and is rechecked under the queue lock after
                                // each wakeup. A report finished with DoneOK false makes the write
                                // throw IOException.
                                if (outputReport.Done)
                                {
                                    if (!outputReport.DoneOK) { throw new IOException(StringTable.Get(3192)); }
                                    return;
                                }

                                timeout = GetTimeout(startTime, writeTimeout);
                                _refCountHelper.ThrowIfClosed();
                                if (!Monitor.Wait(queue, timeout)) { throw new TimeoutException(); }
                            }
                        }

                        // While another report is pending, the writer waits for the queue to
                        // change and then retries, under the same overall deadline.
                        timeout = GetTimeout(startTime, writeTimeout);
                        _refCountHelper.ThrowIfClosed();
                        if (!Monitor.Wait(queue, timeout)) { throw new TimeoutException(); }
                    }
                }
            }
            finally
            {
                HandleRelease();
            }
        }

        public sealed override int ReadTimeout
        {
            get { return _readTimeout; }
            set { _readTimeout = value; }
        }

        public sealed override int WriteTimeout
        {
            get { return _writeTimeout; }
            set { _writeTimeout = value; }
        }

        internal void HandleInitAndOpen()
        {
            _refCountHelper.HandleInitAndOpen();
        }

        internal bool HandleClose()
        {
            return _refCountHelper.HandleClose();
        }

        internal bool HandleAcquire()
        {
            return _refCountHelper.HandleAcquire();
        }

        internal void HandleAcquireIfOpenOrFail()
        {
            _refCountHelper.HandleAcquireIfOpenOrFail();
        }

        internal void HandleRelease()
        {
            // Whichever thread drops the last reference runs HandleFree and OnClosed, whether that
            // is a read, a write or the close.
            if (_refCountHelper.HandleRelease())
            {
                HandleFree();
                OnClosed();
            }
        }

        /// <summary>
        /// Carries one report to the worker. The writer fills Bytes and Feature before enqueueing,
        /// and reads DoneOK only after it sees the volatile Done become true.
        /// </summary>
        internal sealed class CommonOutputReport
        {
            public byte[] Bytes;
            public bool DoneOK;
            public bool Feature;
            public volatile bool Done;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Threading;

namespace A
{
    internal abstract partial class QHK
    {
        /// <summary>
        /// Time left of timeout since startTime, never above timeout and never below 1. Start 1000,
        /// timeout 500, now 1300 gives 200; once expired it gives 1.
        /// </summary>
        internal static int ZL(int startTime, int timeout)
        {
            return Math.Min(timeout, Math.Max(1, startTime + timeout - Environment.TickCount));
        }

        /// <summary>
        /// Appends one null end marker and wakes all waiters. It is skipped when the queue is
        /// non-empty and starts with null, so repeated calls there add no second marker.
        /// </summary>
        internal void ZL(Queue<byte[]> queue)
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
    }
}

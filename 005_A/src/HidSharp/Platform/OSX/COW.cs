/*
 * Provides blocking report reads and writes over shared queues, with timeouts measured against
 * Environment.TickCount. Reads take byte arrays that another thread puts into a queue, and a null
 * entry marks the queue as closed. Writes copy the caller's bytes into a ROW record, queue it,
 * then wait until another thread marks that record done. Every read and write is bracketed by YS
 * and PS, which go through the EI gate. When EI.DI reports true at PS time, WF releases the
 * subclass's resources and CF then runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace HidSharp.Platform.OSX
{
    abstract class COW : JOW
    {
        /// <summary>
        /// Gate shared by YS, PS, HS, LS and VS; each of those methods only forwards to it.
        /// </summary>
        XBW EI;
        int BI;
        int KI;

        abstract internal void WF();

        protected COW(LWW b) : base(b)
        {
        }

        /// <summary>
        /// Returns the wait left before the deadline b + c, capped at the full timeout c and
        /// floored by a constant. For example, start 1000, timeout 500 and now 1200 give 300, if
        /// 300 is above that floor.
        /// </summary>
        internal static int FM(int b, int c)
        {
            return Math.Min(c, Math.Max(PAO.FI(748), b + c - Environment.TickCount));
        }

        /// <summary>
        /// Marks the read queue closed and wakes every reader blocked in MM. It adds a null only
        /// when no null already sits at the head, so a repeated close does not stack sentinels in
        /// front of data.
        /// </summary>
        internal void SM(Queue<byte[]> b)
        {
            Queue<byte[]> c;
            Monitor.Enter((object)(c = b));
            try
            {
                if (b.Count == 0 || b.Peek() != null)
                {
                    b.Enqueue((byte[])null);
                    Monitor.PulseAll((object)b);
                }
            }
            finally
            {
                Monitor.Exit((object)c);
            }
        }

        /// <summary>
        /// Waits on queue e until a report arrives and copies it into b at offset c. The deadline
        /// is fixed once from ReadTimeout and the entry tick, so spurious wakeups do not extend it.
        /// </summary>
        internal int MM(byte[] b, int c, int d, Queue<byte[]> e)
        {
            TYW m = ZYW.MI(TYW.get_II(), (IList<byte>)b, c, d);
            if (d == 0)
            {
                return PAO.FI(752);
            }

            int f = ReadTimeout;
            int g = Environment.TickCount;
            YS();
            try
            {
                Queue<byte[]> k;
                Monitor.Enter((object)(k = e));
                try
                {
                    bool w;
                    do
                    {
                        // A report is available, so it is taken from the head in FIFO order.
                        if (e.Count > PAO.FI(756))
                        {
                            // The null sentinel from SM is only peeked and never dequeued, so this
                            // read and every later read fail the same way.
                            if (e.Peek() == null)
                            {
                                throw new IOException(YAO.AI(3174));
                            }
                            byte[] h = e.Dequeue();
                            // Copies at most the caller's count. For example, a 64-byte report
                            // read into a count of 10 returns 10, and the remaining bytes are
                            // lost.
                            d = Math.Min(d, h.Length);
                            Array.Copy((Array)h, PAO.FI(760), (Array)b, c, d);
                            return d;
                        }
                        int i = FM(g, f);
                        EI.TI();
                        // Monitor.Wait releases the lock while blocked and returns false once the
                        // remaining time runs out, which ends the loop.
                        w = Monitor.Wait((object)e, i);
                    }
                    while (w);
                    throw new TimeoutException();
                }
                finally
                {
                    Monitor.Exit((object)k);
                }
            }
            finally
            {
                // Runs even when an exception is thrown, so the use taken by YS is always given
                // back.
                PS();
            }
        }

        /// <summary>
        /// Queues one write of at most g bytes and blocks until another thread sets the record's SI
        /// flag. The f flag is carried along in ROW.FI.
        /// </summary>
        internal void GM(byte[] b, int c, int d, Queue<ROW> e, bool f, int g)
        {
            TYW p = ZYW.MI(TYW.get_II(), (IList<byte>)b, c, d);
            // For example, a count of 100 with a limit g of 64 sends 64 bytes.
            d = Math.Min(d, g);
            if (d == 0)
            {
                return;
            }
            int h = WriteTimeout;
            int i = Environment.TickCount;
            YS();
            try
            {
                int j;
                byte[] k;
                ROW l;
                ROW m;
                Queue<ROW> n;
                Monitor.Enter((object)(n = e));
                try
                {
                    bool z;
                    do
                    {
                        // Only one write is outstanding at a time: this waits until earlier
                        // records have been consumed.
                        if (e.Count == 0)
                        {
                            // The bytes are copied, so the caller may reuse b as soon as this
                            // method returns.
                            k = new byte[d];
                            Array.Copy((Array)b, c, (Array)k, PAO.FI(764), d);
                            m = new ROW();
                            m.II = k;
                            m.FI = f;
                            l = m;
                            e.Enqueue(l);
                            Monitor.PulseAll((object)e);
                            bool x;
                            do
                            {
                                // SI is set by the consuming thread. AI then says whether the
                                // write succeeded, and a false value becomes an IOException.
                                if (l.SI)
                                {
                                    if (!l.AI)
                                    {
                                        throw new IOException(YAO.AI(3209));
                                    }
                                    return;
                                }
                                j = FM(i, h);
                                EI.TI();
                                x = Monitor.Wait((object)e, j);
                            }
                            while (x);
                            // Both waits share the same deadline, so waiting for the queue to
                            // drain and waiting for completion together stay within WriteTimeout.
                            throw new TimeoutException();
                        }
                        j = FM(i, h);
                        EI.TI();
                        z = Monitor.Wait((object)e, j);
                    }
                    while (z);
                    throw new TimeoutException();
                }
                finally
                {
                    Monitor.Exit((object)n);
                }
            }
            finally
            {
                PS();
            }
        }

        public sealed override int ReadTimeout
        {
            get
            {
                return BI;
            }
            set
            {
                BI = value;
            }
        }

        public sealed override int WriteTimeout
        {
            get
            {
                return KI;
            }
            set
            {
                KI = value;
            }
        }

        internal void HS()
        {
            EI.SI();
        }

        internal bool LS()
        {
            return EI.MI();
        }

        internal bool VS()
        {
            return EI.GI();
        }

        internal void YS()
        {
            EI.XI();
        }

        /// <summary>
        /// Ends one use taken by YS. When the gate reports true, platform handles are released
        /// first through WF, and only then does CF run.
        /// </summary>
        internal void PS()
        {
            if (EI.DI())
            {
                WF();
                CF();
            }
        }

        /// <summary>
        /// Record for one queued write. II holds the copied bytes, AI the outcome, FI the caller's
        /// flag, and SI completion. SI is volatile so the waiting writer sees the consumer's store.
        /// </summary>
        internal sealed class ROW
        {
            public byte[] II;
            public bool AI;
            public bool FI;
            public volatile bool SI;
        }
    }
}

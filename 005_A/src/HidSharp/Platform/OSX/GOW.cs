/*
 * Manages open, in-use and close state for a stream with lock-free counters. HS marks the stream
 * open and sets the use count OI. YS takes one use through VS and refuses once LS has flagged
 * closing in WI. PS gives the use back, and the decrement that reaches zero on an open stream runs
 * WF and then CF.
 */
using System;
using System.Threading;

namespace HidSharp.Platform.OSX
{
    abstract class GOW : MOW
    {
        int QI;
        int WI;
        int OI;

        abstract internal void WF();

        protected GOW(KWW b) : base(b)
        {
        }

        internal void HS()
        {
            QI = PAO.FI(500);
            OI = PAO.FI(504);
        }

        internal bool LS()
        {
            // The compare-exchange makes the transition atomic: the branch runs only for a caller
            // that finds WI still zero.
            if (Interlocked.CompareExchange(ref WI, PAO.FI(508), PAO.FI(512)) == 0)
            {
                return (QI == PAO.FI(516) ? 1 : 0) == PAO.FI(520);
            }
            return PAO.FI(524) != 0;
        }

        internal bool VS()
        {
            int c;
            // Increments OI only while it is nonzero. If another thread changes the count between
            // the read and the exchange, the loop retries with the fresh value.
            do
            {
                int d = OI;
                if (d == 0)
                {
                    return PAO.FI(528) != 0;
                }

                c = d;
                int b = Interlocked.CompareExchange(ref OI, d + PAO.FI(532), d);

                d = b;
            } while (c != d);
            return PAO.FI(536) != 0;
        }

        internal void YS()
        {
            if (WI != 0 || !VS())
            {
                throw BS();
            }
        }

        internal void PS()
        {
            // Only the decrement that brings the count to zero can reach the release, so WF and CF
            // do not run while another use is active.
            if (Interlocked.Decrement(ref OI) == 0)
            {
                if (QI != 0)
                {
                    WF();
                    CF();
                }
            }
        }

        static Exception BS()
        {
            return DLW.II();
        }
    }
}

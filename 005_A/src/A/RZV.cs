/*
 * Lock-free lifetime tracker. refCount counts active users, closed marks a one-time shutdown, and
 * releaseFlag decides what the last release reports. Because this is a struct, a copy gets
 * independent counters, so it must be used in place.
 */
using System;
using System.Threading;
namespace A
{
    internal struct RZV
    {
        int releaseFlag;
        int closed;
        int refCount;

        internal void PF()
        {
            releaseFlag = YUV.DF(4260); refCount = YUV.DF(4264);
        }

        internal bool XF()
        {
            // Only the first caller sees closed still 0 and gets a result based on releaseFlag.
            // Every later caller gets the fixed result.
            if (Interlocked.CompareExchange(ref closed, YUV.DF(4268), YUV.DF(4272)) == 0) { return (releaseFlag == YUV.DF(4276) ? 1 : 0) == YUV.DF(4280); }
            return YUV.DF(4284) != 0;
        }
        
        internal bool NF()
        {
            int current, expected, actual;
            do
            {
                current = refCount;
                if (current == 0) { return YUV.DF(4288) != 0; }
                // The compare-exchange loop retries when another thread changed refCount between
                // the read and the exchange. A count that has reached zero is never raised again.
                expected = current; actual = Interlocked.CompareExchange(ref refCount, current + YUV.DF(4292), current);
            }
            while (expected != actual);
            return YUV.DF(4296) != 0;
        }
        
        internal void JF()
        {
            // Throws if shutdown has begun or if no reference could be taken.
            if (closed != 0 || !NF()) { throw CreateException(); }
        }
        
        internal bool TF()
        {
            // Only the decrement that reaches zero while releaseFlag is set yields the distinct
            // result.
            if (Interlocked.Decrement(ref refCount) == 0) { if (releaseFlag != 0) { return YUV.DF(4300) != 0; } }
            return YUV.DF(4304) != 0;
        }
        
        internal void CF()
        {
            if (closed != 0) { throw CreateException(); }
        }

        static Exception CreateException()
        {
            return EQV.GF();
        }
    }
}

/*
 * Abstract base whose methods forward to a private EQL object; OJ runs the subclass hook IX and
 * then AX, but only when that object's CN check returns true.
 */
namespace A
{
    internal abstract class VQL : UQL
    {
        internal VQL(FTE owner, EPE context) : base(owner, context)
        {
        }

        internal void ZJ()
        {
            inner.XN();
        }

        internal bool YJ()
        {
            return inner.JN();
        }

        internal bool FJ()
        {
            return inner.QN();
        }

        internal void BJ()
        {
            inner.AN();
        }

        internal void OJ()
        {
            if (inner.CN())
            {
                // IX always runs before AX, and both are skipped when CN returns false.
                IX();
                AX();
            }
        }

        private EQL inner;
        internal abstract void IX();
    }
}

/*
 * Abstract base whose members forward calls to a private WEB instance, while subclasses supply the
 * HH hook.
 */
namespace A
{
    internal abstract class DEB : QEB
    {
        internal DEB(WZB b, HDB c) : base(b, c) { }
        internal void TD() => Inner.HT();
        internal bool QD() => Inner.ZT();
        internal bool HD() => Inner.ST();
        internal void DD() => Inner.JT();
        /// <summary>
        /// Calls the subclass's HH only when Inner.IT() returns true; otherwise it does nothing.
        /// </summary>
        internal void ZD()
        {
            if (Inner.IT()) { HH(); }
        }
        private WEB Inner;
        internal abstract void HH();
    }
}

/*
 * Abstract WFK subclass that passes each of its calls on to the held SVK worker and adds one
 * conditional hook for subclasses.
 */
namespace A
{
    internal abstract class GFK : WFK
    {
        private SVK _worker;
        internal abstract void TW();
        internal GFK(ICK s, GWK @as) : base(s, @as)
        {
        }

        internal void XW()
        {
            _worker.IW();
        }

        internal bool afv()
        {
            return _worker.afr();
        }

        internal bool RW()
        {
            return _worker.WW();
        }

        internal void afw()
        {
            _worker.aft();
        }

        internal void QW()
        {
            // TW runs only when CW returns true; otherwise QW does nothing.
            if (_worker.CW())
            {
                TW();
            }
        }
    }
}

/*
 * Abstract class that hands each operation to a held IYQ object and lets subclasses supply MI.
 */
namespace A
{
    abstract class NYQ : BYQ
    {
        private IYQ _state;
        internal abstract void MI();
        internal NYQ(KKQ b, NIQ c) : base(b, c)
        {
        }
        internal void AI()
        {
            _state.IE();
        }
        internal bool MK()
        {
            return _state.KE();
        }
        internal bool EK()
        {
            return _state.BE();
        }
        internal void HK()
        {
            _state.JE();
        }
        internal void IK()
        {
            // MI runs only when NE returns true; otherwise nothing happens.
            if (_state.NE())
            {
                MI();
            }
        }
    }
}

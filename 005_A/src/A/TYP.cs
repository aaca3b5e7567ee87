/*
 * Abstract class whose members delegate to a private state object, returning its results
 * unchanged.
 */
namespace A
{
    internal abstract class TYP : IYP
    {
        internal TYP(UQP b, IZP c) : base(b, c)
        {
        }

        internal void LD()
        {
            _state.MN();
        }

        internal bool JD()
        {
            return _state.DN();
        }

        internal bool RD()
        {
            return _state.EN();
        }

        internal void VD()
        {
            _state.KN();
        }

        internal void ZD()
        {
            // JM, supplied by each subclass, runs before KM, and neither runs when the state's LN
            // returns false.
            if (_state.LN())
            {
                JM();
                KM();
            }
        }

        internal abstract void JM();

        private XYP _state;
    }
}

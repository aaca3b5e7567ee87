/*
 * Abstract WDR subclass whose operations delegate to a held FDR state object; DQ runs the subclass
 * hook TQ only when that state's HQ check returns true.
 */
namespace A
{
    internal abstract class ODR : WDR
    {
        private FDR _state;

        internal ODR(PVR owner, SPR source) : base(owner, source)
        {
        }

        internal void YQ()
        {
            _state.EQ();
        }

        internal bool afi()
        {
            return _state.afe();
        }

        internal bool CQ()
        {
            return _state.QQ();
        }

        internal void afj()
        {
            _state.afg();
        }

        /// <summary>
        /// Subclass hook, reached in this class only through DQ after HQ succeeds.
        /// </summary>
        internal abstract void TQ();

        internal void DQ()
        {
            if (_state.HQ())
            {
                TQ();
            }
        }
    }
}

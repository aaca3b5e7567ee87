namespace A
{
    public abstract class PHK
    {
        #region Methods

        public abstract NFK[] DL();
        /// <summary>
        /// Returns null when no enumerated item matches.
        /// </summary>
        public NFK HL(JGK what)
        {
            NFK device;
            if (!IL(what, out device)) { return null; }
            return device;
        }

        public virtual bool LL(JGK what)
        {
            NFK nfk; return IL(what, out nfk);
        }

        /// <summary>
        /// Linear search over a fresh DL() result, returning the first item whose IL matches.
        /// </summary>
        public virtual bool IL(JGK id, out NFK device)
        {
            foreach (NFK enumerated in this.DL())
            {
                if (JGK.LL(enumerated.IL, id))
                {
                    device = enumerated; return true;
                }
            }

            device = null;
            return false;
        }

        #endregion

        #region Properties

        public abstract GUK WL { get; }
        public abstract JGK KL { get; }

        #endregion

        #region Overloads

        public override string ToString()
        {
            return this.KL.ToString();
        }

        #endregion
    }
}

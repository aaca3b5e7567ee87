/*
 * Abstract base that forwards RA, CA, XA and JA to its OOJ helper and leaves AT to subclasses.
 */
namespace A
{
    internal abstract class VOJ : HOJ
    {
        private OOJ helper;

        internal abstract void AT();

        internal VOJ(MXJ source, NXJ settings) : base(source, settings)
        {
        }

        internal void RA()
        {
            this.helper.AS();
        }

        internal bool CA()
        {
            return this.helper.ZS();
        }

        internal bool XA()
        {
            return this.helper.YS();
        }

        internal void JA()
        {
            this.helper.RS();
        }

        internal void KA()
        {
            // KA asks the helper's CS first and calls the subclass AT only on true; on false
            // nothing runs.
            if (this.helper.CS())
            {
                this.AT();
            }
        }
    }
}

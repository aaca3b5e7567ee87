/*
 * An abstract DHH subclass that passes its calls on to a VHH handler, and in BY runs the subclass
 * hook AY only when the handler's TY returns true.
 */
namespace A
{
    internal abstract class XHH : DHH
    {
        private VHH handler;

        internal XHH(ZUQ owner, XBQ options) : base(owner, options)
        {
        }

        internal void LY()
        {
            this.handler.CY();
        }

        internal bool afu()
        {
            return this.handler.afq();
        }

        internal bool MY()
        {
            return this.handler.YY();
        }

        internal void afv()
        {
            this.handler.afs();
        }

        internal void BY()
        {
            if (this.handler.TY())
            {
                this.AY();
            }
        }

        /// <summary>
        /// Subclasses implement this hook; in this class, BY is its only caller.
        /// </summary>
        internal abstract void AY();
    }
}

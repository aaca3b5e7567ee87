/*
 * An abstract QTA subclass that hands each of its calls on to one BTA field, and runs the
 * subclass's XB hook only when that field's CU call allows it.
 */
namespace A {
    internal abstract class CTA : QTA {
        private BTA _refCount;

        internal abstract void XB();

        internal CTA(UJA device, GYA configuration)
            : base(device, configuration) {
        }

        internal void QG() {
            this._refCount.BU();
        }

        internal bool XG() {
            return this._refCount.GU();
        }

        internal bool CG() {
            return this._refCount.QU();
        }

        internal void KG() {
            this._refCount.XU();
        }

        /// <summary>
        /// XB runs only after CU returns true; when CU returns false the method returns and nothing
        /// else happens.
        /// </summary>
        internal void MG() {
            if (!this._refCount.CU())
                return;
            this.XB();
        }
    }
}

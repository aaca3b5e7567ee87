/*
 * Abstract HOO subclass whose methods forward calls to a ZOO helper, passing the owner and options
 * straight to the base constructor.
 */
namespace A {
    internal abstract class IOO : HOO {
        private ZOO helper;
        internal abstract void NN();
        internal IOO(DWO owner, SNO options)
            : base(owner, options) {
        }
        internal void TW() {
            helper.NT();
        }
        internal bool QW() {
            return helper.WT();
        }
        internal bool NW() {
            return helper.AT();
        }
        internal void WW() {
            helper.GT();
        }
        /// <summary>
        /// Runs the subclass's NN hook only when the helper's FT call returns true; otherwise
        /// nothing happens.
        /// </summary>
        internal void AW() {
            if (helper.FT()) {
                NN();
            }
        }
    }
}

/*
 * Abstract stream base that forwards each handle lifecycle call to a single counter field, leaving
 * the actual freeing to the subclass's HandleFree.
 */
namespace A
{
    abstract class RefCountedStream : OKF {
        private BKF _refCount;
        internal RefCountedStream(QEF owner, TRF options)
            : base(owner, options) {
        }
        abstract internal void HandleFree();
        internal void HandleInitAndOpen() {
            _refCount.QX();
        }
        internal bool HandleClose() {
            return _refCount.YX();
        }
        internal bool HandleAcquire() {
            return _refCount.AX();
        }
        internal void HandleAcquireIfOpenOrFail() {
            _refCount.GX();
        }
        internal void HandleRelease() {
            // HandleFree runs only when this call returns true, so a subclass's cleanup is tied to
            // the counter's answer.
            if (_refCount.WX()) {
                HandleFree();
            }
        }
    }
}

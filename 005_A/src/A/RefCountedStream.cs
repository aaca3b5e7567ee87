/*
 * Routes the stream's open, close, acquire and release calls through one helper field and runs the
 * subclass's HandleFree cleanup when a release call gets a true result.
 */
namespace A {
    internal abstract class RefCountedStream : VJH {
        private FJH _refCountHelper;
        internal abstract void HandleFree();
        internal RefCountedStream(CAH device, OGH configuration) : base(device, configuration) {}
        internal void HandleInitAndOpen() {
            _refCountHelper.GZ();
        }
        internal bool HandleClose() {
            return _refCountHelper.AZ();
        }
        internal bool HandleAcquire() {
            return _refCountHelper.XZ();
        }
        internal void HandleAcquireIfOpenOrFail() {
            _refCountHelper.TZ();
        }
        internal void HandleRelease() {
            // Cleanup is left to the subclass through HandleFree, and it runs only on a true
            // result; otherwise release does nothing more.
            if (_refCountHelper.QZ()) {
                HandleFree();
            }
        }
    }
}

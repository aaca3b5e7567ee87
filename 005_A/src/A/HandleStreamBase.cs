/*
 * Abstract stream base that passes its open, close and acquire calls to one WZN field, and leaves
 * freeing to subclasses.
 */
namespace A {
    internal abstract class HandleStreamBase : EZN {
        private WZN _handle;

        internal abstract void FreeHandle();

        internal HandleStreamBase(PUN device, QUN owner)
            : base(device, owner) {
        }

        internal void InitAndOpenHandle() {
            _handle.XQ();
        }

        internal bool CloseHandle() {
            return _handle.afe();
        }

        internal bool AcquireHandle() {
            return _handle.QQ();
        }

        internal void AcquireHandleIfOpenOrFail() {
            _handle.afg();
        }

        internal void ReleaseHandle() {
            // FreeHandle runs only when DQ returns true; otherwise releasing does nothing more.
            if (_handle.DQ()) {
                FreeHandle();
            }
        }
    }
}

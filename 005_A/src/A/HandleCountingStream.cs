/*
 * Each handle method forwards to one call on the _handleCounter field, and ReleaseHandle also
 * calls the subclass's ReleaseResources and then OU, but only when that field's DU call returns
 * true.
 */
namespace A {
    internal abstract class HandleCountingStream : FHZ {
        WHZ _handleCounter;

        /// <summary>
        /// Subclasses supply this; in this class it is called only from ReleaseHandle, and only
        /// before OU.
        /// </summary>
        internal abstract void ReleaseResources();

        internal HandleCountingStream(WMZ device, XSZ options) : base(device, options) { }

        internal void InitializeHandle() {
            _handleCounter.VU();
        }

        internal bool TryAcquireHandle() {
            return _handleCounter.agv();
        }

        internal bool IsHandleClosed() {
            return _handleCounter.UU();
        }

        internal void AcquireHandleOrThrow() {
            _handleCounter.agx();
        }

        internal void ReleaseHandle() {
            if (_handleCounter.DU()) {
                ReleaseResources();
                OU();
            }
        }
    }
}

namespace A {
    /// <summary>
    /// Each handle method delegates to the shared _handleRefCount field; subclasses supply only
    /// FreeHandle.
    /// </summary>
    internal abstract class RefCountedDeviceStream : SGC {
        private YGC _handleRefCount;
        /// <summary>
        /// Within this class, only ReleaseHandle calls this, and only after PY returns true.
        /// </summary>
        internal abstract void FreeHandle();
        internal RefCountedDeviceStream(YKC device, VIC configuration) : base(device, configuration) {
        }
        internal void InitializeHandle() {
            _handleRefCount.SY();
        }
        internal bool CloseHandle() {
            return _handleRefCount.VY();
        }
        internal bool AcquireHandle() {
            return _handleRefCount.QY();
        }
        /// <summary>
        /// Unlike AcquireHandle, this returns nothing, so callers get no result from HY.
        /// </summary>
        internal void AcquireHandleOrFail() {
            _handleRefCount.HY();
        }
        internal void ReleaseHandle() {
            // On false, FreeHandle is skipped and the handle stays in place.
            if (_handleRefCount.PY()) {
                FreeHandle();
            }
        }
    }
}

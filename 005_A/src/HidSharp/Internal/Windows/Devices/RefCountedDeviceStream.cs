/*
 * Guards a device stream's native handle with a reference count: callers acquire before use and
 * release afterward, and the subclass's FreeHandle runs when a release reports true.
 */
namespace HidSharp.Internal.Windows.Devices {
    internal abstract class RefCountedDeviceStream : DeviceStreamBase {
        RefCountHelper RefCount;
        internal abstract void FreeHandle();

        internal RefCountedDeviceStream(SysDevice device, StreamOptions options) : base(device, options) { }

        internal void InitializeHandle() {
            RefCount.Initialize();
        }

        internal bool TryCloseHandle() {
            return RefCount.TryClose();
        }

        internal bool TryAcquireHandle() {
            return RefCount.TryAcquire();
        }

        internal void AcquireHandleOrThrow() {
            RefCount.AcquireOrThrow();
        }

        internal void ReleaseHandle() {
            // FreeHandle is called only when Release returns true; any other release leaves the
            // handle untouched here.
            if (RefCount.Release()) {
                FreeHandle();
            }
        }
    }
}

/*
 * Wraps a platform stream's native handle in reference counting: each Handle method forwards to a
 * private helper, and HandleFree runs when release or close gets true back.
 */
namespace HidSharp.Platform
{
    internal abstract class SysHidStream : HidStream
    {
        /// <summary>
        /// Each platform releases its native handle here; it is called only from HandleClose or HandleRelease.
        /// </summary>
        abstract internal void HandleFree();

        internal SysHidStream(HidDevice device, OpenConfiguration openConfig) : base(device, openConfig) { }

        internal void HandleInitAndOpen() { _refCountHelper.HandleInitAndOpen(); }
        internal bool HandleAcquire() { return _refCountHelper.HandleAcquire(); }
        internal bool HandleAcquireIfOpen() { return _refCountHelper.HandleAcquireIfOpen(); }
        internal void HandleRelease() { if (_refCountHelper.HandleRelease()) { HandleFree(); } }
        
        /// <summary>
        /// Close shares the free path with HandleRelease, so the handle is freed by whichever of
        /// the two calls the helper answers true.
        /// </summary>
        internal void HandleClose()
        {
            if (_refCountHelper.HandleClose()) { HandleFree(); }
        }
        
        private SysRefCountHelper _refCountHelper;
    }
}

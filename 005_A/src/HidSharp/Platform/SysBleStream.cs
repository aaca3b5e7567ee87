/*
 * Abstract BLE stream base that hands open, close, acquire and release bookkeeping to one
 * reference-count helper field, leaving the actual freeing of resources to subclasses.
 */
namespace HidSharp.Platform
{
    abstract class SysBleStream : BleStream
    {
        SysRefCountHelper _refCountHelper;

        internal SysBleStream(BleDevice device, BleService service) : base(device, service) { }

        abstract internal void HandleFree();

        internal void HandleInitAndOpen() { _refCountHelper.HandleInitAndOpen(); }

        internal bool HandleClosed() { return _refCountHelper.HandleClosed(); }

        internal bool HandleAcquire() { return _refCountHelper.HandleAcquire(); }

        internal void HandleAcquireIfOpenOrFail() { _refCountHelper.HandleAcquireIfOpenOrFail(); }

        /// <summary>
        /// Subclass cleanup in HandleFree runs only when the helper's release call returns true.
        /// </summary>
        internal void HandleRelease() { if (_refCountHelper.HandleRelease()) HandleFree(); }
    }
}

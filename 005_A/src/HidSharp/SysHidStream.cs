/*
 * Routes this stream's open, close, acquire and release calls through one reference-count helper,
 * and calls the subclass's HandleFree when a release reports the count is done.
 */
using HidSharp.Reports;
using HidSharp.Utility;

namespace HidSharp {
  abstract class SysHidStream : HidStream {
    SysRefCountHelper _refCountHelper;

    abstract internal void HandleFree();

    internal SysHidStream(HidManager manager, HidDevice device) : base(manager, device) {
    }

    internal void HandleInitAndOpen() {
      this._refCountHelper.HandleInitAndOpen();
    }

    internal bool HandleClose() {
      return this._refCountHelper.HandleClose();
    }

    internal bool HandleAcquire() {
      return this._refCountHelper.HandleAcquire();
    }

    internal void HandleAcquireIfOpenOrFail() {
      this._refCountHelper.HandleAcquireIfOpenOrFail();
    }

    internal void HandleRelease() {
      // HandleFree runs only when HandleRelease returns true.
      if(this._refCountHelper.HandleRelease()) {
        HandleFree();
      }
    }
  }
}

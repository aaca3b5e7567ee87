/*
 * Abstract stream base that forwards its handle open, close, acquire and release calls to one
 * private helper object.
 */
namespace A {
	internal abstract class SysStream : JBT { private BBT _refCountHelper; internal abstract void HandleFree();
		internal SysStream(HRT manager, JZT device) : base(manager, device) { }
		/// <summary>
		/// Release calls HandleFree and then MY only when the helper's CY returns true; otherwise
		/// it does nothing further.
		/// </summary>
		internal void HandleInitAndOpen() { _refCountHelper.YY(); } internal bool HandleClose() { return _refCountHelper.ahj(); } internal bool HandleAcquire() { return _refCountHelper.PY(); } internal void HandleAcquireIfOpenOrFail() { _refCountHelper.ahl(); } internal void HandleRelease() { if (_refCountHelper.CY()) { HandleFree(); MY(); } } } }

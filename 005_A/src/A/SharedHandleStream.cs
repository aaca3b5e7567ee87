/*
 * Forwards handle lifecycle calls to one shared counter field, and on release runs the subclass's
 * HandleFree only when the counter's release call returns true.
 */
namespace A
{
    abstract class SharedHandleStream : ENU
    {
        ONU _handleCounter;
        /// <summary>
        /// Subclasses supply the actual freeing; this class calls it only from HandleRelease.
        /// </summary>
        internal abstract void HandleFree();

        internal SharedHandleStream(TAU manager, BKU device)
            : base(manager, device)
        {
        }

        internal void HandleInitAndOpen()
        {
            _handleCounter.CQ();
        }

        internal bool HandleAcquire()
        {
            return _handleCounter.ZQ();
        }

        internal bool HandleAcquireIfOpen()
        {
            return _handleCounter.BQ();
        }

        internal void HandleClose()
        {
            _handleCounter.GQ();
        }

        internal void HandleRelease()
        {
            if (_handleCounter.RQ())
                HandleFree();
        }
    }
}

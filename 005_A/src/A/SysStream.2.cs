/*
 * Routes each handle lifecycle call of this abstract stream through the single _refCountHelper
 * field; on release, when that field's NI check returns true, the subclass's HandleFree runs and
 * then NQ.
 */
namespace A
{
    abstract class SysStream : AYZ
    {
        private GYZ _refCountHelper;

        internal abstract void HandleFree();
        
        internal SysStream(GTZ device, JZZ service)
            : base(device, service)
        {
        }

        internal void HandleInitAndOpen()
        {
            _refCountHelper.QI();
        }

        internal bool HandleClose()
        {
            return _refCountHelper.WI();
        }

        internal bool HandleAcquire()
        {
            return _refCountHelper.KI();
        }

        internal void HandleAcquireIfOpenOrFail()
        {
            _refCountHelper.OI();
        }

        internal void HandleRelease()
        {
            if (_refCountHelper.NI())
            {
                // HandleFree is supplied by each subclass and runs before NQ.
                HandleFree();
                NQ();
            }
        }
    }
}

/*
 * Forwards each handle operation to a private GBK state field on top of the FBK stream base;
 * CloseHandle runs the subclass's FreeHandle and then HL only when that field's IL check returns
 * true.
 */
namespace A
{
    internal abstract class HandleTrackingStream : FBK
    {
        private GBK _handleState;

        internal HandleTrackingStream(GUK device, PHK openConfig)
            : base(device, openConfig)
        {
        }

        internal void InitializeHandle()
        {
            _handleState.DL();
        }

        internal bool TryAcquireHandle()
        {
            return _handleState.agu();
        }

        internal bool ReleaseHandle()
        {
            return _handleState.LL();
        }

        internal void AcquireHandleOrFail()
        {
            _handleState.agw();
        }

        internal void CloseHandle()
        {
            if (_handleState.IL())
            {
                // Subclass cleanup runs before the base HL call.
                FreeHandle();
                HL();
            }
        }

        internal abstract void FreeHandle();
    }
}

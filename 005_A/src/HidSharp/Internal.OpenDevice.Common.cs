/*
 * Abstract device stream that hands its opened and closed flags to a notify handler and raises a
 * stream-changed notification through the subclass when close processing reports a change.
 */
namespace HidSharp
{
    internal abstract class OpenDevice : DeviceStream
    {
        private NotifyEventHandler _eventSender;

        internal abstract void Emit_StreamChanged();
        internal OpenDevice(DeviceItem deviceItem, OpenConfiguration config) : base(deviceItem, config) { }

        internal void SetOnStreamOpened() { _eventSender.SetOnOpened(); }
        internal bool GetIsOnStreamOpened() { return _eventSender.GetIsOnOpened(); }
        internal bool GetIsOnStreamClosed() { return _eventSender.GetIsOnClosed(); }
        internal void SetOnStreamClosed() { _eventSender.SetOnClosed(); }
        internal void ProcessCloseAndNotify()
        {
            // The subclass's Emit_StreamChanged runs only when ProcessCloseEvents returns true, so
            // a false result sends no notification.
            if (_eventSender.ProcessCloseEvents())
            {
                Emit_StreamChanged();
            }
        }
    }
}

/*
 * Base for managed objects driven by an event signal: callers raise the signal, and a later
 * ProcessSignal call consumes it and runs the subclass's OnSignaled handler.
 */
namespace HidSharp.Platform.Linux
{
    abstract class SignaledObject : ManagedObject
    {
        EventSignal _signal;

        abstract internal void OnSignaled();

        internal SignaledObject(PlatformManager manager, ObjectOptions options) : base(manager, options) { }

        internal void ResetSignal() => _signal.Reset();

        internal bool HasPendingSignal() => _signal.HasPendingEvents();
        internal bool IsSignalClosing() => _signal.IsClosing();

        internal void RaiseSignal() => _signal.Signal();

        internal void ProcessSignal()
        {
            // The handler runs only when Consume returns true; otherwise the call does nothing.
            if (_signal.Consume()) { OnSignaled(); }
        }
    }
}

/*
 * Wraps a Timer so status notifications reach the derived OnTick only when the deferrer allows it;
 * Defer1, Undefer1 and both queries simply forward to that same deferrer.
 */
namespace HidSharp.Utility
{
abstract class StatusBarUpdateTimer : Timer
{
    StatusUpdateDeferrer _timeoutDeferrer;

    internal abstract void OnTick();

    internal StatusBarUpdateTimer(ISynchronizeInvoke owner, Protocol_States protocol) : base(owner, protocol)
    {

    }

    internal void Defer1()
    {
        _timeoutDeferrer.Defer1();
    }

    internal bool IsDeferring()
    {
        return _timeoutDeferrer.IsDeferring();
    }

    internal bool IsSuppressed()
    {
        return _timeoutDeferrer.IsSuppressed();
    }

    internal void Undefer1()
    {
        _timeoutDeferrer.Undefer1();
    }

    internal void OnStatus()
    {
        // Status calls where GainedCapability returns false are dropped without calling OnTick.
        if (_timeoutDeferrer.GainedCapability())
        {
            OnTick();
        }
    }

}
}

/*
 * Forwards change tracking, data-receiving checks, device retention and startup to the _state
 * object, and calls the subclass's _stateChanged hook when a start occurs.
 */
namespace HidSharp.Platform.OSX
{
  abstract class IOSXLU : IOSXHV
  {
    OSXHVLU _state;

    internal abstract void _stateChanged();

    internal IOSXLU(HidDeviceLo device, OSXHIDLO handle) : base(device, handle)
    {
      }

    internal void _clearLastChange()
    {
      _state.ClearLastChange();
    }

    internal bool _hasStateChanged()
    {
      return _state.HasStateChanged();
    }

    internal bool _isReceivingData()
    {
      return _state.IsReceivingData();
    }

    internal void _retainDevice()
    {
      _state.RetainDevice();
    }

    internal void _startIfNecessary()
    {
      // The hook runs only when StartIfNecessary returns true; a false result leaves subclasses
      // unnotified.
      if (_state.StartIfNecessary())
      {
        _stateChanged();
      }
    }
    }
}

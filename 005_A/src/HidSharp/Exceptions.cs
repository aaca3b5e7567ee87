/*
 * Predicate delegate: it is given a Device and returns whether that device matches.
 */
namespace HidSharp
{
    public delegate bool DeviceMatchAction(Device device);
}

/*
 * Adds the shared Local device list, created once at type initialization.
 */
using System.Runtime.CompilerServices;
using HidSharp.Platform;

namespace HidSharp
{
    public sealed partial class DeviceList
    {
        public readonly static DeviceList Local = new DeviceList();
    }
}

using System.Runtime.CompilerServices;
using HidSharp.Platform;

namespace HidSharp
{
    sealed class DeviceList
    {
        internal readonly static DeviceList Local = new DeviceList();
    }
}

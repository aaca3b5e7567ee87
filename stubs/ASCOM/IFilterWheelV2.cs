// Stand-in for ASCOM.Common.DeviceInterfaces.IFilterWheelV2 (ASCOM library, served by no
// registry here): only the members the filter-wheel code uses.
using System;

namespace ASCOM.Common.DeviceInterfaces
{
    public interface IFilterWheelV2 : IDisposable
    {
        bool Connected { get; set; }
        string[] Names { get; }
        short Position { get; set; }
    }
}

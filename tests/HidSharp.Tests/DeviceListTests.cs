using HidSharp;
using Xunit;

namespace HidSharp.Tests;

public class DeviceListTests
{
    // As 002 lists the FT260: this machine has no hidraw nodes, so the list is empty and nothing throws.
    [Fact]
    public void GetHidDevices_OfVendorAndProduct_IsEmptyHere()
    {
        var list = DeviceList.Local.GetHidDevices(0x0403, 0x71D8);

        Assert.Empty(list);
    }
}

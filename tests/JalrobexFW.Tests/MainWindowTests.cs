using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Jalrobex.FW;
using static JalrobexFW.Tests.Sandbox;

namespace JalrobexFW.Tests;

public class MainWindowTests
{
    [AvaloniaFact]
    public void Start_lists_the_stand_in_wheel_and_connects_to_it()
    {
        using var sb = new Sandbox();
        var w = Open();
        var fwc = w.FWC;
        Assert.Equal("SIM00001", fwc.DeviceSelection.SelectedItem);
        Click(fwc.ConnectButton);
        Assert.Equal("Disconnect", fwc.ConnectButton.Content);
        Assert.Equal(5, fwc.FiltersWrapPanel.Children.Count);
        Assert.Equal("Wheel Name: Wheel A", fwc.WheelName.Content);
        Assert.Contains("SIM00001", File.ReadAllText(sb.SettingsFile));
        Assert.Contains("Starting Jalrobex Filter Wheel Control", File.ReadAllText(sb.LogFile));
    }
}

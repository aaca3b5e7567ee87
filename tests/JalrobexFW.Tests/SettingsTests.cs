using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Jalrobex.FW;
using static JalrobexFW.Tests.Sandbox;

namespace JalrobexFW.Tests;

public class SettingsTests
{
    static Button Named(Window w, string content) => w.GetLogicalDescendants().OfType<Button>().Single(b => b.Content?.ToString() == content);
    static List<TextBox> Boxes(FilterWheelSettings s, string name) => s.WheelSettings.Children.OfType<TextBox>().Where(t => t.Name == name).ToList();
    static string FirstFilter(FilterWheelControl fwc) => ((Button)fwc.FiltersWrapPanel.Children[0]).Content?.ToString();

    static (FilterWheelControl, FilterWheelSettings) OpenSettings(Sandbox sb)
    {
        var fwc = sb.Open().FWC;
        if (fwc.ConnectButton.Content is "Connect") Click(fwc.ConnectButton);
        Click(fwc.DeviceSettingsButton);
        return (fwc, sb.Find<FilterWheelSettings>());
    }

    [AvaloniaFact]
    public void Settings_show_the_wheel_and_save_renamed_names()
    {
        using var sb = new Sandbox();
        var (fwc, s) = OpenSettings(sb);
        Assert.Equal("Serial Number: SIM00001", s.SerialNumber.Content);
        Assert.Equal("Firmware: SIM 1.0", s.FirmwareVersion.Content);
        Assert.Equal("Wheel A", Boxes(s, "WheelName").Single().Text);
        var filters = Boxes(s, "FilterName");
        Assert.Equal(5, filters.Count);
        Assert.All(filters, f => Assert.Equal(8, f.MaxLength));
        Boxes(s, "WheelName").Single().Text = "Mine";
        filters[1].Text = "Red";
        Click(Named(s, "Save"));
        Assert.Equal(("Saved", "Settings Saved"), sb.Boxes.Single());
        Assert.True(Pump(() => ((Button)fwc.FiltersWrapPanel.Children[1]).Content?.ToString() == "Red"));
        Assert.False(s.IsVisible);
        Assert.Equal("Wheel Name: Mine", fwc.WheelName.Content);
    }

    [AvaloniaFact]
    public void Names_of_another_wheel_id_with_more_filters_are_saved_for_that_id()
    {
        using var sb = new Sandbox();
        var (fwc, s) = OpenSettings(sb);
        var ids = s.WheelSettings.Children.OfType<ComboBox>().Single();
        Assert.Equal("A", ids.SelectedItem);
        ids.SelectedItem = "F";
        var filters = Boxes(s, "FilterName");
        Assert.Equal(8, filters.Count);
        filters[7].Text = "Ha";
        Click(Named(s, "Save"));
        Assert.Equal("Saved", sb.Boxes.Single().Title);
        Click(fwc.DeviceSettingsButton);
        s = sb.Find<FilterWheelSettings>();
        s.WheelSettings.Children.OfType<ComboBox>().Single().SelectedItem = "F";
        Assert.Equal("Ha", Boxes(s, "FilterName")[7].Text);
    }

    [AvaloniaFact]
    public void Reset_names_restores_the_default_names()
    {
        using var sb = new Sandbox();
        var (fwc, s) = OpenSettings(sb);
        Boxes(s, "FilterName")[0].Text = "Lum";
        Click(Named(s, "Save"));
        Assert.True(Pump(() => FirstFilter(fwc) == "Lum"));
        Click(fwc.DeviceSettingsButton);
        s = sb.Find<FilterWheelSettings>();
        Click(Named(s, "Reset Names"));
        Assert.Equal(("Reset", "Names reset"), sb.Boxes.Last());
        Assert.True(Pump(() => FirstFilter(fwc) == "Filter 1"));
        Assert.Equal("Wheel Name: Wheel A", fwc.WheelName.Content);
    }
}

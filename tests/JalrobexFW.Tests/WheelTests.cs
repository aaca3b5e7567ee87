using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Jalrobex.FW;
using static JalrobexFW.Tests.Sandbox;

namespace JalrobexFW.Tests;

public class WheelTests
{
    static Button Filter(FilterWheelControl fwc, int pos) => fwc.FiltersWrapPanel.Children.OfType<Button>().Single(b => b.Name == pos.ToString());

    [AvaloniaFact]
    public void Choosing_another_wheel_connects_to_it_and_saves_it()
    {
        using var sb = new Sandbox(wheels: 2);
        var fwc = sb.Open().FWC;
        Assert.Equal(new[] { "SIM00001", "SIM00002" }, fwc.DeviceSelection.ItemsSource.Cast<string>());
        fwc.DeviceSelection.SelectedItem = "SIM00002";
        Click(fwc.ConnectButton);
        Assert.Equal("Wheel ID: F", fwc.WheelID.Content);
        Assert.Equal(8, fwc.FiltersWrapPanel.Children.Count);
        Assert.Equal("SIM00002", new DeviceSettings().GetConnectionString(1));
    }

    [AvaloniaFact]
    public void Start_auto_connects_to_the_saved_wheel_only_when_it_is_listed()
    {
        using var sb = new Sandbox(wheels: 2);
        DeviceManager.Settings.SetConnectionString(1, "SIM00002");
        var fwc = sb.Open().FWC;
        Assert.Equal("SIM00002", fwc.DeviceSelection.SelectedItem);
        Assert.Equal("Disconnect", fwc.ConnectButton.Content);
        Assert.False(fwc.DeviceSelection.IsEnabled);

        sb.Set("JALROBEX_FW_SIM_WHEELS", "1");
        var other = new FilterWheelControl(1);
        Assert.Equal("SIM00001", other.DeviceSelection.SelectedItem);
        Assert.Equal("Connect", other.ConnectButton.Content);
    }

    [AvaloniaFact]
    public void Disconnect_clears_the_wheel_and_connect_without_a_device_asks_for_one()
    {
        using var sb = new Sandbox();
        var fwc = sb.Open().FWC;
        Click(fwc.ConnectButton);
        Assert.True(fwc.HomeWheelButton.IsEnabled && fwc.DeviceSettingsButton.IsEnabled);
        Click(fwc.ConnectButton);
        Assert.Equal("Connect", fwc.ConnectButton.Content);
        Assert.Equal("Disconnected", fwc.WheelName.Content);
        Assert.Empty(fwc.FiltersWrapPanel.Children);
        Assert.True(fwc.DeviceSelection.IsEnabled);
        Assert.False(fwc.HomeWheelButton.IsEnabled);
        Click(fwc.ConnectButton);
        Assert.Equal("Disconnect", fwc.ConnectButton.Content);

        sb.Set("JALROBEX_FW_SIM_WHEELS", "0");
        var empty = new FilterWheelControl(2);
        Click(empty.ConnectButton);
        Assert.Equal(("Select a Connection", "Select a connection to connect"), sb.Boxes.Single());
    }

    [AvaloniaFact]
    public void Moving_to_a_filter_paints_it_green()
    {
        using var sb = new Sandbox();
        var fwc = sb.Open().FWC;
        Click(fwc.ConnectButton);
        Assert.Equal(Brushes.Green, Filter(fwc, 0).Foreground);
        Click(Filter(fwc, 3));
        Assert.True(Pump(() => Filter(fwc, 3).Foreground == Brushes.Green));
        Assert.Equal(Brushes.White, Filter(fwc, 0).Foreground);
        Assert.Empty(sb.Boxes);
    }

    [AvaloniaFact]
    public void Unhomed_wheel_shows_its_error_until_home()
    {
        using var sb = new Sandbox(unhomed: true);
        var fwc = sb.Open().FWC;
        Click(fwc.ConnectButton);
        Assert.Equal("Error State", fwc.WheelName.Content);
        Assert.Equal("Wheel not homed", fwc.WheelID.Content);
        Assert.Empty(fwc.FiltersWrapPanel.Children);
        Click(fwc.HomeWheelButton);
        Assert.Equal("Wheel Name: Wheel A", fwc.WheelName.Content);
        Assert.Equal(5, fwc.FiltersWrapPanel.Children.Count);
        Assert.Equal(Brushes.Green, Filter(fwc, 0).Foreground);
    }

    [AvaloniaFact]
    public void Status_timer_shows_a_move_made_elsewhere()
    {
        using var sb = new Sandbox();
        var w = sb.Open();
        var fwc = w.FWC;
        Click(fwc.ConnectButton);
        Click(Menu(w, "_Sequencer"));
        var seq = sb.Find<SequenceUI>();
        var step = (SequenceStep)seq.SequnceSteps.Children[0];
        step.StepType.SelectedItem = Jalrobex.FW.Sequencer.Commands.Goto;
        step.Argument.Value = 5;
        Click(seq.StartButton);
        Assert.True(Pump(() => Filter(fwc, 4).Foreground == Brushes.Green));
    }
}

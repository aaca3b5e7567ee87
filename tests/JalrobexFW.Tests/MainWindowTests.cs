using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Styling;
using Jalrobex.FW;
using static JalrobexFW.Tests.Sandbox;

namespace JalrobexFW.Tests;

public class MainWindowTests
{
    static TabControl Tabs(Window w) => w.GetLogicalDescendants().OfType<TabControl>().SingleOrDefault();

    [AvaloniaFact]
    public void Start_lists_the_stand_in_wheel_and_connects_to_it()
    {
        using var sb = new Sandbox();
        var w = sb.Open();
        var fwc = w.FWC;
        Assert.Equal("SIM00001", fwc.DeviceSelection.SelectedItem);
        Click(fwc.ConnectButton);
        Assert.Equal("Disconnect", fwc.ConnectButton.Content);
        Assert.Equal(5, fwc.FiltersWrapPanel.Children.Count);
        Assert.Equal("Wheel Name: Wheel A", fwc.WheelName.Content);
        Assert.Contains("SIM00001", File.ReadAllText(sb.SettingsFile));
        Assert.Contains("Starting Jalrobex Filter Wheel Control", File.ReadAllText(sb.LogFile));
    }

    [AvaloniaFact]
    public void Start_restores_the_light_theme_and_the_saved_wheels_and_auto_connects_them()
    {
        using var sb = new Sandbox(wheels: 2);
        DeviceManager.Settings.DarkMode = false;
        DeviceManager.Settings.DeviceCount = 3;
        DeviceManager.Settings.SetConnectionString(2, "SIM00002");
        var w = sb.Open();
        Assert.Equal(ThemeVariant.Light, Application.Current.RequestedThemeVariant);
        Assert.Equal(Brushes.Black, w.ControlBorder.BorderBrush);
        var tabs = Tabs(w).Items.OfType<TabItem>().ToList();
        Assert.Equal(new[] { "Wheel 1", "Wheel 2", "Wheel 3" }, tabs.Select(t => t.Header));
        var second = (FilterWheelControl)tabs[1].Content;
        Assert.Equal("Disconnect", second.ConnectButton.Content);
        Assert.Equal("Wheel ID: F", second.WheelID.Content);
        Assert.Equal("Connect", w.FWC.ConnectButton.Content);
    }

    [AvaloniaFact]
    public void Refresh_devices_relists_the_wheels_of_every_disconnected_control()
    {
        using var sb = new Sandbox();
        var w = sb.Open();
        Click(Menu(w, "_Add Device"));
        sb.Set("JALROBEX_FW_SIM_WHEELS", "3");
        Click(Menu(w, "_Refresh Devices"));
        var second = (FilterWheelControl)Tabs(w).Items.OfType<TabItem>().Last().Content;
        Assert.Equal(new[] { "SIM00001", "SIM00002", "SIM00003" }, w.FWC.DeviceSelection.ItemsSource.Cast<string>());
        Assert.Equal(3, second.DeviceSelection.ItemCount);
    }

    [AvaloniaFact]
    public void Sequencer_is_refused_while_the_wheel_is_not_connected()
    {
        using var sb = new Sandbox();
        var w = sb.Open();
        Click(Menu(w, "_Sequencer"));
        Assert.Equal(("Error", "The FilterWheel must be connected to use the sequencer."), sb.Boxes.Single());
        Assert.Null(sb.Find<SequenceUI>());
        Click(w.FWC.ConnectButton);
        Click(Menu(w, "_Sequencer"));
        Assert.NotNull(sb.Find<SequenceUI>());
    }

    [AvaloniaFact]
    public void Theme_switches_and_is_saved()
    {
        using var sb = new Sandbox();
        var w = sb.Open();
        Click(Menu(w, "_Light"));
        Assert.Equal(ThemeVariant.Light, Application.Current.RequestedThemeVariant);
        Assert.Equal(Brushes.Black, w.ControlBorder.BorderBrush);
        Assert.False(new DeviceSettings().DarkMode);
        Click(Menu(w, "_Dark"));
        Assert.Equal(ThemeVariant.Dark, Application.Current.RequestedThemeVariant);
        Assert.Equal(Brushes.White, w.ControlBorder.BorderBrush);
        Assert.True(new DeviceSettings().DarkMode);
    }

    [AvaloniaFact]
    public void Add_device_switches_to_tabs_and_remove_device_back_to_one_wheel()
    {
        using var sb = new Sandbox(wheels: 2);
        var w = sb.Open();
        Click(Menu(w, "_Add Device"));
        Click(Menu(w, "_Add Device"));
        Assert.Equal(new[] { "Wheel 1", "Wheel 2", "Wheel 3" }, Tabs(w).Items.OfType<TabItem>().Select(t => t.Header));
        Assert.Equal(3, new DeviceSettings().DeviceCount);
        var third = (FilterWheelControl)Tabs(w).Items.OfType<TabItem>().Last().Content;
        Click(third.ConnectButton);
        Click(Menu(w, "_Remove Device"));
        Assert.Equal(2, Tabs(w).ItemCount);
        Click(Menu(w, "_Remove Device"));
        Assert.Null(Tabs(w));
        Assert.Same(w.FW_Controls, w.FWC.Parent);
        Assert.Equal(1, new DeviceSettings().DeviceCount);
        Click(Menu(w, "_Remove Device"));
        Assert.Equal(1, new DeviceSettings().DeviceCount);
    }

    [AvaloniaFact]
    public void Exit_closes_the_main_window()
    {
        using var sb = new Sandbox();
        var w = sb.Open();
        Click(Menu(w, "_Exit"));
        Assert.False(w.IsVisible);
    }

    [AvaloniaFact]
    public void About_shows_version_and_copyright()
    {
        using var sb = new Sandbox();
        var w = sb.Open();
        Click(Menu(w, "_About"));
        var about = sb.Find<About>();
        Assert.Equal("Version: 2.4.0.0", about.Version.Content);
        Assert.Contains("Jalrobex", about.Copyright.Content.ToString());
        Click(about.GetLogicalDescendants().OfType<Button>().Single());
        Assert.False(about.IsVisible);
    }

    [AvaloniaFact]
    public void Documentation_opens_the_pdf_through_the_shell_or_says_it_failed()
    {
        using var sb = new Sandbox();
        var w = sb.Open();
        var opened = sb.FakeOpener();
        Click(Menu(w, "Documentation"));
        Assert.True(Pump(() => File.Exists(opened)));
        Assert.Contains(Path.Combine("Assets", "JalrobexFilterWheel.pdf"), File.ReadAllText(opened));
        Assert.Empty(sb.Boxes);

        sb.Set("PATH", sb.Home);
        Click(Menu(w, "Documentation"));
        Assert.Equal("Error opening docs", sb.Boxes.Single().Title);
        Assert.Contains(TestApp.Windows, x => x.Title == "Error opening docs" && x.IsVisible);
    }
}

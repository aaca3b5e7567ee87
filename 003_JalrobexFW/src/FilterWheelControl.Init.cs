using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Jalrobex.FW;

public partial class FilterWheelControl
{
    internal ComboBox DeviceSelection;
    internal Button ConnectButton;
    internal Button HomeWheelButton;
    internal Button DeviceSettingsButton;
    internal Label WheelName;
    internal Label WheelID;
    internal WrapPanel FiltersWrapPanel;

    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml) AvaloniaXamlLoader.Load(this);
        DeviceSelection = this.FindControl<ComboBox>("DeviceSelection");
        ConnectButton = this.FindControl<Button>("ConnectButton");
        HomeWheelButton = this.FindControl<Button>("HomeWheelButton");
        DeviceSettingsButton = this.FindControl<Button>("DeviceSettingsButton");
        WheelName = this.FindControl<Label>("WheelName");
        WheelID = this.FindControl<Label>("WheelID");
        FiltersWrapPanel = this.FindControl<WrapPanel>("FiltersWrapPanel");
    }

    /// <summary>One button per filter name, named by its 0-based position, that moves the wheel there.</summary>
    private void InitWheelData()
    {
        FiltersWrapPanel.Children.Clear();
        var names = FilterWheel.Names;
        for (int i = 0; i < names.Length; i++)
        {
            var button = new Button { Name = i.ToString(), Content = names[i], Margin = new Avalonia.Thickness(2) };
            button.Click += MoveFilter;
            FiltersWrapPanel.Children.Add(button);
        }
    }
}

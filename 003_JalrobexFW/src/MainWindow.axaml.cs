/*
 * Hosts one or more filter wheel controls in the main window and switches between two layouts as
 * the device count changes: a single docked FilterWheelControl, or a set of tabs. The FWC control
 * defined in XAML is always the first wheel. When the count passes one, UpdateUI moves FWC into a
 * Panel inside a "Wheel 1" tab, and each later wheel becomes a tab whose content is the control
 * itself. Because of this, the sequence and refresh handlers check whether a tab's content is a
 * Panel. The device count and dark-mode flag come from DeviceManager.Settings, so the saved layout
 * is rebuilt at startup.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.LogicalTree;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Themes;
using Avalonia.Themes.Fluent;

using ASCOM.Common;
using ASCOM.Tools;

using Avalonia.Markup.Xaml.Converters;
using Avalonia.VisualTree;

namespace Jalrobex.FW;

public class MainWindow : Window
{
    /// <summary>
    /// Static count of wheels shown, starting with the XAML-defined one. Tab headers and the index
    /// of each new control are taken from it.
    /// </summary>
    private static int DeviceCount = 1;

    /// <summary>
    /// True while the TabControl, rather than FWC, is docked in FW_Controls. UpdateUI checks it so
    /// that each layout switch runs only once.
    /// </summary>
    private bool Tabs_Mode;

    private TabControl DeviceTabs = new() { Name = "DeviceTabs" };

    internal Border ControlBorder;
    internal DockPanel FW_Controls;
    internal FilterWheelControl FWC;

    public MainWindow()
    {
        try { Logging.Log.LogInformation($"Starting Jalrobex Filter Wheel Control version {Assembly.GetExecutingAssembly().GetName().Version.ToString()}"); } catch { }

        // Must run before the theme code, because ControlBorder is looked up here.
        InitializeComponent();

        try // Set the theme
        {
            if (DeviceManager.Settings.DarkMode)
            {
                Application.Current.RequestedThemeVariant = ThemeVariant.Dark;
                ControlBorder.BorderBrush = Brushes.White;
            }
            else
            {
                Application.Current.RequestedThemeVariant = ThemeVariant.Light;
                ControlBorder.BorderBrush = Brushes.Black;
            }
        }
        catch { }

        try // Set the number of devices
        {
            var dC = DeviceManager.Settings.DeviceCount;
            // A stored count of zero or less falls back to one wheel. For example, a saved count
            // of 3 calls AddDevice twice and gives tabs Wheel 1 to Wheel 3.
            if (dC < 1) dC = 1;

            if (dC > 1)
            {
                while (DeviceCount < dC)
                {
                    AddDevice();
                }
            }
        }
        catch { }

        UpdateUI();

    }

    private void SwitchToTabs()
    {
        // FWC must leave the dock panel before it can be added to the tab's panel, because an
        // Avalonia control can have only one parent.
        FW_Controls.Children.Remove(FWC);

        var TI = new TabItem() { Header = "Wheel 1", FontSize = 12 };
        var panel = new Panel();
        panel.Children.Add(FWC);
        TI.Content = panel;

        DeviceTabs.Items.Add(TI);

        FW_Controls.Children.Add(DeviceTabs);
    }

    private void SwitchToSingle()
    {
        FW_Controls.Children.Remove(DeviceTabs);

        // Emptying each panel detaches FWC from the Wheel 1 tab so it can be docked again. The
        // TabControl is then replaced, which drops the old tabs.
        foreach ( var item in DeviceTabs.Items)
        {
            var panel = (item as TabItem).Content as Panel;
            panel?.Children.Clear();
        }

        var parent = FWC.GetVisualParent();
        DeviceTabs = new TabControl() { Name = "DeviceTabs" };

        FW_Controls.Children.Add(FWC);
    }

    private void UpdateUI()
    {
        if (DeviceCount > 1)
        {
            if (!Tabs_Mode)
            {
                Tabs_Mode = true;
                SwitchToTabs();
            }
        }
        else
        {
            if (Tabs_Mode) 
            { 
                Tabs_Mode = false;
                SwitchToSingle(); 
            }
        }
    }

    private void AddDevice(object sender, RoutedEventArgs e)
    {
        AddDevice();
        // Only this menu handler saves the count; the parameterless overload used at startup does
        // not.
        try { DeviceManager.Settings.DeviceCount = DeviceCount; } catch(Exception ex) { Logging.Log.LogError(ex.Message); }
    }

    private void AddDevice()
    {
        DeviceCount++;
        // UpdateUI runs after the increment, so going from 1 to 2 creates the Wheel 1 tab first
        // and the new Wheel 2 tab is added after it.
        UpdateUI();

        var fwc = new FilterWheelControl(index: DeviceCount );
        var TI = new TabItem() { Header = $"Wheel {DeviceCount}", FontSize = 12 };
        TI.Content = fwc;

        DeviceTabs.Items.Add(TI);
    }

    private void RemoveDevice(object sender, RoutedEventArgs e)
    {
        if (DeviceCount>1)
        {
            // The count was at least 2 before the decrement, so the last tab is never Wheel 1 and
            // its content is a FilterWheelControl rather than a Panel.
            DeviceCount--;
            (DeviceTabs.Items.OfType<TabItem>().Last().Content as FilterWheelControl).RemoveDevice();
            DeviceTabs.Items.RemoveAt(DeviceTabs.Items.Count - 1);
        }
        try { DeviceManager.Settings.DeviceCount = DeviceCount; } catch (Exception ex) { Logging.Log.LogError(ex.Message); }
        // When the count drops back to one, this switches to the single layout.
        UpdateUI();
    }

    private void SequenceDevice(object sender, RoutedEventArgs e)
    {
        if (DeviceCount > 1)
        {
            // Only the Wheel 1 tab wraps its control in a Panel; added wheels are the tab content
            // directly.
            if ((DeviceTabs.SelectedItem as TabItem).Content is Panel)
            { 
                (((DeviceTabs.SelectedItem as TabItem).Content as Panel).Children.First() as FilterWheelControl).SequenceDevice();    
            }
            else
            {
                ((DeviceTabs.SelectedItem as TabItem).Content as FilterWheelControl).SequenceDevice();    
            }
        }
        else
        {
            FWC.SequenceDevice();
        }
    }

    private void ChangeTheme(object sender, RoutedEventArgs e)
    {
        // The theme is chosen by the menu item's header text; any header without "Dark" selects
        // the light theme.
        if ((sender as MenuItem).Header.ToString().Contains("Dark"))
        {
            Application.Current.RequestedThemeVariant = ThemeVariant.Dark;
            DeviceManager.Settings.DarkMode = true;
            ControlBorder.BorderBrush = Brushes.White;
        }
        else
        {
            Application.Current.RequestedThemeVariant = ThemeVariant.Light;
            DeviceManager.Settings.DarkMode = false;
            ControlBorder.BorderBrush = Brushes.Black;
        }
    }

    private void OpenDocs(object sender, RoutedEventArgs e)
    {
        try
        {
            // A relative path, resolved against the process working directory. Shell execute opens
            // the file with the system's default handler.
            var pdfPath = Path.Combine("Assets", "JalrobexFilterWheel.pdf");

            var openFile = new Process()
            {
                StartInfo = new ProcessStartInfo(pdfPath)
                {
                    UseShellExecute = true
                }
            };

            openFile.Start();

        }
        catch (Exception ex)
        {
            MessageBox.Show("Error opening docs", $"Error opening docs. You can find the latest version on the Jalrobex Website or in the install folder {System.Environment.NewLine} {ex.Message}");
        }
    }

    private void RefreshDevices(object sender, RoutedEventArgs e)
    {
        FWC.RefreshDevices();
        foreach (var dev in DeviceTabs.Items.OfType<TabItem>())
        {
            if ((dev.Content as Panel) != null)
            {
                (dev.Content as Panel).Children.OfType<FilterWheelControl>().First().RefreshDevices();
            }
            else
            {
                (dev.Content as FilterWheelControl).RefreshDevices();
            }
        }
    }

    private void ExitApp(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void ShowAbout(object sender, RoutedEventArgs e)
    {
        var about = new About();
        about.ShowDialog(this);
    }

    private void CheckForUpdates(object sender, RoutedEventArgs e)
    {
        var updates = new Updates();
        updates.ShowDialog(this);
    }

    /// <summary>
    /// Finds the named controls in the loaded XAML and stores them in fields for the rest of the
    /// class.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
            AvaloniaXamlLoader.Load(this);
        ControlBorder = this.FindControl<Border>("ControlBorder");
        FW_Controls = this.FindControl<DockPanel>("FW_Controls");
        FWC = this.FindControl<FilterWheelControl>("FWC");
    }
}

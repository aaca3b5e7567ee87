/*
 * User control for one filter wheel, identified by Index, that selects a device from the shared
 * list and connects, homes, moves and configures it. Connecting creates an HSFW object for USB
 * entries or an IFW object for serial entries, sets Connected, calls InitWheelData, and starts a
 * one-second timer whose ticks call UpdateData to recolour the filter buttons by position. If a
 * tick fails, the UI switches to disconnected and the device connection is dropped. The chosen
 * connection string is saved per Index, so the constructor can reselect it and reconnect. Handlers
 * report failures in a message box and in the log.
 */
using ASCOM.Common;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;
using Avalonia.Threading;
using FilterWheelManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Window = Avalonia.Controls.Window;

namespace Jalrobex.FW;

public partial class FilterWheelControl : UserControl
{
    private DispatcherTimer UpdateTimer;
    /// <summary>
    /// Index keys the saved connection string, so controls with different indexes remember separate
    /// devices.
    /// </summary>
    private int Index { get; set; } = 1;
    private IFilterWheelExtensions FilterWheel { get; set; }

    public FilterWheelControl() : this ( 1 ){
    }

    public FilterWheelControl(int index)
    {
        Index = index;
        // The timer must exist before SetStateDisconnected runs, because that method stops it;
        // SetStateConnected starts it again.
        UpdateTimer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Normal, OnTick);
        InitializeComponent();
        SetStateDisconnected();
        // Fills the selector and preselects the saved connection for this Index if it is present.
        RefreshDevices();

        try
        {
            // Auto-connect happens when the saved string for this Index is among the current
            // devices; any exception is swallowed so that construction still completes.
            if (DeviceManager.DeviceStrings.Any(e => e.Item1 == DeviceManager.Settings.GetConnectionString(Index)) &&
                DeviceManager.DeviceStrings.First(ds => ds.Item1 == DeviceSelection.SelectedItem.ToString()) != null)
            {
                TryConnect();
            }
        }
        catch { }
    }

    private void UpdateData()
    {
        if (FilterWheel?.IsHomed ?? false)
        {
            WheelName.Content = "Wheel Name: " + FilterWheel.WheelName;
            WheelID.Content = "Wheel ID: " + FilterWheel.WheelID;

            var i = 0;
            foreach (var x in FiltersWrapPanel.Children)
            {
                // Buttons are matched by name: with Position 3, the button named "3" turns green,
                // and the others turn white on the dark theme or black otherwise.
                if (x.Name == FilterWheel.Position.ToString())
                {
                    (x as Button).Foreground = Brushes.Green;
                }
                else if (DeviceManager.CurrentFluentThemeMode == ThemeVariant.Dark)
                {
                    (x as Button).Foreground = Brushes.White;
                }
                else
                {
                    (x as Button).Foreground = Brushes.Black;
                }
                i++;
            }
        }
        else
        {
            WheelName.Content = "Error State";
            WheelID.Content = FilterWheel.GetErrorMessage();
            // Filter buttons are removed while the wheel is in the error state.
            FiltersWrapPanel.Children.Clear();
        }
    }

    private async void MoveFilter(object sender, RoutedEventArgs e)
    {
        try
        {
            // The button Name holds the filter number, so "4" leads to GoTo(4); a sender that is
            // not a Button falls back to "1", and a non-numeric name makes Convert.ToInt16 throw
            // into the catch below.
            var bName = (sender as Button)?.Name ?? "1";
            var bNum = Convert.ToInt16(bName);
            Logging.Log.LogInformation($"Moving wheel {FilterWheel.WheelName} to {bNum}");
            // Awaiting the move leaves the UI thread free; the UpdateData call after it moves the
            // highlight without waiting for the next tick.
            await FilterWheel.GoTo(bNum);
            Logging.Log.LogInformation($"Move complete");
            UpdateData();
        }
        catch (Exception ex)
        {
            MessageBox.Show("Move Error", ex.Message);
            Logging.Log.LogError(ex.Message);
        }
    }

    private void OnTick(object sender, EventArgs e)
    {
        try
        {
            UpdateData();
        }
        catch (Exception ex)
        {
            // Any UpdateData failure is treated as a lost device: the timer stops, the UI resets,
            // and errors from clearing Connected are ignored.
            SetStateDisconnected();

            try
            {
                if (FilterWheel != null) FilterWheel.Connected = false;
            }
            catch { }
        }
    }

    private void HomeWheel(object sender, RoutedEventArgs e)
    {
        try
        {
            try
            {
                // Reading WheelName can throw, so the log message falls back to the Index.
                Logging.Log.LogInformation($"Homing wheel " + FilterWheel.WheelName);
            }
            catch { Logging.Log.LogInformation($"Homing wheel {Index}"); }
            // Home runs on a thread-pool task, and Wait blocks the UI thread until that delegate
            // returns; wheel data and the display are refreshed afterwards.
            Task.Run(async () =>
            {
                FilterWheel?.Home();
            }).Wait();
            Logging.Log.LogInformation($"Homing complete");
            InitWheelData();
            UpdateData();
        }
        catch (Exception ex)
        {
            MessageBox.Show("Home Error", ex.Message);
            Logging.Log.LogError(ex.Message);
        }
    }

    private async void ShowSettings(object sender, RoutedEventArgs e)
    {
        try
        {
            var mWindow = Application.Current.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
            if( mWindow != null )
            {
                // The dialog gets the current wheel object, and wheel data is reloaded once the
                // dialog closes so that changed settings show.
                var settings = new FilterWheelSettings(FilterWheel);
                await settings.ShowDialog(mWindow.MainWindow);
                InitWheelData();
                UpdateData();
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show("Settings Error", ex.Message);
            Logging.Log.LogError(ex.Message);
        }
    }

    private void ToggleConnect(object sender, RoutedEventArgs e)
    {
        // A null FilterWheel counts as disconnected; the UI is reset before the device connection
        // is cleared.
        if (FilterWheel?.Connected ?? false)
        {
            SetStateDisconnected();
            FilterWheel.Connected = false;
        }
        else
        {
            try
            {
                TryConnect();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Connecting", ex.Message);
                Logging.Log.LogError(ex.Message);
            }
        }
    }

    private void TryConnect()
    {
        try
        {
            if (DeviceSelection.SelectedItem != null)
            {
                // First throws InvalidOperationException when no entry matches the selection, and
                // ToggleConnect's catch reports it.
                var ds = DeviceManager.DeviceStrings.First(ds => ds.Item1 == DeviceSelection.SelectedItem.ToString());

                // Create the correct Filterwheel object.
                if (ds != null)
                {
                    // USB entries open an HSFW by serial number, and serial entries open an IFW by
                    // port name.
                    if (ds.Item2 == ConnectionModes.USB)
                    {
                        FilterWheel = new HSFW(ds.Item1);
                    }
                    else if (ds.Item2 == ConnectionModes.Serial)
                    {
                        FilterWheel = new IFW(ds.Item1);
                    }

                    // Complete the connection process.
                    FilterWheel.Connected = true;
                    // Wheel data is read only after Connected is set, and the timer starts only
                    // after the first update succeeds; the connection string is saved last, so a
                    // failed attempt leaves the stored choice unchanged.
                    InitWheelData();
                    UpdateData();
                    SetStateConnected();

                    // Store the connection string.
                    DeviceManager.Settings.SetConnectionString(Index, ds.Item1);
                }
                else
                {
                    MessageBox.Show("Failed to connect", "Failed to connect, try refreshing the devices.");
                }
            }
            else
            {
                MessageBox.Show("Select a Connection", "Select a connection to connect");
            }
        }
        catch
        {
            throw;
        }
    }

    private void SetStateConnected()
    {
        DeviceSelection.IsEnabled = false;
        HomeWheelButton.IsEnabled = true;
        DeviceSettingsButton.IsEnabled = true;
        ConnectButton.Content = "Disconnect";
        UpdateTimer.Start();
    }

    private void SetStateDisconnected()
    {
        UpdateTimer.Stop();
        FiltersWrapPanel.Children.Clear();

        DeviceSelection.IsEnabled = true;
        WheelName.Content = "Disconnected";
        WheelID.Content = " ";
        HomeWheelButton.IsEnabled = false;
        DeviceSettingsButton.IsEnabled = false;
        ConnectButton.Content = "Connect";
    }

    internal void RefreshDevices()
    {
        // The list is rebuilt only while the selector is enabled (disconnected), so a connected
        // control keeps its selection.
        if (DeviceSelection.IsEnabled)
        {
            DeviceManager.RefreshDevices();
            var newDevices = new List<string>();
            foreach (var ds in DeviceManager.DeviceStrings)
            {
                // A connection string that appears more than once in the shared list is offered
                // only once.
                if (!newDevices.Contains(ds.Item1))
                {
                    newDevices.Add(ds.Item1);
                }
            }

            DeviceSelection.ItemsSource = newDevices;
            try
            {
                var connection = DeviceManager.Settings.GetConnectionString(Index);
                if (newDevices.Contains(connection))
                    DeviceSelection.SelectedItem = connection;

                // If the saved string is absent, the first device is chosen; an empty list leaves
                // the selection null.
                if (DeviceSelection.SelectedItem == null && newDevices.Count > 0)
                {
                    DeviceSelection.SelectedItem = newDevices.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                Logging.Log.LogError(ex.Message);
            }
        }
    }

    internal void SequenceDevice()
    {
        try
        {
            if (FilterWheel?.Connected ?? false)
            {
                // The sequencer window opens non-modally and shares the connected wheel object.
                var ui = new SequenceUI(FilterWheel);
                ui.Show();
            }
            else
            {
                MessageBox.Show("Error", "The FilterWheel must be connected to use the sequencer.");
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error starting Sequencer", ex.Message);
            Logging.Log.LogError(ex.Message);
        }
    }

    internal void RemoveDevice()
    {
        try
        {
            if (FilterWheel != null)
            {
                // The wheel is disconnected before it is disposed; failures are only logged,
                // because this runs while the device is being removed.
                FilterWheel.Connected = false;
                FilterWheel.Dispose();
            }
        }
        catch (Exception ex)
        {
            Logging.Log.LogError(ex.Message);
        }
    }
}

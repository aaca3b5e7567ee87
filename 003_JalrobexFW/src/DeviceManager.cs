/*
 * Keeps the shared list of connectable filter wheels and the persisted settings used by the
 * controls. The static constructor creates the settings store and the device list, fills the list,
 * then builds an update checker from the assembly version. RefreshDevices rebuilds the list with
 * USB HID serial numbers first and serial port names after, tagging each with its connection mode.
 * DeviceSettings wraps an XML profile under a per-user data folder and stores the device count,
 * dark mode and one connection string per device index.
 */
using Avalonia;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;
using FilterWheelManager;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Jalrobex.FW;

/// <summary>
/// Brokers requests for device instances.
/// </summary>
internal static class DeviceManager
{
    static DeviceManager()
    {
        Settings = new DeviceSettings();
        // The list must exist before RefreshDevices runs, because that method clears and refills
        // it.
        DeviceStrings = new();
        RefreshDevices();
        updateChecker = new UpdateChecker(Assembly.GetExecutingAssembly().GetName().Version, "HSFWControl");
    }

    internal static ThemeVariant CurrentFluentThemeMode
    {
        get
        {
            // The theme variant in force for the application.
            return Application.Current.ActualThemeVariant;
        }
    }
    /// <summary>
    /// Each entry pairs a connection string (serial number or port name) with the mode used to open
    /// it.
    /// </summary>
    internal static List<Tuple<string, ConnectionModes>> DeviceStrings { get; }
    internal static UpdateChecker updateChecker;
    internal static DeviceSettings Settings;

    internal static void RefreshDevices()
    {
        // Clearing first makes repeated refreshes replace the list instead of appending to it.
        DeviceStrings.Clear();

        // Add USB pn HID devices.
        HSFWManager.FilterWheels.RefreshDevices();
        foreach (var sn in HSFWManager.SerialNumbers)
        {
            DeviceStrings.Add(new(sn, ConnectionModes.USB));
        }

        var ComPorts = SerialPort.GetPortNames();
        // Any port whose name contains /dev/ttyAMA0 is left out of the list.
        foreach (var port in ComPorts.Where(x => !x.Contains("/dev/ttyAMA0")))
        {
            DeviceStrings.Add(new(port, ConnectionModes.Serial));
        }
    }
}

internal class DeviceSettings
{
    // Internals
    private ASCOM.Tools.XMLProfile Profile;
    internal const string SettingsVersion = "v1";

    internal DeviceSettings()
    {
        // On Windows this resolves to
        // LocalApplicationData\Jalrobex\Settings\FilterWheel\v1\FWControl.xml; changing
        // SettingsVersion points to a different file, so values saved under the old version are no
        // longer read.
        Profile = new(Path.Combine(AlpacaDataPath, "FilterWheel", SettingsVersion, string.Format("FWControl.xml")));
    }
    internal int DeviceCount
    {
        get
        {
            // Returns 1 when nothing is stored; Convert.ToInt16 throws on stored text that is not
            // a number or lies outside the Int16 range.
            return Convert.ToInt16(Profile.GetValue("DeviceCount", $"1"));
        }
        set
        {
            Profile.WriteValue("DeviceCount", value.ToString());
        }
    }
    internal void SetConnectionString(int index, string connection)
    {
        Profile.WriteValue($"ConnectionString-{index}", connection);
    }
    internal string GetConnectionString(int index)
    {
        // Returns "Unknown" for an index with no saved string, which then matches no device in the
        // list.
        return Profile.GetValue($"ConnectionString-{index}", "Unknown");
    }
    internal bool DarkMode
    {
        get
        {
            // A missing or unparseable value counts as dark mode.
            if (bool.TryParse(Profile.GetValue("DarkMode", "true"), out bool b))
                return b;
            return true;
        }
        set
        {
            Profile.WriteValue("DarkMode", value.ToString());
        }
    }

    internal void Reset()
    {
        Profile.Clear();
    }

    internal static string AlpacaDataPath => Path.Combine(ApplicationDataPath, @"Settings/");
    private static string ApplicationDataPath
    {
        get
        {
            string folderBase;

            // Windows uses the local application data folder; other platforms use the
            // ApplicationData special folder.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                folderBase = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Jalrobex");
            else
                folderBase = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "Jalrobex");

            return folderBase;
        }
    }
}

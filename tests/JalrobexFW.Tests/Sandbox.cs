using System.Diagnostics;
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Jalrobex.FW;

[assembly: AvaloniaTestApplication(typeof(JalrobexFW.Tests.TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalrobexFW.Tests;

public class TestApp
{
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

/// <summary>
/// Per test: a fresh HOME (with .config and Documents, so settings and log land there), the
/// stand-in wheel settings, the app's static settings and logger re-created, and the message boxes
/// recorded.
/// </summary>
public sealed class Sandbox : IDisposable
{
    private readonly Dictionary<string, string> saved = new();
    public string Home { get; } = Directory.CreateTempSubdirectory("jfw-").FullName;
    public List<(string Title, string Text)> Boxes { get; } = new();

    public string SettingsFile => Path.Combine(Home, ".config", "Jalrobex", "Settings", "FilterWheel", "v1", "FWControl.xml");
    public string LogFile => Path.Combine(Home, "Documents", "Jalrobex", "Logs", "FilterWheel", "FW-Log.txt");

    public Sandbox(int wheels = 1, string updateUrl = null, bool unhomed = false)
    {
        Directory.CreateDirectory(Path.Combine(Home, ".config"));
        Directory.CreateDirectory(Path.Combine(Home, "Documents"));
        Set("HOME", Home);
        Set("XDG_CONFIG_HOME", null);
        Set("JALROBEX_FW_SIM_WHEELS", wheels.ToString());
        Set("JALROBEX_FW_SIM_UNHOMED", unhomed ? "1" : null);
        Set("JALROBEX_FW_UPDATE_URL", updateUrl ?? new Uri(Path.Combine(Home, "none.xml")).AbsoluteUri);
        typeof(Logging).TypeInitializer.Invoke(null, null);
        DeviceManager.Settings = new DeviceSettings();
        DeviceManager.updateChecker = new UpdateChecker(typeof(App).Assembly.GetName().Version, "HSFWControl");
        typeof(MainWindow).GetField("DeviceCount", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 1);
        MessageBox.Shown += OnBox;
    }

    private void OnBox(string title, string text) => Boxes.Add((title, text));

    public void Set(string name, string value)
    {
        if (!saved.ContainsKey(name)) saved[name] = Environment.GetEnvironmentVariable(name);
        Environment.SetEnvironmentVariable(name, value);
    }

    /// <summary>Puts a fake xdg-open first on PATH that writes its arguments to the returned file.</summary>
    public string FakeOpener()
    {
        var bin = Directory.CreateDirectory(Path.Combine(Home, "bin")).FullName;
        var record = Path.Combine(Home, "opened.txt");
        File.WriteAllText(Path.Combine(bin, "xdg-open"), $"#!/bin/sh\necho \"$@\" >> '{record}'\n");
        File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), (UnixFileMode)0b111_101_101);
        Set("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
        return record;
    }

    public void Dispose()
    {
        MessageBox.Shown -= OnBox;
        foreach (var kv in saved) Environment.SetEnvironmentVariable(kv.Key, kv.Value);
        try { Directory.Delete(Home, true); } catch { }
    }

    public static void Click(Control c) =>
        c.RaiseEvent(new RoutedEventArgs(c is MenuItem ? MenuItem.ClickEvent : Button.ClickEvent));

    public static MenuItem Menu(Window w, string header) =>
        w.GetLogicalDescendants().OfType<MenuItem>().Single(m => m.Header?.ToString() == header);

    /// <summary>Runs the user-interface loop until the condition holds or the time is up.</summary>
    public static bool Pump(Func<bool> until, int ms = 5000)
    {
        var sw = Stopwatch.StartNew();
        while (!until())
        {
            if (sw.ElapsedMilliseconds > ms) return false;
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(10);
        }
        return true;
    }

    public static MainWindow Open()
    {
        var w = new MainWindow();
        w.Show();
        return w;
    }
}

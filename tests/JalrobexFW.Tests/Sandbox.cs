using System.Diagnostics;
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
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
    /// <summary>Not started: it only tracks the open windows, as the running app's lifetime does.</summary>
    public static ClassicDesktopStyleApplicationLifetime Lifetime { get; } = new();

    /// <summary>Every window shown, in order (the lifetime, not started, doesn't track them).</summary>
    public static List<Window> Windows { get; } = new();

    public static AppBuilder BuildAvaloniaApp()
    {
        Window.WindowOpenedEvent.AddClassHandler(typeof(Window), (s, e) => Windows.Add((Window)s));
        // The session builds an App, and so a MainWindow, before each test: keep the files of
        // everything outside a Sandbox out of the real HOME.
        var home = Directory.CreateTempSubdirectory("jfw-app-").FullName;
        AppDomain.CurrentDomain.ProcessExit += (s, e) => Directory.Delete(home, true);
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("JALROBEX_FW_UPDATE_URL", "file:///nonexistent/none.xml");
        // The headless set-up leaves no lifetime, and the setter refuses one later; the app's
        // Settings dialog and message boxes look for the classic desktop lifetime.
        return AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions())
            .AfterSetup(b => typeof(Application).GetField("_applicationLifetime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(b.Instance, Lifetime));
    }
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

    /// <param name="updateXml">The version document the update check reads from this machine.</param>
    public Sandbox(int wheels = 1, string updateXml = null, bool unhomed = false)
    {
        var updateFile = Path.Combine(Home, "CurrentAppVersion.xml");
        if (updateXml != null) File.WriteAllText(updateFile, updateXml);
        Set("HOME", Home);
        Set("XDG_CONFIG_HOME", null);
        Set("JALROBEX_FW_SIM_WHEELS", wheels.ToString());
        Set("JALROBEX_FW_SIM_UNHOMED", unhomed ? "1" : null);
        Set("JALROBEX_FW_UPDATE_URL", new Uri(updateFile).AbsoluteUri);
        UseHome();
        DeviceManager.updateChecker = new UpdateChecker(typeof(App).Assembly.GetName().Version, "HSFWControl");
        MessageBox.Shown += OnBox;
    }

    public ClassicDesktopStyleApplicationLifetime Lifetime => TestApp.Lifetime;

    public T Find<T>() where T : Window => TestApp.Windows.OfType<T>().LastOrDefault(w => w.IsVisible);

    public MainWindow Open()
    {
        var w = new MainWindow();
        Lifetime.MainWindow = w;
        w.Show();
        return w;
    }

    /// <summary>Points the app's static log and settings at the current HOME; one wheel again.</summary>
    private static void UseHome()
    {
        const BindingFlags Static = BindingFlags.NonPublic | BindingFlags.Static;
        var home = Environment.GetEnvironmentVariable("HOME");
        Directory.CreateDirectory(Path.Combine(home, ".config"));
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        var logFolder = (string)typeof(Logging).GetProperty("GetLoggingPath", Static).GetValue(null);
        var log = new ASCOM.Tools.TraceLogger("FW-Log.txt", logFolder, "FilterWheel", true);
        log.SetMinimumLoggingLevel(ASCOM.Common.Interfaces.LogLevel.Information);
        typeof(Logging).GetProperty("Log", Static).SetValue(null, log);
        DeviceManager.Settings = new DeviceSettings();
        typeof(MainWindow).GetField("DeviceCount", Static).SetValue(null, 1);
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
        foreach (var w in TestApp.Windows) w.Close();
        TestApp.Windows.Clear();
        foreach (var kv in saved) Environment.SetEnvironmentVariable(kv.Key, kv.Value);
        UseHome();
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
            using var slice = new CancellationTokenSource(20);
            Dispatcher.UIThread.MainLoop(slice.Token);
        }
        return true;
    }
}

using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using DudesCabConfig.Desktop;

[assembly: AvaloniaTestApplication(typeof(DudesCabConfig.Tests.TestApp))]
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerTest)]
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DudesCabConfig.Tests;

/// <summary>
/// The program's start (Program.BuildAvaloniaApp with the classic desktop lifetime that
/// StartWithClassicDesktopLifetime gives it) on the headless platform. The headless session sets
/// the application up itself, so the lifetime goes into the builder's field that
/// SetupWithLifetime would fill.
/// </summary>
public class TestApp
{
    public static AppBuilder BuildAvaloniaApp()
    {
        var builder = AppBuilder.Configure<AppDesktop>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
        typeof(AppBuilder).GetField("_lifetime", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(builder, new ClassicDesktopStyleApplicationLifetime { ShutdownMode = ShutdownMode.OnExplicitShutdown });
        return builder;
    }
}

/// <summary>
/// No test reaches the real update server: unless a test serves one, the setting names a closed
/// loopback port.
/// </summary>
internal static class NoUpdateServer
{
    public static readonly string Url = ClosedPortUrl();

    [ModuleInitializer]
    internal static void Init() => Environment.SetEnvironmentVariable("DUDESCAB_SITE_URL", Url);

    private static string ClosedPortUrl()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return $"http://127.0.0.1:{port}/DudesCab";
    }
}

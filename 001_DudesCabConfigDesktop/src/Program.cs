using System;
using Avalonia;

namespace DudesCabConfig.Desktop;

class Program
{
    [STAThread]
    public static void Main(string[] args) => BuildAvaloniaApp()
        .StartWithClassicDesktopLifetime(args);

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<AppDesktop>()
            .UsePlatformDetect()
            .LogToTrace();
}

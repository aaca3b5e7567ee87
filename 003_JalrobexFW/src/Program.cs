/*
 * Starts the Avalonia desktop app with the App class, detecting the platform and logging to trace.
 */
using System;
using Avalonia;

namespace Jalrobex.FW;

class Program
{
    [STAThread]
    public static void Main(string[] args) => BuildAvaloniaApp()
    .StartWithClassicDesktopLifetime(args);


    public static AppBuilder BuildAvaloniaApp()
    => AppBuilder.Configure<App>()
 .UsePlatformDetect()
 .LogToTrace();
}

using System.Reflection;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using Avalonia.VisualTree;
using DudesCabConfig.Desktop;
using DudesCabConfig.ViewModels;
using DialogHostAvalonia;
using MsBox.Avalonia.Controls;
using Xunit;

namespace DudesCabConfig.Tests;

/// <summary>What a start showed: splash texts, message boxes and the warning window.</summary>
internal class StartRecord
{
    public List<string> Messages { get; } = [];
    public List<string> Boxes { get; } = [];
    public bool Warned { get; set; }
    public MainWindow? MainWindow { get; set; }
}

/// <summary>
/// Follows the start on the UI thread as a user would: answers each message box drawn in the
/// splash, closes the warning window, and returns once the main window has taken over.
/// </summary>
internal static class StartDriver
{
    public static string DataPath
    {
        get
        {
            var assembly = typeof(AppDesktop).Assembly;
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                assembly.GetCustomAttribute<AssemblyCompanyAttribute>()!.Company,
                assembly.GetCustomAttribute<AssemblyProductAttribute>()!.Product);
        }
    }

    public static StartRecord RunToMainWindow(Func<string, string> answer)
    {
        var lifetime = (IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!;
        var record = new StartRecord();
        var answered = new HashSet<object>();
        SplashScreen? splash = null;
        var deadline = DateTime.UtcNow.AddSeconds(90);
        while (lifetime.MainWindow is not MainWindow)
        {
            Assert.True(DateTime.UtcNow < deadline, "the start did not reach the main window");
            if (lifetime.MainWindow is SplashScreen shown && shown != splash)
            {
                splash = shown;
                var vm = (SplashScreenViewModel)splash.DataContext!;
                vm.PropertyChanged += (_, _) => record.Messages.Add(vm.Message);
            }
            // a box stays in the tree for a moment once answered: one answer per dialog
            var host = splash?.GetVisualDescendants().OfType<DialogHost>().FirstOrDefault(H => H.IsOpen && H.CurrentSession != null);
            var box = host?.GetVisualDescendants().OfType<MsBoxStandardView>().FirstOrDefault(B => B.IsEffectivelyVisible);
            if (box != null && answered.Add(host!.CurrentSession!))
            {
                string text = string.Join("\n", box.GetVisualDescendants().OfType<TextBox>().Select(T => T.Text).Where(T => !string.IsNullOrEmpty(T)));
                record.Boxes.Add(text);
                string choice = answer(text);
                Click(box.GetVisualDescendants().OfType<Button>().First(B => B.IsEffectivelyVisible && B.Content as string == choice));
            }
            foreach (var warning in lifetime.Windows.OfType<JesusWarnWindow>().Where(W => W.IsVisible))
            {
                if (warning.GetVisualDescendants().OfType<Button>().FirstOrDefault() is { } close && answered.Add(warning))
                {
                    record.Warned = true;
                    Click(close);
                    break;
                }
            }
            Thread.Sleep(20);
            Dispatcher.UIThread.RunJobs();
        }
        Assert.False(splash?.IsVisible, "the splash stays open");
        record.MainWindow = (MainWindow)lifetime.MainWindow;
        return record;
    }

    private static void Click(Button button) =>
        ControlAutomationPeer.CreatePeerForElement(button).GetProvider<IInvokeProvider>()!.Invoke();
}

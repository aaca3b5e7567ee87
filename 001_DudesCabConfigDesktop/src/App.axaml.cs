using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Logging;
using Avalonia.Markup.Xaml;
using DudesCabConfig.Interfaces;
using DudesCabConfig.Utils;
using DudesCabConfig.ViewModels;

namespace DudesCabConfig;

public partial class App : Application
{
    protected ICardCommunication? _cardComm;
    protected ICardCommunication? _debugCardComm;
    protected DudesCabVersions _localVersions = new();
    protected ILogSink? _logSink;
    protected ISettingsManager? _settingsManager;
    protected Settings _settings = new();

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = new MainWindow();
            desktop.MainWindow.Show();
        }

        base.OnFrameworkInitializationCompleted();
    }
}

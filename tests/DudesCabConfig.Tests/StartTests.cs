using System.Text.Json;
using Avalonia.Headless.XUnit;
using Xunit;

namespace DudesCabConfig.Tests;

public class StartTests
{
    [AvaloniaFact]
    public void OfflineStartShowsTheOfflineBoxThenTheMainWindow()
    {
        var record = StartDriver.RunToMainWindow(_ => "OK");

        Assert.True(record.MainWindow!.IsVisible);
        Assert.Equal(["The update server can't be reached: the configurator starts in offline mode."], record.Boxes);
        string data = StartDriver.DataPath;
        Assert.True(Directory.Exists(Path.Combine(data, "distant")));
        Assert.True(Directory.Exists(Path.Combine(data, "local", "firmwares")));
        Assert.Equal("1.0.0", JsonDocument.Parse(File.ReadAllText(Path.Combine(data, "local", "dude_versions.json")))
            .RootElement.GetProperty("Configurator").GetProperty("Version").GetString());
        Assert.True(File.Exists(Path.Combine(data, "DudesCabConfigSettings.json")));
        var report = JsonDocument.Parse(File.ReadAllText(Path.Combine(data, "MissingTranslations.json"))).RootElement;
        Assert.Equal(5, report.GetArrayLength());
        Assert.All(report.EnumerateArray(), L => Assert.Equal(0, L.GetProperty("MissingTranslations").GetArrayLength()));
    }
}

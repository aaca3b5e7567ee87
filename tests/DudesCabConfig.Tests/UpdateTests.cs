using System.Text.Json;
using DudesCabConfig.Utils;
using Xunit;
using static DudesCabConfig.Utils.DudesCabVersions;

namespace DudesCabConfig.Tests;

public class UpdateTests
{
    private static readonly string Data = StartDriver.DataPath;
    private static string Local(string path) => Path.Combine(Data, "local", path);

    public UpdateTests()
    {
        // every start begins from an empty data folder
        if (Directory.Exists(Data)) Directory.Delete(Data, true);
        Directory.CreateDirectory(Local("firmwares"));
    }

    private static DudesCabVersions Remote(string configurator, params string[] firmwares) => new()
    {
        Configurator = new() { Version = configurator, File = "setup/DudesCabConfig-Setup.exe" },
        ConfiguratorInstallExeWin = "installer-that-never-runs",
        ConfiguratorInstallArgsWin = "[package] /CLOSEAPPLICATIONS",
        Firmwares = [.. firmwares.Select(V => new VersionDescriptor { Version = V, File = $"firmwares/{V}/dude_firmware.uf2" })],
        DirectOutput = new() { Version = "1.2.0", File = "directoutput.zip" },
        DirectoutputOfficialSync = true,
        DirectoutputReleasesUrl = "https://releases.example/directoutput",
        Languages = new() { Version = "2", File = "languages.zip" },
    };

    private static UpdateServer Serving(DudesCabVersions versions)
    {
        var server = new UpdateServer(versions);
        foreach (var firmware in versions.Firmwares) server.Serve(firmware.File, [0x55, 0xF2, (byte)firmware.Version[^1]]);
        server.Serve("directoutput.zip", UpdateServer.Zip("DirectOutput.dll", "do 1.2.0"));
        server.Serve("languages.zip", UpdateServer.Zip("lang.txt", "languages 2"));
        return server;
    }

    private static void WriteLocal(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Local(path))!);
        File.WriteAllText(Local(path), text);
    }

    [Fact]
    public async Task UpToDateConfiguratorSyncsFirmwaresDirectOutputAndLanguages()
    {
        using var server = Serving(Remote("1.0.0", "1.9.6", "1.9.3"));
        WriteLocal("firmwares/1.9.0/dude_firmware.uf2", "old");
        WriteLocal("directoutput/old.dll", "old");

        var record = await server.StartApp(_ => "OK");

        Assert.Contains("Configurator 1.0.0 is up to date.", record.Messages);
        Assert.Equal(["Updates done.\nFirmwares added: 1.9.6, 1.9.3\nFirmwares removed: 1.9.0\nDirectOutput: 1.2.0\nLanguages: 2\nA new DirectOutput is installed: update it on your cabinet."], record.Boxes);
        Assert.Equal([0x55, 0xF2, (byte)'3'], File.ReadAllBytes(Local("firmwares/1.9.3/dude_firmware.uf2")));
        Assert.True(File.Exists(Local("firmwares/1.9.6/dude_firmware.uf2")));
        Assert.False(Directory.Exists(Local("firmwares/1.9.0")));
        Assert.Equal(["DirectOutput.dll", "version.txt"], Directory.GetFiles(Local("directoutput")).Select(Path.GetFileName).Order());
        Assert.Equal("1.2.0", File.ReadAllText(Local("directoutput/version.txt")));
        Assert.Equal("languages 2", File.ReadAllText(Local("languages/lang.txt")));
        Assert.Equal("2", File.ReadAllText(Local("languages/version.txt")));
        var inventory = JsonSerializer.Deserialize<DudesCabVersions>(File.ReadAllText(Local("dude_versions.json")))!;
        Assert.Equal(["1.9.3", "1.9.6"], inventory.Firmwares.Select(F => F.Version));
        Assert.Equal("1.2.0", inventory.DirectOutput.Version);
        Assert.True(inventory.DirectoutputOfficialSync);
        Assert.Equal("https://releases.example/directoutput", inventory.DirectoutputReleasesUrl);
        Assert.True(File.Exists(Path.Combine(Data, "DudesCabConfigSettings.json")));

        // the next start finds everything in place: nothing more is downloaded or reported
        var again = await server.StartApp(_ => "OK");
        Assert.Empty(again.Boxes);
        Assert.Equal(6, server.Requests.Count);
        Assert.Equal("dude_versions.json", server.Requests[^1]);
    }

    [Fact]
    public async Task NewerConfiguratorAnsweredNoWarnsAndSkipsTheOtherChecks()
    {
        using var server = Serving(Remote("1.0.1", "1.9.3"));

        var record = await server.StartApp(_ => "No");

        Assert.Equal(["Configurator 1.0.1 is available. Install it now?"], record.Boxes);
        Assert.True(record.Warned);
        Assert.Equal(["dude_versions.json"], server.Requests);
        Assert.DoesNotContain("Checking the firmwares...", record.Messages);
        Assert.False(Directory.Exists(Local("firmwares/1.9.3")));
    }

    [Fact]
    public async Task NewerConfiguratorAnsweredYesWithAFailedDownloadShowsTheError()
    {
        using var server = Serving(Remote("1.0.1", "1.9.3")); // the installer itself is not served

        var record = await server.StartApp(text => text.StartsWith("Configurator") ? "Yes" : "OK");

        Assert.Equal(["Configurator 1.0.1 is available. Install it now?", "The configurator update could not be downloaded."], record.Boxes);
        Assert.False(record.Warned);
        Assert.Equal(["dude_versions.json", "setup/DudesCabConfig-Setup.exe"], server.Requests);
        Assert.Empty(Directory.GetFiles(Path.Combine(Data, "distant")));
    }

    [Fact]
    public async Task ForceUpdateDownloadsEverythingAgainAndIsSavedBackAsFalse()
    {
        using var server = Serving(Remote("1.0.0", "1.9.3"));
        WriteLocal("firmwares/1.9.3/dude_firmware.uf2", "old");
        WriteLocal("directoutput/version.txt", "1.2.0");
        WriteLocal("languages/version.txt", "2");
        File.WriteAllText(Path.Combine(Data, "DudesCabConfigSettings.json"), """{ "Language": "fr-FR", "ForceUpdate": true }""");

        var record = await server.StartApp(_ => "OK");

        Assert.Equal(["dude_versions.json", "firmwares/1.9.3/dude_firmware.uf2", "directoutput.zip", "languages.zip"], server.Requests);
        Assert.Single(record.Boxes);
        Assert.StartsWith("Mises à jour terminées.\nFirmwares ajoutés : 1.9.3\n", record.Boxes[0]);
        Assert.Equal([0x55, 0xF2, (byte)'3'], File.ReadAllBytes(Local("firmwares/1.9.3/dude_firmware.uf2")));
        var settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(Data, "DudesCabConfigSettings.json"))).RootElement;
        Assert.False(settings.GetProperty("ForceUpdate").GetBoolean());
        Assert.Equal("fr-FR", settings.GetProperty("Language").GetString());
    }
}

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Jalrobex.FW;
using static JalrobexFW.Tests.Sandbox;

namespace JalrobexFW.Tests;

public class UpdatesTests
{
    const string Url = "http://downloads.example/fw/setup";

    static string Doc(string version) =>
        $"<versionGetter><Other><version>99.0</version><url>x</url></Other><HSFWControl><version>{version}</version><url>{Url}</url></HSFWControl></versionGetter>";

    static Updates OpenUpdates(Sandbox sb)
    {
        Assert.True(Pump(() => DeviceManager.updateChecker.SearchComplete));
        var w = sb.Open();
        Click(Menu(w, "Check for Updates"));
        var u = sb.Find<Updates>();
        Assert.True(Pump(() => u.FoundMessage.IsVisible));
        return u;
    }

    [AvaloniaFact]
    public void A_newer_version_offers_download_through_the_browser()
    {
        using var sb = new Sandbox(updateXml: Doc("9.1.0"));
        var u = OpenUpdates(sb);
        Assert.Equal("Current Version: 2.4.0.0", u.CurrentVersion.Content);
        Assert.Equal("Latest Version: 9.1.0", u.LatestVersion.Content);
        Assert.StartsWith("New Version Available", u.FoundMessage.Content.ToString());
        Assert.True(u.Download.IsVisible);
        var opened = sb.FakeOpener();
        Click(u.Download);
        Assert.True(Pump(() => File.Exists(opened)));
        Assert.Equal(Url, File.ReadAllText(opened).Trim());
        Assert.Empty(sb.Boxes);

        sb.Set("PATH", sb.Home);
        Click(u.Download);
        Assert.Equal(("Error", "No browser found, try opening " + Url), sb.Boxes.Single());
    }

    [AvaloniaFact]
    public void A_link_that_is_no_web_address_is_not_opened()
    {
        using var sb = new Sandbox(updateXml: Doc("9.1.0").Replace(Url, "downloads.example/fw/setup"));
        var u = OpenUpdates(sb);
        var opened = sb.FakeOpener();
        Click(u.Download);
        Assert.False(File.Exists(opened));
        Assert.StartsWith("Failed to open, try opening downloads.example/fw/setup", sb.Boxes.Single().Text);
    }

    [AvaloniaFact]
    public void The_current_version_finds_no_new_one()
    {
        using var sb = new Sandbox(updateXml: Doc("2.4.0.0"));
        var u = OpenUpdates(sb);
        Assert.Equal("Latest Version: 2.4.0.0", u.LatestVersion.Content);
        Assert.Equal("No new versions found.", u.FoundMessage.Content);
        Assert.False(u.Download.IsVisible);
        Click(u.GetLogicalDescendants().OfType<Button>().Single(b => b.Content is "Close"));
        Assert.False(u.IsVisible);
    }
}

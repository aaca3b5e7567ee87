using DudesCabConfig.Desktop.InterfacesImpl;
using DudesCabConfig.Interfaces;
using Xunit;

namespace DudesCabConfig.Tests;

public class ProtocolRemapperTests
{
    private static CommandCode? Remap(ProtocolRemapper remapper, int code, string version) =>
        remapper.Remap((CommandCode)code, Version.Parse(version));

    [Fact]
    public void AdminCodeFollowsTheTableOfTheBoardVersion()
    {
        var admin = new AdminProtocolRemapper();
        Assert.Equal((CommandCode)4, Remap(admin, 100, "1.9.0"));
        Assert.Equal((CommandCode)4, Remap(admin, 100, "1.9.2"));
        Assert.Equal((CommandCode)6, Remap(admin, 100, "1.9.3"));
        Assert.Equal((CommandCode)7, Remap(admin, 100, "1.9.6"));
        Assert.Equal((CommandCode)7, Remap(admin, 100, "2.0.1"));
    }

    [Fact]
    public void PwmCodeOnEachVersion()
    {
        var pwm = new PwmOutputsProtocolRemapper();
        Assert.Equal((CommandCode)3, Remap(pwm, 113, "1.9.0"));
        Assert.Equal((CommandCode)6, Remap(pwm, 113, "1.9.3"));
        Assert.Equal((CommandCode)7, Remap(pwm, 113, "1.9.6"));
    }

    [Fact]
    public void MxHasNoCodeBelowItsFirstTable()
    {
        var mx = new MxOutputsProtocolRemapper();
        Assert.Null(Remap(mx, 116, "1.9.0"));
        Assert.Equal((CommandCode)7, Remap(mx, 116, "1.9.3"));
        Assert.Equal((CommandCode)11, Remap(mx, 117, "1.9.3"));
    }

    [Fact]
    public void CodeTheTableDoesNotListHasNoCode()
    {
        Assert.Equal((CommandCode)2, Remap(new AdminProtocolRemapper(), 2, "1.9.0"));
        Assert.Null(Remap(new AdminProtocolRemapper(), 2, "1.9.3"));
        Assert.Null(Remap(new PwmOutputsProtocolRemapper(), 100, "1.9.6"));
    }
}

using Xunit;

namespace HidSharp.Tests;

public class HidStreamTests
{
    // The calls 002 makes on the FT260, in its order: open, set and get a feature report, write
    // a report, read the answer, dispose.
    [Fact]
    public void OpenedStream_SetsAndGetsFeature_WritesAndReads()
    {
        HidDevice device = new LoopbackDevice();

        HidStream stream = device.Open();
        stream.SetFeature(new byte[] { 0xA1, 0x20 });
        var feature = new byte[LoopbackDevice.ReportLength];
        stream.GetFeature(feature);
        stream.Write(new byte[] { 0xD0, 0x30, 0x06, 0x01, 0x55 });
        var answer = new byte[LoopbackDevice.ReportLength];
        int count = stream.Read(answer);
        stream.Dispose();

        Assert.Equal(new byte[] { 0xA1, 0x20 }, feature[..2]);
        Assert.Equal(5, count);
        Assert.Equal(new byte[] { 0xD0, 0x30, 0x06, 0x01, 0x55 }, answer[..5]);
    }

    // Writes longer than the device's report are cut to it; a read into a shorter buffer keeps
    // what fits; Read() sizes its array to the report read.
    [Fact]
    public void Reports_AreCutToReportLengthAndBuffer()
    {
        using HidStream stream = new LoopbackDevice().Open();

        stream.Write(Enumerable.Range(1, 20).Select(i => (byte)i).ToArray());
        var small = new byte[3];
        int count = stream.Read(small);
        stream.Write(new byte[] { 9, 8 });

        Assert.Equal(3, count);
        Assert.Equal(new byte[] { 1, 2, 3 }, small);
        Assert.Equal(new byte[] { 9, 8 }, stream.Read());
    }

    [Fact]
    public void Read_WithNothingToRead_TimesOut()
    {
        using HidStream stream = new LoopbackDevice().Open();
        stream.ReadTimeout = 50;

        Assert.Throws<TimeoutException>(() => stream.Read(new byte[8]));
    }

    [Fact]
    public void ClosedStream_FailsReadsAndWrites()
    {
        HidStream stream = new LoopbackDevice().Open();
        stream.Dispose();

        Assert.Throws<IOException>(() => stream.Read(new byte[8]));
        Assert.Throws<IOException>(() => stream.Write(new byte[] { 1 }));
    }

    [Fact]
    public void BadBuffers_AreRefused()
    {
        using HidStream stream = new LoopbackDevice().Open();

        Assert.Throws<ArgumentNullException>(() => stream.Write(null));
        Assert.Throws<ArgumentOutOfRangeException>(() => stream.Read(new byte[4], 2, 3));
    }
}

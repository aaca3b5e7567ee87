using Xunit;

namespace HidSharp.Tests;

// The report lengths Open and the hidraw stream rest on.
public class ReportDescriptorTests
{
    [Fact]
    public void NumberedReports_LongestPerKindCountsIdByte()
    {
        byte[] descriptor =
        {
            0x06, 0x00, 0xFF,       // Usage Page (vendor)
            0x09, 0x01,             // Usage
            0xA1, 0x01,             // Collection (application)
            0x75, 0x08,             //   Report Size 8
            0x85, 0xC0,             //   Report ID 0xC0
            0x95, 0x03,             //   Report Count 3
            0xB1, 0x02,             //   Feature: 3 bytes
            0x85, 0xD0,             //   Report ID 0xD0
            0xA4,                   //   Push
            0x95, 0x3F,             //   Report Count 63
            0x91, 0x02,             //   Output: 63 bytes
            0xB4,                   //   Pop (count back to 3)
            0x81, 0x02,             //   Input: 3 bytes
            0x81, 0x02,             //   Input: 3 more bytes in the same report
            0xC0,                   // End Collection
        };

        var parser = new ReportDescriptor(descriptor);

        Assert.True(parser.ReportsUseID);
        Assert.Equal(1 + 6, parser.MaxInputReportLength);
        Assert.Equal(1 + 63, parser.MaxOutputReportLength);
        Assert.Equal(1 + 3, parser.MaxFeatureReportLength);
    }

    [Fact]
    public void UnnumberedReports_StillCountIdByte_AndRoundBitsUp()
    {
        byte[] descriptor =
        {
            0x75, 0x01,             // Report Size 1
            0x95, 0x0C,             // Report Count 12: 12 bits
            0x81, 0x02,             // Input
        };

        var parser = new ReportDescriptor(descriptor);

        Assert.False(parser.ReportsUseID);
        Assert.Equal(1 + 2, parser.MaxInputReportLength);
        Assert.Equal(0, parser.MaxOutputReportLength);
    }
}

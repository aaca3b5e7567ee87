using HidSharp.Reports;
using HidSharp.Reports.Items;
using Xunit;

namespace HidSharp.Tests;

public class ReportTests
{
    static Report MakeReport(out DataItem signed, out DataItem nibble)
    {
        signed = new DataItem { ElementBits = 8, ElementCount = 2, Flags = DataItemFlags.Variable,
                                IsLogicalSigned = true, LogicalMinimum = -100, LogicalMaximum = 100 };
        nibble = new DataItem { ElementBits = 4, ElementCount = 1, Flags = DataItemFlags.Variable,
                                LogicalMinimum = 0, LogicalMaximum = 15 };
        var report = new Report { ReportID = 0xC0 };
        report.DataItems.Add(signed);
        report.DataItems.Add(nibble);
        return report;
    }

    // A report is written item by item after its ID and read back to the same values.
    [Fact]
    public void Report_WritesAndReadsItsValues()
    {
        var report = MakeReport(out _, out _);
        int[] values = { -1, 42, 9 };

        byte[] buffer = report.Write((data, bitOffset, item, itemIndex) =>
        {
            for (int i = 0; i < item.ElementCount; i++)
            {
                item.WriteLogical(data, bitOffset, i, values[itemIndex * 2 + i]);
            }
        });
        var read = new List<int>();
        report.Read(buffer, 0, value => read.Add(value.GetLogicalValue()));

        Assert.Equal(new byte[] { 0xC0, 0xFF, 42, 9 }, buffer);
        Assert.Equal(values, read);
    }

    [Fact]
    public void DataConvert_MapsLogicalAndPhysicalRanges()
    {
        MakeReport(out var signed, out var nibble);
        signed.PhysicalMinimum = 0;
        signed.PhysicalMaximum = 20;

        Assert.Equal(-1, DataConvert.LogicalFromRaw(signed, 0xFF));
        Assert.Equal(0xFFu, DataConvert.RawFromLogical(signed, -1));
        Assert.Equal(10.0, DataConvert.PhysicalFromLogical(signed, 0));
        Assert.Equal(50, DataConvert.LogicalFromPhysical(signed, 15.0));
        Assert.True(double.IsNaN(DataConvert.PhysicalFromLogical(signed, 101)));
        Assert.True(DataConvert.IsLogicalOutOfRange(nibble, -1));
    }
}

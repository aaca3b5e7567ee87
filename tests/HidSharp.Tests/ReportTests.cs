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

    // An array item's value lands at the data index that its logical value maps to: 1..4 gives 0..3.
    [Fact]
    public void ArrayItem_ReadsTheDataIndexOfItsLogicalValue()
    {
        var keys = new DataItem { ElementBits = 8, ElementCount = 1, Flags = DataItemFlags.None,
                                  LogicalMinimum = 1, LogicalMaximum = 4 };
        var report = new Report { ReportID = 0xC0 };
        report.DataItems.Add(keys);
        var read = new List<int>();

        report.Read(new byte[] { 0xC0, 3 }, 0, value => read.Add(value.DataIndex));

        Assert.Equal(new[] { 2 }, read);
    }

    sealed class OneUsage : Indexes
    {
        public override int Count => 1;
    }

    // Each input report keeps its own value slots, so parsing the second leaves the first's values.
    [Fact]
    public void InputParser_KeepsEachReportsValuesApart()
    {
        var device = new DeviceItem();
        foreach (byte id in new byte[] { 1, 2 })
        {
            var report = new Report { ReportID = id, ReportType = ReportType.Input };
            report.DataItems.Add(new DataItem { ElementBits = 8, ElementCount = 1, Flags = DataItemFlags.Variable,
                                                LogicalMaximum = 255, Usages = new OneUsage() });
            device.Reports.Add(report);
        }
        var parser = device.CreateDeviceItemInputParser();

        parser.TryParseReport(new byte[] { 1, 5 }, 0, device.Reports[0]);
        parser.TryParseReport(new byte[] { 2, 7 }, 0, device.Reports[1]);

        Assert.Equal(5, parser.GetValue(0).GetLogicalValue());
        Assert.Equal(7, parser.GetValue(1).GetLogicalValue());
    }

    // A positive value whose top bit is set in its fewest bytes still reads back positive.
    [Fact]
    public void EncodedItem_SignedValueReadsBackTheSame()
    {
        var item = new EncodedItem { ItemType = ItemType.Global, TagForGlobal = GlobalItemTag.LogicalMaximum };

        item.DataValueSigned = 200;

        Assert.Equal(200, item.DataValueSigned);
    }
}

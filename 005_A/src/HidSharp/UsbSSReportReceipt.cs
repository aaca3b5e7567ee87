/*
 * Represents a receipt covering a contiguous, inclusive range of report numbers from StartReport
 * to EndReport. Numbers inside the range map to their offset from StartReport, and other numbers
 * fall through to the base class.
 */
namespace HidSharp
{
    using System.Collections.Generic;

    public sealed class UsbSSReportReceipt : UsbReportReceipt
    {
        public UsbSSReportReceipt() { }

        public UsbSSReportReceipt(uint start, uint end)
        {
            StartReport = start;
            EndReport = end;
        }

        public override bool IsReport(uint report, out int index)
        {
            if (report >= StartReport && report <= EndReport)
            {
                // With a range of 10..14, report 12 gives index 2.
                index = (int)(report - StartReport);
                return true;
            }

            return base.IsReport(report, out index);
        }

        public override IEnumerable<uint> GetReports(int expectedCount)
        {
            // Yields at most one report. Over 10..14, expectedCount 3 gives 13, while 5 or a
            // negative count yields nothing.
            if (expectedCount >= 0 && expectedCount < Count)
            {
                yield return (uint)(StartReport + expectedCount);
            }
        }

        public uint StartReport { get; set; }
        public uint EndReport { get; set; }

        /// <summary>
        /// The count is inclusive, so 10..14 gives 5.
        /// </summary>
        public override int Count { get { return (int)(EndReport - StartReport) + 1; } }
    }
}

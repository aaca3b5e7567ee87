/*
 * Represents a whole device's descriptor: a top-level collection item that also owns a list of
 * reports. The report collection keeps each report's DeviceItem pointing back at this item. It
 * sets the link on insert, clears it on remove or clear, and refuses in-place replacement. The
 * input, output and feature views filter that list by report type each time they are enumerated.
 * Parsing is handed to a new DeviceItemInputParser built around this item.
 */
namespace HidSharp
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    public sealed class DeviceItem : DescriptorCollectionItem
    {
        ReportCollection _reports;

        public DeviceItem()
        {
            _reports = new ReportCollection(this);
        }

        public DeviceItemInputParser CreateDeviceItemInputParser()
        {
            return new DeviceItemInputParser(this);
        }

        public IList<Report> Reports
        {
            get { return _reports; }
        }

        public IEnumerable<Report> InputReports
        {
            // This is a lazy filter over Reports, so reports added later appear on the next
            // enumeration.
            get { return Reports.Where(report => report.ReportType == ReportType.Input); }
        }

        public IEnumerable<Report> OutputReports
        {
            get { return Reports.Where(report => report.ReportType == ReportType.Output); }
        }

        public IEnumerable<Report> FeatureReports
        {
            get { return Reports.Where(report => report.ReportType == ReportType.Feature); }
        }

        sealed class ReportCollection : Collection<Report>
        {
            DeviceItem _item;

            public ReportCollection(DeviceItem item)
            {
                _item = item;
            }

            protected override void ClearItems()
            {
                foreach (var report in this)
                {
                    report.DeviceItem = null;
                }

                base.ClearItems();
            }

            protected override void InsertItem(int index, Report report)
            {
                // A report must be non-null and not already attached to a device item.
                Throw.If.Null(report).False(report.DeviceItem == null);

                report.DeviceItem = _item;
                base.InsertItem(index, report);
            }

            protected override void RemoveItem(int index)
            {
                this[index].DeviceItem = null;
                base.RemoveItem(index);
            }

            protected override void SetItem(int index, Report report)
            {
                // Replacement is refused so that no DeviceItem back link is left pointing at the
                // wrong owner. Remove the report and then insert the new one instead.
                throw new NotSupportedException();
            }
        }
    }
}

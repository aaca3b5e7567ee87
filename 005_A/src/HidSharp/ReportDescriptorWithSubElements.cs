/*
 * Root of a parsed descriptor, which owns the list of reports in addition to child elements and
 * exposes filtered views by report type. It maintains each report's Parent the same way as its
 * sub-element list. CreateCompiledState builds decoding state from the input reports present at
 * that moment, so reports added or removed later are not seen by that state.
 */
using System.Collections.Generic;
using System.Linq;

namespace HidSharp
{
    public sealed class ReportDescriptorWithSubElements : ElementWithSubElements
    {
        ReportsWrapper _reports;

        public ReportDescriptorWithSubElements()
        {
            _reports = new ReportsWrapper(this);
        }

        /// <summary>
        /// Each call builds a fresh, independent CompiledState.
        /// </summary>
        public CompiledState CreateCompiledState()
        {
            return new CompiledState(this);
        }
        
        public IList<ReportDescriptor> Reports
        {
            get
            {
                return _reports;
            }
        }

        /// <summary>
        /// The filter is lazy, so each enumeration reflects the current Reports list in its order.
        /// </summary>
        public IEnumerable<ReportDescriptor> InputReports
        {
            get
            {
                return Reports.Where(report => report.ReportType == ReportType.Input);
            }
        }

        public IEnumerable<ReportDescriptor> FeatureReports
        {
            get
            {
                return Reports.Where(report => report.ReportType == ReportType.Feature);
            }
        }

        public IEnumerable<ReportDescriptor> OutputReports
        {
            get
            {
                return Reports.Where(report => report.ReportType == ReportType.Output);
            }
        }

        /// <summary>
        /// Inserting requires a report without a parent, and removal and clearing detach reports.
        /// Replacing a report with the same report keeps it attached.
        /// </summary>
        sealed class ReportsWrapper : System.Collections.ObjectModel.Collection<ReportDescriptor>
        {
            ReportDescriptorWithSubElements _item;

            public ReportsWrapper(ReportDescriptorWithSubElements item)
            {
                _item = item;
            }

            /// <summary>
            /// Detaches every report before the list is emptied.
            /// </summary>
            protected override void ClearItems()
            {
                foreach (var report in this)
                {
                    report.Parent = null;
                }
                
                base.ClearItems();
            }

            protected override void InsertItem(int index, ReportDescriptor item)
            {
                Check.IsNotNull(item);
                Check.IsTrue(item.Parent == null);
                item.Parent        = _item;
                base.InsertItem(index, item);
            }

            protected override void SetItem(int index, ReportDescriptor item)
            {
                Check.IsNotNull(item);
                Check.IsTrue(item.Parent == null || item == this[index]);
                this[index].Parent = null;
                item.Parent        = _item;
                base.SetItem(index, item);
            }

            protected override void RemoveItem(int index)
            {
                this[index].Parent = null;
                base.RemoveItem(index);
            }
        }
    }
}

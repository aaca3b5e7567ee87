/*
 * Represents a device item that owns an ordered list of reports and offers views of that list
 * filtered by report type. The nested ReportCollection keeps each report's DeviceItem
 * back-reference in step with membership. Inserting a report sets the back-reference to the owner,
 * and removing, clearing or replacing a report resets it to null. A report that already has an
 * owner is rejected on insert, so through this collection a report sits in only one DeviceItem's
 * list at a time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace A
{
	public sealed class DeviceItem : DescriptorCollectionItem
	{
		private ReportCollection _reports;

		public DeviceItem()
		{
			this._reports = new ReportCollection(this);
		}

		public DeviceItemInputParser CreateDeviceItemInputParser()
		{
			return new DeviceItemInputParser(this);
		}

		public IList<Report> Reports
		{
			get
			{
				return this._reports;
			}
		}

		public IEnumerable<Report> InputReports
		{
			get
			{
				IList<Report> reports = this.Reports;
				// The filter is lazy, so it reflects the list at enumeration time rather than at
				// the moment the property was read.
				return reports.Where(report => (int)report.ReportType == CUT.YY(2200));
			}
		}

		public IEnumerable<Report> OutputReports
		{
			get
			{
				IList<Report> reports = this.Reports;
				return reports.Where(report => (int)report.ReportType == CUT.YY(2204));
			}
		}

		public IEnumerable<Report> FeatureReports
		{
			get
			{
				IList<Report> reports = this.Reports;
				return reports.Where(report => (int)report.ReportType == CUT.YY(2208));
			}
		}

		private sealed class ReportCollection : Collection<Report>
		{
			private DeviceItem _deviceItem;

			public ReportCollection(DeviceItem deviceItem)
			{
				this._deviceItem = deviceItem;
			}

			protected override void ClearItems()
			{
				foreach (Report item in this)
				{
					item.DeviceItem = null;
				}

				base.ClearItems();
			}

			protected override void InsertItem(int index, Report item)
			{
				Throw.If.Null(item).False(item.DeviceItem == null);
				item.DeviceItem = this._deviceItem;
				base.InsertItem(index, item);
			}

			protected override void RemoveItem(int index)
			{
				base[index].DeviceItem = null;
				base.RemoveItem(index);
			}

			protected override void SetItem(int index, Report item)
			{
				// Replacing an item with itself is allowed although it already has an owner; its
				// owner is cleared and then set again, so it stays owned.
				Throw.If.Null(item).False(item.DeviceItem == null || item == base[index]);
				base[index].DeviceItem = null;
				item.DeviceItem = this._deviceItem;
				base.SetItem(index, item);
			}
		}
	}
}

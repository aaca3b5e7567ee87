namespace HidSharp
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Usage, string and designator lists never return null; an unset list reads as the shared
    /// empty receipt.
    /// </summary>
    public class DescriptorItem
    {
        /// <summary>
        /// Shared read-only list, so leaf items cannot be given children.
        /// </summary>
        static readonly IList<DescriptorItem> NoChildren = new ReadOnlyCollection<DescriptorItem>(new DescriptorItem[0]);

        UsbReportReceipt _usages;
        UsbReportReceipt _strings;
        UsbReportReceipt _designators;

        public virtual IList<DescriptorItem> ChildItems
        {
            get { return NoChildren; }
        }

        public DescriptorCollectionItem ParentItem
        {
            get;
            internal set;
        }

        public UsbReportReceipt Usages
        {
            get { return _usages ?? UsbReportReceipt.Empty; }
            set { _usages = value; }
        }

        public UsbReportReceipt Strings
        {
            get { return _strings ?? UsbReportReceipt.Empty; }
            set { _strings = value; }
        }

        public UsbReportReceipt Designators
        {
            get { return _designators ?? UsbReportReceipt.Empty; }
            set { _designators = value; }
        }
    }
}

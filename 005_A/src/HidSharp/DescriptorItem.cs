/*
 * Base descriptor item with a parent link, an empty child list, and usage, string and designator
 * indexes. Unset indexes read as Indexes.Unset rather than null.
 */
namespace HidSharp
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public class DescriptorItem
    {
        /// <summary>
        /// One shared read-only empty list, so leaf items report no children and any attempt to add
        /// to it fails.
        /// </summary>
        static readonly IList<DescriptorItem> NoChildren = new ReadOnlyCollection<DescriptorItem>(new DescriptorItem[0]);

        Indexes _usages;
        Indexes _strings;
        Indexes _designators;

        public virtual IList<DescriptorItem> ChildItems
        {
            get { return NoChildren; }
        }

        public DescriptorCollectionItem ParentItem
        {
            get;
            internal set;
        }

        /// <summary>
        /// Assigning null makes the property read as Indexes.Unset again.
        /// </summary>
        public Indexes Usages
        {
            get { return _usages ?? Indexes.Unset; }
            set { _usages = value; }
        }

        public Indexes Strings
        {
            get { return _strings ?? Indexes.Unset; }
            set { _strings = value; }
        }

        public Indexes Designators
        {
            get { return _designators ?? Indexes.Unset; }
            set { _designators = value; }
        }
    }
}

/*
 * Numeric codes for HID report descriptor items: the tag numbers of local, global and main items,
 * the kinds of collection a Collection item opens, and the kinds of usage expected. The tag values
 * match the codes found in descriptor bytes, so they must not be renumbered. In a short item the
 * tag is the upper four bits of the prefix byte.
 */
namespace HidSharp
{
    /// <summary>
    /// Local items describe only the next main item; values are byte-wide so they can be compared
    /// directly with a tag read from a prefix byte.
    /// </summary>
    public enum LocalItemTag : byte
    {
        Usage               = 0,
        UsageMinimum        = 1,
        UsageMaximum        = 2,
        DesignatorIndex     = 3,
        DesignatorMinimum   = 4,
        DesignatorMaximum   = 5,
        StringIndex         = 7,
        StringMinimum       = 8,
        StringMaximum       = 9,
        Delimiter           = 10,
    }

    public enum GlobalItemTag : byte
    {
        UsagePage       = 0,
        LogicalMinimum  = 1,
        LogicalMaximum  = 2,
        PhysicalMinimum = 3,
        PhysicalMaximum = 4,
        UnitExponent    = 5,
        Unit            = 6,
        ReportSize      = 7,
        ReportID        = 8,
        ReportCount     = 9,
        Push            = 10,
        Pop             = 11,
    }

    /// <summary>
    /// Example: an Input item with tag 8, main type 0 and one data byte has the prefix 8&lt;&lt;4 |
    /// 0&lt;&lt;2 | 1 = 0x81.
    /// </summary>
    public enum MainItemTag : byte
    {
        Input           = 8,
        Output          = 9,
        Collection      = 10,
        Feature         = 11,
        EndCollection   = 12,
    }

    /// <summary>
    /// These are the data values a Collection item carries, not tags; for example, Application is
    /// 1.
    /// </summary>
    public enum CollectionType : byte
    {
        Physical        = 0,
        Application     = 1,
        Logical         = 2,
        Report          = 3,
        NamedArray      = 4,
        UsageSwitch     = 5,
        UsageModifier   = 6,
    }

    /// <summary>
    /// Numbered from 1, so default(ExpectedUsageType) is 0 and matches no member.
    /// </summary>
    public enum ExpectedUsageType
    {
        PushButton      = 1,
        ToggleButton    = 2,
        OneShot         = 3,
        LinearControl   = 4,
        Selector        = 5,
        StaticValue     = 6,
    }
}

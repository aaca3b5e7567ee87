namespace HidSharp
{
    /// <summary>
    /// Item categories as stored in descriptor bytes.
    /// </summary>
    public enum ItemType : byte
    {
        Main = 0,
        Global = 1,
        Local = 2,
        Reserved = 3,
    }

#if FILE9_REPEAT // Reports/ExpectedUsageType.cs holds the fuller copy.
    /// <summary>
    /// Values returned by DataItem.ExpectedUsageType.
    /// </summary>
    public enum ExpectedUsageType : int
    {
        PushButton = 1,
        ToggleButton = 2,
        OneShot = 3,
        UpDown = 4,
    }
#endif

    public enum ItemIndexKind : int
    {
        Usage = 0,
        Designator = 1,
        String = 2,
    }

    /// <summary>
    /// Global item tags in descriptor tag order.
    /// </summary>
    public enum GlobalItemTag : byte
    {
        UsagePage = 0,
        LogicalMinimum = 1,
        LogicalMaximum = 2,
        PhysicalMinimum = 3,
        PhysicalMaximum = 4,
        UnitExponent = 5,
        Unit = 6,
        ReportSize = 7,
        ReportID = 8,
        ReportCount = 9,
        Push = 10,
        Pop = 11,
    }

    /// <summary>
    /// Whether a data value is handled as raw bits or as logical values.
    /// </summary>
    public enum DataValueMode : int
    {
        Raw = 0,
        Logical = 1,
    }

    public enum DeviceEventType : int
    {
        Arrival = 0,
        Removal = 1,
    }
}

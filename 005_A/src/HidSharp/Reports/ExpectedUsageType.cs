namespace HidSharp.Reports
{
    /// <summary>
    /// None (0) is what a data item gives when its flags name no usage type.
    /// </summary>
    public enum ExpectedUsageType
    {
        None = 0,
        PushButton = 1,
        ToggleButton = 2,
        OneShot = 3,
        UpDown = 4,
        PositionAbsolute = 5,
        PositionRelative = 6,
    }
}

namespace HidSharp.Reports
{
    /// <summary>
    /// The numbering starts at one, so zero is not a defined member.
    /// </summary>
    public enum ExpectedUsageType
    {
        PushButton = 1,
        ToggleButton = 2,
        OneShot = 3,
        UpDown = 4,
        PositionAbsolute = 5,
        PositionRelative = 6,
    }
}

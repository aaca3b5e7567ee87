/*
 * Ranks open priority from Idle at -2 up to VeryHigh at 3, with Low at zero.
 */
namespace HidSharp
{
    public enum OpenPriority
    {
        Idle = -2,
        VeryLow = -1,
        Low = 0,
        Normal = 1,
        High = 2,
        VeryHigh = 3,
    }
}

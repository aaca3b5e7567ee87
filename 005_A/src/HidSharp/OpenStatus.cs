/*
 * Outcome codes for an open attempt; they start at 1, so default(OpenStatus) matches no member.
 */
namespace HidSharp
{
    public enum OpenStatus
    {
        Success = 1,
        Failure = 2,
        DeniedByOS = 3,
        Disconnected = 4,
    }
}

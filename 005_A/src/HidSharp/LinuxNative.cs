/*
 * Declares an internal sealed class that has no members.
 */
namespace HidSharp
{
    internal sealed class LinuxNative
    {
    }
}

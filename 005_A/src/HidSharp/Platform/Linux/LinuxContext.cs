/*
 * Declares the Linux context class, whose single Instance is created once at type initialization.
 */
namespace HidSharp.Platform.Linux
{
    sealed class LinuxContext
    {

      protected internal static readonly LinuxContext Instance = new LinuxContext();
    }
}

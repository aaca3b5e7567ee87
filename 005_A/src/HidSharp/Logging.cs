/*
 * Logging callback that takes a severity (Info or Error) and a message text.
 */
namespace HidSharp
{
    public delegate void LogEventHandler(HidSharpLogType logType, string message);

    public enum HidSharpLogType
    {
        Info = 0,
        Error = 1,
    }
}

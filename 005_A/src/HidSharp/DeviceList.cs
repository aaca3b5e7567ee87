namespace HidSharp
{
    /// <summary>
    /// Represents a function to enumerate devices using several configurable criteria.
    /// </summary>
    /// <param name="device">The device to evaluate.</param>
    /// <returns><c>True</c> if the device passed the filter, and <c>false</c> if it should not be enumerated.</returns>
    public delegate bool DeviceFilter(Device device);

    /// <summary>
    /// Represents the type of log message.
    /// </summary>
    public enum LogType
    {
        /// <summary>Debug</summary>
        Debug = 0,
        /// <summary>Warning</summary>
        Warning = 1,
    }

    /// <summary>
    /// Represents a function invoked by status messages.
    /// </summary>
    /// <param name="logType">The type of the log message, which can be <see cref="LogType.Debug"/> or <see cref="LogType.Warning"/>.</param>
    /// <param name="message">The message.</param>
    public delegate void LogCallback(LogType logType, string message);
}

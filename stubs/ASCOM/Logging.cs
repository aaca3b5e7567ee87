// Stand-in for the ASCOM logging library (ASCOM.Common / ASCOM.Common.Interfaces / ASCOM.Tools),
// which no package registry here serves. Only the members that 003_JalrobexFW calls: a levelled
// logger interface, its Log* extension methods and a TraceLogger that appends to a text file.
using System;
using System.IO;

namespace ASCOM.Common.Interfaces
{
    public enum LogLevel { Verbose, Debug, Information, Warning, Error, Fatal }

    public interface ILogger
    {
        LogLevel LoggingLevel { get; }
        void SetMinimumLoggingLevel(LogLevel level);
        void Log(LogLevel level, string message);
    }
}

namespace ASCOM.Common
{
    using ASCOM.Common.Interfaces;

    public static class LoggerExtensions
    {
        public static void LogDebug(this ILogger logger, string message) => logger.Log(LogLevel.Debug, message);
        public static void LogInformation(this ILogger logger, string message) => logger.Log(LogLevel.Information, message);
        public static void LogError(this ILogger logger, string message) => logger.Log(LogLevel.Error, message);
    }
}

namespace ASCOM.Tools
{
    using ASCOM.Common.Interfaces;

    /// <summary>Appends timestamped lines to folder/fileName; safe to call from any thread.</summary>
    public class TraceLogger : ILogger
    {
        private readonly object sync = new();
        private readonly string path;
        private readonly string name;

        public TraceLogger(string fileName, string folder, string name, bool enabled)
        {
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            path = Path.Combine(folder ?? "", fileName);
            this.name = name;
            Enabled = enabled;
        }

        public bool Enabled { get; set; }
        public LogLevel LoggingLevel { get; private set; } = LogLevel.Information;

        public void SetMinimumLoggingLevel(LogLevel level) => LoggingLevel = level;

        public void Log(LogLevel level, string message)
        {
            if (!Enabled || level < LoggingLevel) return;
            lock (sync)
            {
                File.AppendAllText(path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {name} [{level}] {message}{Environment.NewLine}");
            }
        }
    }
}

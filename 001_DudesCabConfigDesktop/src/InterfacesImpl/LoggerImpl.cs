using System;
using System.IO;
using Avalonia.Logging;

namespace DudesCabConfig.Desktop.InterfacesImpl;

/// <summary>Avalonia log sink writing DudesCabConfig.log in the data folder.</summary>
internal class LoggerImpl : ILogSink
{
    private readonly string logPath;
    private readonly object fileLock = new();

    public LoggerImpl(string dataPath)
    {
        logPath = Path.Combine(dataPath, "DudesCabConfig.log");
    }

    public bool IsEnabled(LogEventLevel level, string area) => level >= LogEventLevel.Warning;

    public void Log(LogEventLevel level, string area, object? source, string messageTemplate) =>
        Log(level, area, source, messageTemplate, []);

    public void Log(LogEventLevel level, string area, object? source, string messageTemplate, params object?[] propertyValues)
    {
        if (!IsEnabled(level, area)) return;
        string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{level}] {area}: {messageTemplate}";
        if (propertyValues.Length > 0) line += " | " + string.Join(", ", propertyValues);
        lock (fileLock)
        {
            File.AppendAllText(logPath, line + Environment.NewLine);
        }
    }
}

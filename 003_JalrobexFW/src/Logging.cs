/*
 * Creates one shared logger on first use: a TraceLogger writing FW-Log.txt under
 * Documents/Jalrobex/Logs/FilterWheel, recording Information and above.
 */
using ASCOM.Common.Interfaces;
using ASCOM.Tools;
using System;
using System.IO;

namespace Jalrobex.FW;

internal class Logging
{
    internal static ILogger Log { get; private set; }

    static Logging()
    {
        Log = new TraceLogger("FW-Log.txt", GetLoggingPath, "FilterWheel", true)
        {
            Enabled = true
        };
        Log.SetMinimumLoggingLevel(LogLevel.Information);
    }

    private static string GetLoggingPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Jalrobex/Logs/FilterWheel");
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace DudesCabConfig.Utils;

/// <summary>
/// Versions of the configurator, firmwares, DirectOutput and languages, as in dude_versions.json
/// (the update server's, and the local inventory).
/// </summary>
public class DudesCabVersions
{
    public class VersionDescriptor
    {
        /// <summary>Dotted version, such as "1.9.3".</summary>
        public string Version { get; set; } = "0.0.0";

        /// <summary>Path of the file, relative to the update server's prefix.</summary>
        public string File { get; set; } = string.Empty;

        /// <summary>True when this version is strictly greater, compared part by part as numbers.</summary>
        public bool IsHigher(VersionDescriptor other)
        {
            int[] mine = Parts(Version), theirs = Parts(other.Version);
            for (int i = 0; i < Math.Max(mine.Length, theirs.Length); i++)
            {
                int a = i < mine.Length ? mine[i] : 0, b = i < theirs.Length ? theirs[i] : 0;
                if (a != b) return a > b;
            }
            return false;
        }

        private static int[] Parts(string? version) =>
            (version ?? string.Empty).Split('.').Select(P => int.TryParse(P, out int n) ? n : 0).ToArray();
    }

    public static readonly VersionDescriptor NoVersion = new();

    public VersionDescriptor Configurator { get; set; } = new();
    public string ConfiguratorInstallExeWin { get; set; } = string.Empty;
    /// <summary>Installer arguments; [package] stands for the downloaded file.</summary>
    public string ConfiguratorInstallArgsWin { get; set; } = string.Empty;
    public List<VersionDescriptor> Firmwares { get; set; } = [];
    public VersionDescriptor DirectOutput { get; set; } = new();
    public bool DirectoutputOfficialSync { get; set; }
    public string DirectoutputReleasesUrl { get; set; } = string.Empty;
    public VersionDescriptor Languages { get; set; } = new();
}

/// <summary>What a start downloaded or removed, for the update report.</summary>
public class DudesCabUpdatedVersion
{
    public List<DudesCabVersions.VersionDescriptor> Firmwares { get; } = [];
    public List<DudesCabVersions.VersionDescriptor> RemovedFirmwares { get; } = [];
    public DudesCabVersions.VersionDescriptor DirectOutput { get; set; } = DudesCabVersions.NoVersion;
    public DudesCabVersions.VersionDescriptor Languages { get; set; } = DudesCabVersions.NoVersion;

    public bool HasUpdates => Firmwares.Count > 0 || RemovedFirmwares.Count > 0
        || DirectOutput != DudesCabVersions.NoVersion || Languages != DudesCabVersions.NoVersion;
}

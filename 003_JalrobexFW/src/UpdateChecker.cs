/*
 * Fetches the newest released version of a product from an XML document and compares it with the
 * running version. The constructor stores the inputs and starts a task running
 * CheckForNewerVersion, then returns at once. Results land in the properties, and
 * NewVersionDetected is raised from that task only when a newer version is found.
 * RefreshVersionInfo repeats the fetch synchronously and throws if it fails. The source comes from
 * an environment variable, or a built-in address when that variable is unset.
 */
using ASCOM.Common;
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Jalrobex.FW;

internal class UpdateChecker
{
    internal UpdateChecker(Version CurrentVersion, string ProductName)
    {
        try
        {

            Logging.Log.LogInformation("Checking for updates");
            this.CurrentVersion = CurrentVersion;
            this.ProductName = ProductName;
            // Started without being awaited, so SearchComplete stays false until the fetch
            // finishes.
            new System.Threading.Tasks.Task(() => CheckForNewerVersion()).Start();
        }
        catch (Exception ex)
        {
            Logging.Log.LogError(ex.Message);
        }
    }

    /// <summary>
    /// Raised on the background task's thread, so handlers that touch UI must marshal to the UI
    /// thread.
    /// </summary>
    internal event EventHandler NewVersionDetected;

    private string ProductName { get; } = string.Empty;
    internal bool SearchComplete { get; private set; } = false;
    internal bool NewVersionAvailable { get; private set; } = false;
    internal string Url { get; private set; } = string.Empty;
    private Version CurrentVersion { get; } = new Version(0, 0);
    internal Version LatestVersion { get; set; } = new Version(0, 0);

    internal void RefreshVersionInfo()
    {
        if (!tryToGetLatestVersionFromServer())
        {
            throw new ApplicationException("Unable to read the latest version from the website. You may want to check for updates manually.");
        }
    }

    private void CheckForNewerVersion()
    {
        if (tryToGetLatestVersionFromServer())
        {
            if (CurrentVersion.CompareTo(this.LatestVersion) < 0)
            {
                this.NewVersionAvailable = true;
                // A version read as "1.4" has Build -1 and prints with two parts; "1.4.2" prints
                // with three.
                Logging.Log.LogInformation("A newer version " + this.LatestVersion.ToString(this.LatestVersion.Build < 0 ? 2 : 3) + " of this software is available.");
                NewVersionDetected?.Invoke(this, new EventArgs());
            }
            else
            {
                Logging.Log.LogInformation("The current version of this software is the most recent.");
                this.NewVersionAvailable = false;
            }
        }
        else
        {
            Logging.Log.LogInformation("Unable to read the latest version from the Jalrobex website. You may want to check for updates on the website.");
        }
    }
    /// <summary>
    /// Expects a versionGetter element holding an element named after ProductName, with one version
    /// child and one url child. Single throws when either is missing or repeated, and any failure
    /// returns false after a debug log entry. DTDs are ignored while reading.
    /// </summary>
    private bool tryToGetLatestVersionFromServer()
    {
        try
        {
            // JALROBEX_FW_UPDATE_URL points the check elsewhere (e.g. a file:// URL or a local server).
            string locationOfWeblink = Environment.GetEnvironmentVariable("JALROBEX_FW_UPDATE_URL") ?? "http://updates.example/astronomy/software/download/ascom/CurrentAppVersion.xml";
            using XmlReader reader = XmlReader.Create(locationOfWeblink, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore });
            XDocument xmlDoc = XDocument.Load(reader);
            XElement versionElement = xmlDoc.Descendants("versionGetter").Descendants(ProductName).Descendants().Where(i => i.Name == "version").Single();
            XElement linkElement = xmlDoc.Descendants("versionGetter").Descendants(ProductName).Descendants().Where(i => i.Name == "url").Single();
            this.LatestVersion = new Version(versionElement.Value);
            this.Url = linkElement.Value;
            // Version ordering treats an unset part as lower, so a current 1.2.3 against a latest
            // 1.3 counts as newer.
            this.NewVersionAvailable = CurrentVersion.CompareTo(this.LatestVersion) < 0;
            this.SearchComplete = true;
            return true;
        }
        catch (Exception ex)
        {
            Logging.Log.LogDebug(ex.Message);
            return false;
        }
    }
}

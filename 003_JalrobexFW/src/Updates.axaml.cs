/*
 * Shows the running assembly's version and waits for the shared update check in
 * DeviceManager.updateChecker to finish. A one-second DispatcherTimer polls SearchComplete; once
 * it is true, the timer stops and the latest version and a result message are shown. The download
 * control appears only when NewVersionAvailable is true. OpenBrowser accepts the checker's Url
 * only as an absolute http or https address, launches it with the platform's opener, and reports
 * any failure in a message box.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using System;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace Jalrobex.FW
{
    public partial class Updates : Window
    {
        private DispatcherTimer? UpdateTimer { get; set; }
        internal string? AssemblyVersion
        {
            get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version!.ToString(); }
        }

        public Updates()
        {
            this.InitializeComponent();
            this.CurrentVersion.Content = $"Current Version: {AssemblyVersion}";
            // Polling starts as soon as the window is built and runs on the UI thread, so OnTick
            // may update controls directly.
            UpdateTimer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Normal, OnTick);
            UpdateTimer.Start();
        }
        private void OnTick(object? sender, EventArgs e)
        {
            // While the search is incomplete, each tick does nothing and the timer keeps polling.
            if (DeviceManager.updateChecker.SearchComplete)
            {
                // Stopping first means the labels are filled once, not on every later tick.
                UpdateTimer!.Stop();
                this.LatestVersion.Content = $"Latest Version: {DeviceManager.updateChecker.LatestVersion}";
                if (DeviceManager.updateChecker.NewVersionAvailable)
                {
                    this.FoundMessage.Content = "New Version Available. Click to open the download page.";
                    this.FoundMessage.IsVisible = true;
                    this.Download.IsVisible = true;
                }
                else
                {
                    // no new version
                    this.FoundMessage.Content = "No new versions found.";
                    this.FoundMessage.IsVisible = true;
                }
            }
        }

        private void OpenBrowser(object sender, RoutedEventArgs e)
        {
            try
            {
                string url = DeviceManager.updateChecker.Url;
                // Only a web address is opened; any other link goes to the message below instead.
                if (!Uri.TryCreate(url, UriKind.Absolute, out Uri link) || (link.Scheme != Uri.UriSchemeHttp && link.Scheme != Uri.UriSchemeHttps))
                    throw new ArgumentException("The download link is not a web address.");
                try
                {
                    // On .NET Core, shell execute is off by default, so starting a bare URL throws
                    // here and the catch retries per platform.
                    System.Diagnostics.Process.Start(url);
                }
                catch 
                {
                    // hack because of this: https://github.com/dotnet/corefx/issues/10361
                    if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
                    {
                        // On Windows, ampersands get a caret prefix, cmd's escape character,
                        // before retrying with shell execute.
                        url = url.Replace("&", "^&");
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
                    }
                    else if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Linux))
                        System.Diagnostics.Process.Start("xdg-open", new[] { url });
                    else if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
                        System.Diagnostics.Process.Start("open", new[] { url });
                    else
                        throw;
                }
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // A Win32Exception means no program could be started, so the address is shown for
                // the user to open by hand.
                MessageBox.Show("Error", "No browser found, try opening " + DeviceManager.updateChecker.Url);
            }
            catch (System.Exception other)
            {
                // Any other failure, including the rejected non-web link and an unsupported
                // platform, lands here with its message.
                MessageBox.Show("Error", $"Failed to open, try opening {DeviceManager.updateChecker.Url} {Environment.NewLine} {other.Message}");
            }
        }

        /// <summary>
        /// Handler for a routed event that simply closes the window.
        /// </summary>
        internal void Close(object sender, RoutedEventArgs e) { Close(); }
    }
}

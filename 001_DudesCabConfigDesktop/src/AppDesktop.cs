/*
 * Prepares a per-machine data folder, loads settings and translations, then shows a splash screen
 * while it compares locally installed component versions with a version manifest fetched from an
 * update server. The constructor builds the folder layout before creating the logger and settings
 * manager from it. OnFrameworkInitializationCompleted then runs SyncLocalVersions,
 * RetrieveDistantVersions and the configurator check. Only if that check returns true does it run
 * the firmware, DirectOutput and language checks, in that order. Each check downloads through the
 * shared HttpClient into a file stream, shows percent progress through downloadUpdateStr and
 * Progress_ProgressChanged, and records changes in _updatedVersions for a final report.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Logging;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Threading;
using DudesCabConfig.Desktop.InterfacesImpl;
using DudesCabConfig.Utils;
using DudesCabConfig.ViewModels;
using HttpClientProgress;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;

namespace DudesCabConfig.Desktop;

internal class AppDesktop : App
{
    /// <summary>
    /// Picks between the two URL prefixes below in GetDudeSitePrefix when no environment override
    /// is set.
    /// </summary>
    private static readonly bool BetaTestEnabled = false;
    private static readonly string dudeSiteUrlPrefix = "https://updates.example//DudesCab";
    private static readonly string dudeBetaSiteUrlPrefix = "https://updates.example//DudesCabBeta";

    /// <summary>
    /// Shared by the manifest fetch and every download. A manifest fetch that times out after 10
    /// seconds throws, and RetrieveDistantVersions turns that into offline mode.
    /// </summary>
    private readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(10) };

    /// <summary>
    /// Composite format string for the download now running. The localized text is formatted with
    /// the version first and " {0}%" is appended, so Progress_ProgressChanged can fill in the
    /// percent: "... 1.2.3 {0}%" becomes "... 1.2.3 42%". Downloads run one after another, so each
    /// check overwrites it before subscribing its handler.
    /// </summary>
    private string downloadUpdateStr = string.Empty;
    /// <summary>
    /// Starts empty and is replaced only by a successful manifest fetch, so in offline mode it
    /// stays a default instance.
    /// </summary>
    private DudesCabVersions _distantVersions = new();

    private string dataPath = string.Empty;
    public string DataPath => dataPath;
    /// <summary>
    /// Every download URL is built from this prefix, then "/", then a File path taken from the
    /// manifest.
    /// </summary>
    private string GetDudeSitePrefix()
    {
        // DUDESCAB_SITE_URL points the update server elsewhere, such as a server on this machine
        return Environment.GetEnvironmentVariable("DUDESCAB_SITE_URL") ?? ((BetaTestEnabled) ? dudeBetaSiteUrlPrefix : dudeSiteUrlPrefix);
    }

    /// <summary>
    /// Collects firmwares added or removed, and DirectOutput or language packages installed, during
    /// this start. It is read only to build the update report.
    /// </summary>
    private DudesCabUpdatedVersion _updatedVersions = new();
    private SplashScreen? splashScreen;
    private readonly SplashScreenViewModel splashScreenVM = new();
    /// <summary>
    /// Set only when the manifest fetch fails. It replaces all update checks with a single offline
    /// notice.
    /// </summary>
    private bool offlineMode = false;

    #region AppContext data management
    /// <summary>
    /// Builds the layout &lt;CommonApplicationData&gt;/&lt;assembly company&gt;/&lt;assembly
    /// product&gt;. "distant" is a scratch folder for downloads, and "local" holds the installed
    /// firmwares, DirectOutput files and languages. "distant" is emptied on every start, while
    /// "local" persists. The resulting paths are published as application resources for the rest of
    /// the app.
    /// </summary>
    private void BuildPathes()
    {
        List<string> ApplicationData = [];
        ApplicationData.Add(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
        var assembly = Assembly.GetExecutingAssembly();
        ApplicationData.Add(assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? string.Empty);
        ApplicationData.Add(assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? string.Empty);

        dataPath = Path.Combine([.. ApplicationData]);

        // CreateDirectory creates any missing parents and does nothing when the folder already
        // exists.
        Directory.CreateDirectory(dataPath);
        // Archives or installers left over from an earlier run are removed, but the folder itself
        // is kept.
        if (Directory.Exists(Path.Combine(dataPath, "distant")))
        {
            ClearFolder(Path.Combine(dataPath, "distant"));
        }
        else
        {
            Directory.CreateDirectory(Path.Combine(dataPath, "distant"));
        }
        Directory.CreateDirectory(Path.Combine(dataPath, "local"));
        Directory.CreateDirectory(Path.Combine(dataPath, "local/firmwares"));
        Directory.CreateDirectory(Path.Combine(dataPath, "local/directoutput"));
        Directory.CreateDirectory(Path.Combine(dataPath, "local/languages"));

        Resources.Add("App.DataPath", dataPath);

        Resources.Add("App.LocalDataPath", Path.Combine(dataPath, "local"));
        Resources.Add("App.FirmwaresPath", Path.Combine(dataPath, "local/firmwares"));
        Resources.Add("App.DirectoutputPath", Path.Combine(dataPath, "local/directoutput"));
        Resources.Add("App.LanguagesPath", Path.Combine(dataPath, "local/languages"));

        // Uses the folder of the running executable. MainModule can be null, and GetDirectoryName
        // then also returns null, which is stored as is.
        string? RootPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule?.FileName);
        Resources.Add("App.InstallPath", RootPath);
    }
    #endregion

    #region InterfaceImplementations
    /// <summary>
    /// BuildPathes must run before the logger, the settings manager and the translation report,
    /// because all three take DataPath or write into it.
    /// </summary>
    public AppDesktop()
    {
        _cardComm = new CardCommunicationHID();
        _debugCardComm = new CardCommunicationSerial();
        _localVersions = new DudesCabVersions();

        BuildPathes();

        _logSink = new LoggerImpl(DataPath);

        _settingsManager = new SettingsManagerImpl(DataPath);

        DumpMissingTranslations();
    }
    #endregion

    /// <summary>
    /// Loads en-EN as the reference dictionary. For each of the five translated languages it lists
    /// the en-EN keys the translation lacks, or flags the whole language when its dictionary did
    /// not load. The result is written as indented JSON to MissingTranslations.json in DataPath.
    /// Any exception is only logged, so startup continues.
    /// </summary>
    public void DumpMissingTranslations()
    {
        try
        {
            ResourceInclude en_ENDictionary = new(new Uri("avares://DudesCabConfig/Assets/Lang/en-EN.axaml"))
            { Source = new Uri("avares://DudesCabConfig/Assets/Lang/en-EN.axaml") };
            TranslationReports translationReports = [];

            string[] translations = ["fr-FR", "de-DE", "es-ES", "it-IT", "pt-PT"];
            foreach (var language in translations)
            {
                var missing = new TranslationReport() { Language = language };
                ResourceInclude translatedLanguage = new(new Uri("avares://DudesCabConfig/Assets/Lang/" + language + ".axaml"))
                { Source = new Uri("avares://DudesCabConfig/Assets/Lang/" + language + ".axaml") };
                if (translatedLanguage.Loaded == null)
                {
                    missing.Missing = true;
                }
                else
                {
                    // Reports only keys present in en-EN but absent from the translation; keys
                    // found only in the translation are ignored.
                    missing.MissingTranslations.AddRange(en_ENDictionary.Loaded.Keys.Where(K => !translatedLanguage.Loaded.Keys.Contains(K)).Select(K => $"{K}").ToList());
                }
                translationReports.Add(missing);
            }

            JsonSerializerOptions options = new()
            {
                WriteIndented = true,
                Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, true) }
            };
            string translationReportsjsonString = JsonSerializer.Serialize(translationReports, options);
            File.WriteAllText(Path.Combine(DataPath, "MissingTranslations.json"), translationReportsjsonString);
        }
        catch (Exception error)
        {
            LogUtils.Log(error.ToString());
        }
    }

    private class TranslationReports : List<TranslationReport> { }
    /// <summary>
    /// One language's entry: Missing marks a dictionary that failed to load, and
    /// MissingTranslations lists the absent keys otherwise.
    /// </summary>
    private class TranslationReport
    {
        public required string Language { get; set; } = string.Empty;
        public List<string> MissingTranslations { get; set; } = [];
        public bool Missing = false;
    }

    private void SyncLocalVersions()
    {
        #region Version Consolidation (Configurator, Firmware, DirectOutput, Languages)
        // configurator
        _localVersions.Configurator.Version = Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "0.0.0";

        // Cleared first because this method runs more than once, and ParseAdd would otherwise
        // append a second product token.
        _httpClient.DefaultRequestHeaders.UserAgent.Clear();
        _httpClient.DefaultRequestHeaders.UserAgent.ParseAdd($"DudesCabConfigurator/{_localVersions.Configurator.Version}");

        // firmwares
        _localVersions.Firmwares.Clear();
        string fwFolderPath = Path.Combine(DataPath, "local/firmwares");
        foreach (var subFolderPath in Directory.EnumerateDirectories(fwFolderPath))
        {
            // EnumerateDirectories returns full paths, and Path.Combine drops the earlier parts
            // when a later one is rooted. So this checks for the file inside the subfolder itself.
            if (File.Exists(Path.Combine(fwFolderPath, subFolderPath, "dude_firmware.uf2")))
            {
                // The folder name is the version: folder "1.2.3" gives Version "1.2.3" and File
                // "1.2.3/dude_firmware.uf2", the same relative form the manifest uses.
                var fwVersion = Path.GetRelativePath(fwFolderPath, subFolderPath);
                _localVersions.Firmwares.Add(new DudesCabVersions.VersionDescriptor { Version = fwVersion, File = $"{fwVersion}/dude_firmware.uf2" });
            }
        }
        // Orders firmwares from lowest to highest version using IsHigher.
        _localVersions.Firmwares.Sort((F1, F2) => F1.IsHigher(F2) ? 1 : -1);

        // DirectOutput
        var directoutputVersionFilePath = Path.Combine(ResourcesUtils.GetPath("DirectoutputPath"), "version.txt");
        if (File.Exists(directoutputVersionFilePath))
        {
            var do_version = File.ReadAllText(directoutputVersionFilePath);
            if (!string.IsNullOrEmpty(do_version))
            {
                _localVersions.DirectOutput.Version = do_version;
            }
        }

        // languages
        var languagesVersionFilePath = Path.Combine(ResourcesUtils.GetPath("LanguagesPath"), "version.txt");
        if (File.Exists(languagesVersionFilePath))
        {
            var lang_version = File.ReadAllText(languagesVersionFilePath);
            if (!string.IsNullOrEmpty(lang_version))
            {
                _localVersions.Languages.Version = lang_version;
            }
        }
        #endregion

        #region Export versions to a file
        JsonSerializerOptions options = new()
        {
            WriteIndented = true,
            Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, true) }
        };
        string jsonString = JsonSerializer.Serialize(_localVersions, options);
        if (jsonString != null)
        {
            File.WriteAllText(Path.Combine(DataPath, "local/dude_versions.json"), jsonString);
        }
        #endregion
    }

    public override async void OnFrameworkInitializationCompleted()
    {
        Logger.Sink = _logSink;

        // now that interfaces have been implemented, settings can be loaded
        _settingsManager?.Load(ref _settings);
        // From here on, every change that marks settings dirty is saved at once through
        // OnSettingsDirty.
        _settings.OnDirty += OnSettingsDirty;

        // no language ? default one will be the system default
        if (string.IsNullOrEmpty(_settings.Language))
        {
            // CurrentCulture.Name yields a tag such as "fr-FR".
            _settings.Language = CultureInfo.CurrentCulture.Name;
        }

        // now settings are loaded, load the translation
        ResourcesUtils.LoadTranslation(_settings.Language!);

        // load local versions if any
        SyncLocalVersions();

        // The pattern match both casts and null-checks the lifetime. Other lifetimes skip the
        // whole update flow and go straight to the base call.
        if ((ApplicationLifetime as IClassicDesktopStyleApplicationLifetime) is { } desktop)
        {
            // Start with the SplashScreen :
            desktop.MainWindow = splashScreen = new SplashScreen
            {
                DataContext = splashScreenVM
            };
            splashScreen?.Show();

            try
            {
                // Never throws; a failure only sets offlineMode.
                await RetrieveDistantVersions();

                // When offline, only a notice is shown. Otherwise the configurator check returns
                // true only when the configurator is already current, so the other components are
                // checked only in that case.
                if (offlineMode)
                {
                    await MessageBoxManager.GetMessageBoxStandard(string.Empty, ResourcesUtils.TryGetResource("Lang.OfflineMode")!).ShowAsPopupAsync(splashScreen);
                }
                else if (await CheckConfiguratorVersion())
                {
                    // do not update prior to configurator as we may want later to change configurator to do
                    // more tasks

                    await CheckFirmwares();
                    await CheckDirectOutput();
                    await CheckLanguages();

                    // The report arguments are: added firmware versions joined with ", ", removed
                    // ones, the DirectOutput and language versions (empty when not higher than
                    // NoVersion), and one extra localized line when DirectOutput changed.
                    if (_updatedVersions.HasUpdates)
                    {
                        string Localizedfeatures = string.Empty;
                        if (_updatedVersions.DirectOutput.IsHigher(DudesCabVersions.NoVersion))
                            Localizedfeatures += "\n" + ResourcesUtils.TryGetResource("Lang.NewDirectoutputUpdate");

                        await MessageBoxManager
                            .GetMessageBoxStandard(string.Empty, string.Format(ResourcesUtils.TryGetResource("Lang.SplashUpdateReport")!,
                                string.Join(", ", _updatedVersions.Firmwares.Select(F => F.Version)),
                                string.Join(", ", _updatedVersions.RemovedFirmwares.Select(F => F.Version)),
                                _updatedVersions.DirectOutput.IsHigher(DudesCabVersions.NoVersion) ? _updatedVersions.DirectOutput.Version : string.Empty,
                                _updatedVersions.Languages.IsHigher(DudesCabVersions.NoVersion) ? _updatedVersions.Languages.Version : string.Empty,
                                Localizedfeatures))
                            .ShowAsPopupAsync(splashScreen);
                    }
                }
            }
            catch (Exception error)
            {
                LogUtils.Log(error.ToString());
            }

            // ended, settings are not anymore in a forced update state
            _settings.ForceUpdate = false;

            // so sync local versions another time just in the case, if user wants to update without restarting the app
            SyncLocalVersions();

            base.OnFrameworkInitializationCompleted();
            splashScreen?.Close();
        }
        else
        {
            base.OnFrameworkInitializationCompleted();
        }
    }

    /// <summary>
    /// Saves the whole settings object each time it reports a change.
    /// </summary>
    private void OnSettingsDirty(Settings settings)
    {
        _settingsManager?.Save(settings);
    }

    /// <summary>
    /// Fetches dude_versions.json and deserializes it, accepting enum values as camelCase names or
    /// integers. A JSON null body yields an empty instance. Any failure (timeout, non-success
    /// status, invalid JSON) sets offlineMode and is logged, never rethrown.
    /// </summary>
    private async Task RetrieveDistantVersions()
    {
        try
        {
            using HttpResponseMessage response = await _httpClient.GetAsync(GetDudeSitePrefix() + "/dude_versions.json");
            response.EnsureSuccessStatusCode();

            string responseBody = await response.Content.ReadAsStringAsync();
            JsonSerializerOptions options = new()
            {
                Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, true) }
            };
            _distantVersions = JsonSerializer.Deserialize<DudesCabVersions>(responseBody, options) ?? new DudesCabVersions();
        }
        catch (Exception error)
        {
            offlineMode = true;
            LogUtils.Log(error.ToString());
        }
    }

    /// <summary>
    /// Runs two passes. The first downloads each manifest firmware not installed locally, or every
    /// one when ForceUpdate is set, into local/firmwares/&lt;version&gt;/dude_firmware.uf2. The
    /// second deletes each local firmware folder whose version is not in the manifest. Versions are
    /// matched by exact string. An exception stops the remaining work of both passes and is only
    /// logged.
    /// </summary>
    private async Task CheckFirmwares()
    {
        try
        {
            splashScreenVM.Message = ResourcesUtils.TryGetResource("Lang.SplashCheckFirmwareVersion")!;
            await Task.Delay(500);

            // check what to update
            // first update logic
            foreach (var firmware in _distantVersions.Firmwares)
            {
                if (!_localVersions.Firmwares.Any(F => F.Version == firmware.Version) || _settings.ForceUpdate)
                {
                    // need to download it !
                    if (string.IsNullOrEmpty(firmware.File))
                    {
                        // Thrown before any file is created; the outer catch logs it and skips the
                        // rest of both passes.
                        throw new InvalidDataException("Invalid firmware filename");
                    }
                    // code derived from https://stackoverflow.com/questions/40890019/httpclient-download-progress
                    string updatePath = GetDudeSitePrefix() + "/" + firmware.File;

                    // Create and the directory if it does not exist
                    Directory.CreateDirectory(Path.Combine(DataPath, "local/firmwares/" + firmware.Version));

                    string filePath = Path.Combine(DataPath, "local/firmwares/" + firmware.Version + "/dude_firmware.uf2");

                    // This will be used as part of the IProgress<T>
                    var progress = new Progress<float>();
                    downloadUpdateStr = string.Format(ResourcesUtils.TryGetResource("Lang.SplashDownloadFirmwareUpdate")!, firmware.Version) + " {0}%";
                    // Progress<T> raises this event through the synchronization context captured
                    // when it was created, here the startup context that owns the splash screen.
                    progress.ProgressChanged += Progress_ProgressChanged;

                    using var file = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
                    var downloadTask = _httpClient.DownloadDataAsync(updatePath, file, progress);

                    await downloadTask;

                    // Closed explicitly before the result is checked because the stream was opened
                    // with FileShare.None. Deleting the file would fail while it is still open.
                    file.Close();
                    // DownloadDataAsync reports success as a bool. On false the partial file is
                    // deleted but its version folder remains, and SyncLocalVersions ignores that
                    // folder because it holds no dude_firmware.uf2.
                    if (downloadTask.Result)
                    {
                        splashScreenVM.Message = string.Format(downloadUpdateStr, 100);
                        _updatedVersions.Firmwares.Add(firmware);
                        await Task.Delay(500);
                    }
                    else
                    {
                        File.Delete(filePath);
                    }
                }
            }
            // second update logic
            foreach (var firmware in _localVersions.Firmwares)
            {
                // _localVersions still reflects disk as of the first SyncLocalVersions, so
                // firmwares just downloaded are not in this list. An empty manifest firmware list
                // deletes every local firmware.
                if (!_distantVersions.Firmwares.Any(F => F.Version == firmware.Version))
                {
                    splashScreenVM.Message = string.Format(ResourcesUtils.TryGetResource("Lang.SplashRemoveFirmwareVersion")!, firmware.Version);
                    // The recursive delete removes the whole version folder, not just the .uf2
                    // file.
                    Directory.Delete(Path.Combine(DataPath, "local/firmwares/" + firmware.Version), true);
                    _updatedVersions.RemovedFirmwares.Add(firmware);
                    await Task.Delay(500);
                }
            }
        }
        catch (Exception error)
        {
            LogUtils.Log(error.ToString());
        }
    }

    /// <summary>
    /// Returns true only when the installed configurator is not older than the manifest's. When it
    /// is older, the user is asked whether to update. On yes, the installer is downloaded into the
    /// distant folder, started with ConfiguratorInstallArgsWin, and the process exits; a failed
    /// download shows an error and returns false. On no, a warning dialog is shown and false is
    /// returned. An HttpRequestException is logged and also yields false; other exceptions reach
    /// the caller's catch.
    /// </summary>
    private async Task<bool> CheckConfiguratorVersion()
    {
        try
        {
            splashScreenVM.Message = ResourcesUtils.TryGetResource("Lang.SplashCheckConfigVersion")!;
            await Task.Delay(500);
            if (_distantVersions.Configurator.IsHigher(_localVersions.Configurator))
            {
                if (await MessageBoxManager.GetMessageBoxStandard(ResourcesUtils.TryGetResource("Lang.SplashCheckConfigNewVersionTitle")!, string.Format(ResourcesUtils.TryGetResource("Lang.SplashCheckConfigNewVersionMessage")!, _distantVersions.Configurator.Version), ButtonEnum.YesNo).ShowAsPopupAsync(splashScreen) == ButtonResult.Yes)
                {
                    string updatePath = GetDudeSitePrefix() + "/" + _distantVersions.Configurator.File;
                    string? filename = Path.GetFileName(updatePath);
                    // If the manifest File is empty, updatePath ends with "/" and GetFileName
                    // returns "", so this throws. InvalidDataException is not caught below, so it
                    // ends the caller's whole update block.
                    if (string.IsNullOrEmpty(filename))
                    {
                        throw new InvalidDataException("Invalid installer filename");
                    }
                    string filePath = Path.Combine(ResourcesUtils.GetDataPath(), "distant/" + filename);

                    // This will be used as part of the IProgress<T>
                    var progress = new Progress<float>();
                    downloadUpdateStr = ResourcesUtils.TryGetResource("Lang.SplashDownloadConfigUpdate") + " {0}%";
                    progress.ProgressChanged += Progress_ProgressChanged;

                    // Download project .zip
                    using var file = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
                    var downloadTask = _httpClient.DownloadDataAsync(updatePath, file, progress);

                    await downloadTask;

                    file.Close();
                    
                    if (downloadTask.Result)
                    {
                        splashScreenVM.Message = string.Format(downloadUpdateStr, 100);

                        await MessageBoxManager.GetMessageBoxStandard("", string.Format(ResourcesUtils.TryGetResource("Lang.SplashInstallConfigNewVersionMessage")!, _distantVersions.Configurator.Version)).ShowAsPopupAsync(splashScreen);

                        string args = _distantVersions.ConfiguratorInstallArgsWin;
                        // "[package]" is the placeholder for the downloaded installer's full path,
                        // so any argument text around it is passed through unchanged.
                        args = args.Replace("[package]", filePath);

                        // Environment.Exit(0) ends the process right after the installer starts,
                        // so the return below is never reached.
                        Process.Start(_distantVersions.ConfiguratorInstallExeWin, args);
                        // Configurator Setup-x64.exe /CLOSEAPPLICATIONS
                        Environment.Exit(0);
                        return false; // will quit all because we choose to update

                    }
                    else
                    {
                        File.Delete(filePath);

                        var messageBoxStandardParams = new MessageBoxStandardParams
                        {
                            ButtonDefinitions = ButtonEnum.Ok,
                            ContentMessage = ResourcesUtils.TryGetResource("Lang.SplashErrorUpdateDownloadMessage")!,
                            Icon = Icon.Error,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner,
                            CanResize = false,
                            SizeToContent = SizeToContent.WidthAndHeight,
                            ShowInCenter = true,
                            Topmost = true
                        };

                        await MessageBoxManager
                            .GetMessageBoxStandard(messageBoxStandardParams)
                            .ShowAsPopupAsync(splashScreen);

                        return false; // will quit all because we choose to update
                    }
                }
                else
                {
                    // Show funny alert
                    var jesusWarn = new JesusWarnWindow();
                    await jesusWarn.ShowDialog(splashScreen);
                    return false;
                }
            }
            else
            {
                splashScreenVM.Message = string.Format(ResourcesUtils.TryGetResource("Lang.SplashCheckConfigUptodate")!, _localVersions.Configurator.Version);
                // Keeps the up-to-date message on the splash for two seconds before the other
                // checks start.
                await Task.Delay(2000);
                return true; // continue because the app is up to date
            }
        }
        catch (HttpRequestException error)
        {
            // let's just continue for the moment 
            // some pc becames crazy and have no internet access so..
            LogUtils.Log(error.ToString());
        }
        return false;
    }
    /// <summary>
    /// Deletes every file and subfolder inside the folder but keeps the folder itself, so callers
    /// can extract into the same path straight after.
    /// </summary>
    private void ClearFolder(string FolderName)
    {
        DirectoryInfo dir = new(FolderName);

        foreach (FileInfo fi in dir.GetFiles())
        {
            fi.Delete();
        }

        foreach (DirectoryInfo di in dir.GetDirectories())
        {
            di.Delete(true);
        }
    }

    /// <summary>
    /// Reinstalls the language pack whenever the manifest version differs from the local one, older
    /// included, or when ForceUpdate is set. The archive goes to distant/languages.zip. The
    /// languages folder is then emptied, the archive extracted into it, and version.txt written
    /// with the manifest version. A failed download deletes the archive and leaves the installed
    /// languages untouched.
    /// </summary>
    private async Task CheckLanguages()
    {
        try
        {
            // check what to update
            splashScreenVM.Message = ResourcesUtils.TryGetResource("Lang.SplashCheckLanguagesVersion")!;
            await Task.Delay(500);
            // This is a plain string comparison, so "1.0" and "1.0.0" count as different and
            // trigger a download.
            if (_localVersions == null || !_distantVersions.Languages.Version.Equals(_localVersions.Languages.Version) || _settings.ForceUpdate)
            {
                string updatePath = GetDudeSitePrefix() + "/" + _distantVersions.Languages.File;
                string filePath = Path.Combine(DataPath, "distant/languages.zip");

                // This will be used as part of the IProgress<T>
                var progress = new Progress<float>();
                downloadUpdateStr = string.Format(ResourcesUtils.TryGetResource("Lang.SplashDownloadLanguagesUpdate")!, _distantVersions.Languages.Version) + " {0}%";
                progress.ProgressChanged += Progress_ProgressChanged;

                // Download project .zip
                using var file = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
                var downloadTask = _httpClient.DownloadDataAsync(updatePath, file, progress);

                await downloadTask;

                file.Close();
                if (downloadTask.Result)
                {
                    splashScreenVM.Message = string.Format(downloadUpdateStr, 100);
                    await Task.Delay(500);

                    // clear actual files
                    string localPath = ResourcesUtils.GetPath("LanguagesPath");
                    // Clearing first removes files the new pack no longer contains; extraction
                    // still overwrites in case the folder was not empty.
                    ClearFolder(localPath);
                    // install new updates
                    ZipFile.ExtractToDirectory(filePath, localPath, true);
                    // update the version
                    File.WriteAllText(Path.Combine(localPath, "version.txt"), _distantVersions.Languages.Version);

                    // export update
                    _updatedVersions.Languages = _distantVersions.Languages;
                }
                else
                {
                    File.Delete(filePath);
                }
            }
        }
        catch (Exception error)
        {
            LogUtils.Log(error.ToString());
        }
    }
    /// <summary>
    /// Follows the same download, clear, extract and version.txt flow as CheckLanguages, into the
    /// DirectOutput folder. It triggers only when the manifest version is higher by IsHigher, or
    /// when ForceUpdate is set. It first copies DirectoutputOfficialSync and
    /// DirectoutputReleasesUrl from the manifest into _localVersions. SyncLocalVersions does not
    /// reset those fields, so the second call writes them to dude_versions.json.
    /// </summary>
    private async Task CheckDirectOutput()
    {
        try
        {
            // populate DirectOutput info from local version
            splashScreenVM.Message = ResourcesUtils.TryGetResource("Lang.SplashCheckDirectOutputVersion")!;
            await Task.Delay(500);
            if (_localVersions != null)
            {
                _localVersions.DirectoutputOfficialSync = _distantVersions.DirectoutputOfficialSync;
                _localVersions.DirectoutputReleasesUrl = _distantVersions.DirectoutputReleasesUrl;
            }

            // check what to update
            if (_localVersions == null || _distantVersions.DirectOutput.IsHigher(_localVersions.DirectOutput) || _settings.ForceUpdate)
            {
                string updatePath = GetDudeSitePrefix() + "/" + _distantVersions.DirectOutput.File;
                string filePath = Path.Combine(DataPath, "distant/directoutput.zip");

                // This will be used as part of the IProgress<T>
                var progress = new Progress<float>();
                downloadUpdateStr = string.Format(ResourcesUtils.TryGetResource("Lang.SplashDownloadDirectOutputUpdate")!, _distantVersions.DirectOutput.Version) + " {0}%";
                progress.ProgressChanged += Progress_ProgressChanged;

                // Download project .zip
                using var file = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
                var downloadTask = _httpClient.DownloadDataAsync(updatePath, file, progress);

                await downloadTask;

                file.Close();
                if (downloadTask.Result)
                {
                    splashScreenVM.Message = string.Format(downloadUpdateStr, 100);
                    await Task.Delay(500);

                    // clear actual files
                    string localPath = ResourcesUtils.GetPath("DirectoutputPath");
                    ClearFolder(localPath);
                    // install new updates
                    ZipFile.ExtractToDirectory(filePath, localPath, true);
                    // update the version
                    File.WriteAllText(Path.Combine(localPath, "version.txt"), _distantVersions.DirectOutput.Version);

                    // export update
                    _updatedVersions.DirectOutput = _distantVersions.DirectOutput;
                }
                else
                {
                    File.Delete(filePath);
                }
            }
        }
        catch (Exception error)
        {
            LogUtils.Log(error.ToString());
        }
    }
    /// <summary>
    /// Shared handler for all downloads. The cast truncates, so 99.7 shows as 99, and 100% appears
    /// only through the message set after a successful download.
    /// </summary>
    private void Progress_ProgressChanged(object? sender, float e)
    {
        splashScreenVM.Message = string.Format(downloadUpdateStr, (int)e);
    }
}

using System;
using System.Linq;
using Avalonia;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Markup.Xaml;

namespace DudesCabConfig.Utils;

public static class ResourcesUtils
{
    private const string LangFolder = "avares://DudesCabConfig/Assets/Lang/";
    private const string DefaultLanguage = "en-EN";

    /// <summary>A path that the application put in its resources as "App." + name.</summary>
    public static string GetPath(string name) => TryGetResource("App." + name)!;

    public static string GetDataPath() => GetPath("DataPath");

    public static string? TryGetResource(string key) =>
        Application.Current is { } app && app.TryGetResource(key, null, out var value) ? value as string : null;

    /// <summary>
    /// Loads the Lang.* texts of a culture name such as "fr-FR" over the en-EN ones; an empty or
    /// unknown name leaves en-EN alone.
    /// </summary>
    public static void LoadTranslation(string language)
    {
        if (Application.Current is not { } app) return;
        var merged = app.Resources.MergedDictionaries;
        foreach (var loaded in merged.OfType<ResourceInclude>().Where(R => R.Source?.OriginalString.StartsWith(LangFolder) == true).ToList())
        {
            merged.Remove(loaded);
        }

        foreach (var name in new[] { DefaultLanguage, language }.Distinct().Where(N => !string.IsNullOrEmpty(N)))
        {
            var uri = new Uri(LangFolder + name + ".axaml");
            var translation = new ResourceInclude(uri) { Source = uri };
            try
            {
                _ = translation.Loaded;
            }
            catch (XamlLoadException)
            {
                continue; // no translation of that name
            }
            merged.Add(translation);
        }
    }
}

public static class LogUtils
{
    public static void Log(string message) =>
        Avalonia.Logging.Logger.TryGet(Avalonia.Logging.LogEventLevel.Error, "DudesCab")?.Log(null, message);
}

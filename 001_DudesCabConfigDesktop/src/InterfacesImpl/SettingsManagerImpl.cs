/*
 * Persists a Settings object as indented JSON in DudesCabConfigSettings.json under the directory
 * given at construction. Load and Save share that path and write enums as camelCase strings. Load
 * replaces the caller's settings through the ref parameter, or, when no file exists, saves the
 * passed settings so the file exists afterward.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using DudesCabConfig.ViewModels;

namespace DudesCabConfig.Desktop.InterfacesImpl
{
    internal class SettingsManagerImpl : ISettingsManager
    {
        private string dataPath = "";
        public SettingsManagerImpl(string dataPath)
        {
            this.dataPath = dataPath;
        }

        public override void Load(ref Settings settings)
        {
            var settingsPath = Path.Combine(dataPath, "DudesCabConfigSettings.json");
            if (File.Exists(settingsPath))
            {
                byte[] fileContents = File.ReadAllBytes(settingsPath);
                string textContents = System.Text.Encoding.UTF8.GetString(fileContents);
                var opts = new JsonSerializerOptions();
                // The true argument also accepts enum values written as integers.
                opts.Converters.Add(
                    new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, true));
                var prefs = JsonSerializer.Deserialize<Settings>(textContents, opts);
                // A file holding the JSON literal null deserializes to null, and the caller's
                // settings then stay unchanged.
                if (prefs != null)
                {
                    settings = prefs;
                }
            }
            else
            {
                Save(settings);
            }
        }
        public override void Save(Settings settings)
        {
            var settingsPath = Path.Combine(dataPath, "DudesCabConfigSettings.json");
            var options = new JsonSerializerOptions
            {
                WriteIndented = true,
            };

            options.Converters.Add(
                new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, true));
            var jsonStr = JsonSerializer.Serialize(settings, typeof(Settings), options);
            if (jsonStr != null)
            {
                var settingsFile = File.OpenWrite(settingsPath);
                if (settingsFile != null)
                {
                    var toSave = jsonStr.Select(C => (byte)C).ToArray();
                    settingsFile.Write(toSave);
                    // OpenWrite does not truncate, so this removes leftover bytes when the new
                    // text is shorter than the old file.
                    settingsFile.SetLength(toSave.Length);
                    settingsFile.Close();
                }
            }
        }
    }
}

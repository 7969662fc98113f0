// Stand-in for the Xam.Plugins.Settings package (Plugin.Settings), which no registry serves: key/value settings kept in a JSON file under the user's home folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Typed key/value store.
    /// </summary>
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue);
        void AddOrUpdateValue<T>(string key, T value);
    }
}

namespace Plugin.Settings
{
    /// <summary>
    /// Entry point: the settings of the current user.
    /// </summary>
    public static class CrossSettings
    {
        private static readonly ISettings Store = new FileSettings();

        public static ISettings Current
        {
            get { return Store; }
        }
    }

    /// <summary>
    /// Settings in ~/.telnorex/settings.json. The path is taken from the home folder at each access,
    /// and every write goes straight to the file, so values survive a restart.
    /// </summary>
    internal class FileSettings : ISettings
    {
        private readonly object _lock = new object();

        private static string FilePath
        {
            get
            {
                var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                return Path.Combine(home, ".telnorex", "settings.json");
            }
        }

        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            lock (_lock)
            {
                JsonElement value;
                if (Load().TryGetValue(key, out value))
                    return value.Deserialize<T>();
                return defaultValue;
            }
        }

        public void AddOrUpdateValue<T>(string key, T value)
        {
            lock (_lock)
            {
                var values = Load();
                values[key] = JsonSerializer.SerializeToElement(value);
                var path = FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var temp = path + ".tmp";
                File.WriteAllText(temp, JsonSerializer.Serialize(values));
                File.Move(temp, path, true);
            }
        }

        private static Dictionary<string, JsonElement> Load()
        {
            var path = FilePath;
            if (!File.Exists(path))
                return new Dictionary<string, JsonElement>();
            return JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path))
                   ?? new Dictionary<string, JsonElement>();
        }
    }
}

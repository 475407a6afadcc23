// Stand-in for the Xamarin.Essentials package (the served one throws NotImplementedInReferenceAssembly here): only the members LanreDex calls; preferences kept in a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private static readonly object Sync = new object();

        // $LANREDEX_DATA_DIR/preferences.json, or ~/.lanredex/preferences.json.
        private static string FilePath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("LANREDEX_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".lanredex");
                }
                return Path.Combine(dir, "preferences.json");
            }
        }

        public static string Get(string key, string defaultValue)
        {
            lock (Sync)
            {
                return Load().TryGetValue(key, out string value) ? value : defaultValue;
            }
        }

        public static void Set(string key, string value)
        {
            lock (Sync)
            {
                Dictionary<string, string> values = Load();
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = value;
                }
                Save(values);
            }
        }

        public static void Remove(string key)
        {
            lock (Sync)
            {
                Dictionary<string, string> values = Load();
                if (values.Remove(key))
                {
                    Save(values);
                }
            }
        }

        /// <summary>
        /// Values live in a JSON file that is read again on every call and rewritten on every
        /// change, rather than in Android's shared preferences as in Xamarin.Essentials.
        /// </summary>
        private static Dictionary<string, string> Load()
        {
            string path = FilePath;
            if (!File.Exists(path))
            {
                return new Dictionary<string, string>();
            }
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
        }

        private static void Save(Dictionary<string, string> values)
        {
            string path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string temp = path + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(values));
            File.Move(temp, path, true);
        }
    }
}

// Stand-in for Xamarin.Essentials.Preferences (the served 1.8.1 throws on net10.0): the app's
// preferences kept as key=value lines in a file under the local application data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object locker = new object();

        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "xamarin.essentials.preferences");

        static Dictionary<string, string> Load()
        {
            var values = new Dictionary<string, string>();
            if (File.Exists(FilePath))
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0)
                        values[Uri.UnescapeDataString(line.Substring(0, eq))] = Uri.UnescapeDataString(line.Substring(eq + 1));
                }
            return values;
        }

        static void Store(string key, string value)
        {
            lock (locker)
            {
                var values = Load();
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllLines(FilePath, values.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value)));
            }
        }

        static string Read(string key)
        {
            lock (locker)
                return Load().TryGetValue(key, out var value) ? value : null;
        }

        public static bool ContainsKey(string key) => Read(key) != null;

        /// <summary>
        /// A null value throws here when written; the real Preferences removes the key instead.
        /// </summary>
        public static void Set(string key, string value) => Store(key, value);

        public static void Set(string key, bool value) => Store(key, value.ToString());

        public static void Set(string key, DateTime value) => Store(key, value.ToBinary().ToString(CultureInfo.InvariantCulture));

        public static string Get(string key, string defaultValue) => Read(key) ?? defaultValue;

        public static bool Get(string key, bool defaultValue) => Read(key) is string s ? bool.Parse(s) : defaultValue;

        public static DateTime Get(string key, DateTime defaultValue) =>
            Read(key) is string s ? DateTime.FromBinary(long.Parse(s, CultureInfo.InvariantCulture)) : defaultValue;
    }
}

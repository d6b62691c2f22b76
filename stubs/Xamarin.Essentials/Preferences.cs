// Stand-in for Xamarin.Essentials (its netstandard build throws on device APIs): Preferences,
// kept in a text file under LocalApplicationData so that a restart keeps them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private static readonly object Gate = new object();
        private static Dictionary<string, string> values;
        private static string filePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "CylaRen.preferences.txt");

        /// <summary>The file the preferences live in. Setting it reloads from the new file.</summary>
        public static string FilePath
        {
            get { return filePath; }
            set
            {
                lock (Gate)
                {
                    filePath = value;
                    values = null;
                }
            }
        }

        public static string Get(string key, string defaultValue)
        {
            lock (Gate)
            {
                string value;
                return Load().TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        public static bool Get(string key, bool defaultValue)
        {
            lock (Gate)
            {
                string text;
                bool value;
                if (Load().TryGetValue(key, out text) && bool.TryParse(text, out value))
                {
                    return value;
                }

                return defaultValue;
            }
        }

        public static void Set(string key, string value)
        {
            lock (Gate)
            {
                if (value == null)
                {
                    Load().Remove(key);
                }
                else
                {
                    Load()[key] = value;
                }

                Save();
            }
        }

        public static void Set(string key, bool value)
        {
            Set(key, value.ToString());
        }

        /// <summary>Removes every preference, in memory and on disk (for tests).</summary>
        public static void Clear()
        {
            lock (Gate)
            {
                values = new Dictionary<string, string>();
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
        }

        // One "key<TAB>value" line per preference, both escaped with Uri.EscapeDataString.
        private static Dictionary<string, string> Load()
        {
            if (values != null)
            {
                return values;
            }

            values = new Dictionary<string, string>();
            if (File.Exists(filePath))
            {
                foreach (var line in File.ReadAllLines(filePath, Encoding.UTF8))
                {
                    int tab = line.IndexOf('\t');
                    if (tab > 0)
                    {
                        values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
                    }
                }
            }

            return values;
        }

        private static void Save()
        {
            var lines = new List<string>();
            foreach (var pair in values)
            {
                lines.Add(Uri.EscapeDataString(pair.Key) + "\t" + Uri.EscapeDataString(pair.Value));
            }

            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            File.WriteAllLines(filePath, lines, Encoding.UTF8);
        }
    }
}

/*
 * Stores user options as key=value lines in a text file under the user's application-data folder.
 * The static constructor loads the file once, and every property assignment rewrites the whole
 * file. Each public property reads and writes through Get and Set, and CallerMemberName supplies
 * the property's own name as the key, so renaming a property orphans its stored value. Missing or
 * unparseable booleans fall back to the default given in the getter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;

namespace BDInfo
{
    public static class BDInfoSettings
    {
        private static readonly string FileName = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BDInfo", "settings.txt");

        /// <summary>
        /// In-memory copy of the file, keyed by property name; Set updates it before writing the
        /// file from it.
        /// </summary>
        private static Dictionary<string, string> values;

        static BDInfoSettings() => Load();

        public static void Load()
        {
            // Each line is split at its first '=' only, so values may contain '='; lines with no
            // '=' are dropped. A missing file gives an empty dictionary, so every getter returns
            // its default.
            values = File.Exists(FileName)
                ? File.ReadAllLines(FileName).Select(l => l.Split('=', 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1])
                : new Dictionary<string, string>();
        }

        private static string Get(string defaultValue, [CallerMemberName] string key = "") =>
            values.TryGetValue(key, out var value) ? value : defaultValue;

        private static bool Get(bool defaultValue, [CallerMemberName] string key = "") =>
            bool.TryParse(Get("", key), out var value) ? value : defaultValue;

        private static void Set(object value, [CallerMemberName] string key = "")
        {
            // Invariant culture keeps numbers and booleans in one format whatever the user's
            // locale; for example, true is stored as True, which bool.TryParse reads back.
            values[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            File.WriteAllLines(FileName, values.Select(p => p.Key + "=" + p.Value));
        }

        public static PixelPoint WindowLocation { get => PixelPoint.Parse(Get("100, 100")); set => Set(value); }
        public static Size WindowSize { get => Size.Parse(Get("1000, 800")); set => Set(value); }
        public static WindowState WindowState { get => Enum.Parse<WindowState>(Get("Normal")); set => Set(value); }
        public static bool UseDarkTheme { get => Get(true); set => Set(value); }
        public static bool StreamSizesHR { get => Get(false); set => Set(value); }
        public static bool GenerateStreamDiagnostics { get => Get(false); set => Set(value); }
        public static bool ExtendedStreamDiagnostics { get => Get(false); set => Set(value); }
        public static bool GenerateTextSummary { get => Get(true); set => Set(value); }
        public static bool AutosaveReport { get => Get(false); set => Set(value); }
        public static bool KeepStreamOrder { get => Get(false); set => Set(value); }
        public static bool FilterLoopingPlaylists { get => Get(true); set => Set(value); }
        public static bool FilterShortPlaylists { get => Get(true); set => Set(value); }
        /// <summary>
        /// int.Parse throws if the stored text is not an integer; with no entry it parses the
        /// default "20".
        /// </summary>
        public static int FilterShortPlaylistsValue { get => int.Parse(Get("20")); set => Set(value); }
        public static bool UseImagePrefix { get => Get(false); set => Set(value); }
        public static string UseImagePrefixValue { get => Get(""); set => Set(value); }
        public static bool EnableSSIF { get => Get(true); set => Set(value); }
        public static bool DisplayChapterCount { get => Get(false); set => Set(value); }
    }
}

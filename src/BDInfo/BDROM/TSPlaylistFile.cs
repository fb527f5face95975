/*
 * Holds the parsed playlist model (streams, clip entries and playlists) plus the figures derived
 * from scan statistics. PlayAt copies a disc clip into each playlist entry. Entries therefore
 * share the clip's name, duration and estimated size but carry their own index, start time and
 * played length. TSPlaylistFile.Apply turns per-clip PID byte counts into sizes and bit rates;
 * until it runs, these are zero.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ReactiveUI;

namespace BDInfo
{
    public class TSStream
    {
        /// <summary>
        /// Maps three-letter ISO codes to English names, keeping the first neutral culture for each
        /// code; an unknown code is shown as it stands.
        /// </summary>
        private static readonly Dictionary<string, string> Languages = CultureInfo.GetCultures(CultureTypes.NeutralCultures)
            .GroupBy(c => c.ThreeLetterISOLanguageName).ToDictionary(g => g.Key, g => g.First().EnglishName);

        private static readonly Dictionary<int, string> Codecs = new()
        {
            [0x1B] = "MPEG-4 AVC Video", [0x02] = "MPEG-2 Video", [0xEA] = "VC-1 Video", [0x24] = "MPEG-H HEVC Video",
            [0x20] = "MPEG-4 MVC Video", [0x80] = "LPCM Audio", [0x81] = "Dolby Digital Audio", [0x82] = "DTS Audio",
            [0x83] = "Dolby TrueHD Audio", [0x84] = "Dolby Digital Plus Audio", [0xA1] = "Dolby Digital Plus Audio",
            [0x85] = "DTS-HD High-Res Audio", [0x86] = "DTS-HD Master Audio", [0xA2] = "DTS Express", [0x03] = "MPEG Audio",
            [0x04] = "MPEG Audio", [0x90] = "Presentation Graphics", [0x91] = "Interactive Graphics", [0x92] = "Subtitle Text"
        };

        public int PID;
        public int StreamType;
        public int Kind; // 0 video, 1 audio, 2 graphics and subtitles
        public string LanguageCode = "";

        public string Codec => Codecs.GetValueOrDefault(StreamType, $"Unknown (0x{StreamType:X2})");
        public string Language => Languages.GetValueOrDefault(LanguageCode, LanguageCode);
        public string Description { get; set; } = "";
        public double BitRate { get; set; }
        public bool IsLossless => StreamType is 0x80 or 0x83 or 0x86;

        public TSStream Clone() => (TSStream)MemberwiseClone();
    }

    public class TSStreamClip
    {
        public string Name;
        public double TimeIn;
        public double Duration;

        public string ClipName => Name + ".M2TS";
        public int Index { get; set; }
        public double Length { get; set; }
        public ulong EstimatedSize { get; set; }
        public ulong TotalSize { get; set; }
        public bool IsChecked { get; set; }

        public TSStreamClip PlayAt(int index, double timeIn, double length)
        {
            // Shallow copy, so a TotalSize that Apply sets on one entry leaves the disc clip and
            // other entries unchanged.
            var item = (TSStreamClip)MemberwiseClone();
            (item.Index, item.TimeIn, item.Length) = (index, timeIn, length);
            return item;
        }
    }

    public class TSPlaylistFile : ReactiveObject
    {
        private bool isChecked;
        private ulong totalSize;

        public string PlayListName { get; set; }
        public List<TSStreamClip> Items = new();
        public List<TSStream> Streams = new();
        public List<double> ChapterTimes = new();

        public bool IsChecked { get => isChecked; set => this.RaiseAndSetIfChanged(ref isChecked, value); }
        public ulong TotalSize { get => totalSize; set => this.RaiseAndSetIfChanged(ref totalSize, value); }
        public int Chapters => ChapterTimes.Count;
        public int Group { get; set; }
        public double Length => Items.Sum(i => i.Length);
        /// <summary>
        /// Sums through decimal because Enumerable.Sum has no ulong overload.
        /// </summary>
        public ulong EstimatedSize => (ulong)Items.Sum(i => (decimal)i.EstimatedSize);
        /// <summary>
        /// True when any clip name repeats within the playlist.
        /// </summary>
        public bool HasLoops => Items.Select(i => i.Name).Distinct().Count() < Items.Count;
        public double TotalBitRate => TotalSize * 8 / Length;

        public IEnumerable<TSStream> SortedStreams => BDInfoSettings.KeepStreamOrder
            ? Streams : Streams.OrderBy(s => s.Kind * 2 + (s.Kind == 1 && !s.IsLossless ? 1 : 0));

        public void Apply(Dictionary<string, Dictionary<int, PidStats>> stats)
        {
            foreach (var item in Items)
                item.TotalSize = (ulong)(stats.GetValueOrDefault(item.Name)?.Values.Sum(s => s.Bytes) * item.Length / item.Duration ?? 0);
            foreach (var stream in Streams)
                stream.BitRate = Items.Sum(i => (stats.GetValueOrDefault(i.Name)?.GetValueOrDefault(stream.PID)?.Bytes ?? 0) * 8 / i.Duration * i.Length) / Length;
            TotalSize = (ulong)Items.Sum(i => (decimal)i.TotalSize);
        }
    }
}

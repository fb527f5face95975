/*
 * Builds the plain-text disc report: a disc summary, then each given playlist's totals and
 * column-aligned tables of streams, files, chapters and, when enabled, per-PID diagnostics, and
 * last an optional quick summary. Sizes, times and rates go through the converters' Format
 * methods, so StreamSizesHR affects both the report and the display. Playlist and stream sizes and
 * rates come from the scan, so before one they read zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BDInfo.Converters;

namespace BDInfo
{
    public static class ReportGenerator
    {
        /// <summary>
        /// Indexed by TSStream.Kind, which is 0 to 2.
        /// </summary>
        private static readonly string[] Kinds = { "Video", "Audio", "Subtitle" };

        public static string Summary(BDROM disc) => $"Disc Title: {disc.VolumeLabel}\nDisc Size: {Size(disc.Size)}\nProtection: {disc.Protection}\n";

        /// <summary>
        /// The " bytes" suffix is added only to the exact-count form, since the readable form
        /// already ends in a unit.
        /// </summary>
        private static string Size(ulong size) => FileSizeConverter.Format(size) + (BDInfoSettings.StreamSizesHR ? "" : " bytes");

        private static string Time(double seconds) => TimeSpanConverter.Format(seconds);

        private static string Rate(double bitrate) => BitrateConverter.Format(bitrate);

        private static void Table(StringBuilder report, string title, IEnumerable<object[]> rows, params string[] header)
        {
            var lines = rows.Select(r => r.Select(c => Convert.ToString(c)).ToArray()).ToList();
            // A table with no rows is left out, heading included.
            if (lines.Count == 0) return;
            lines.InsertRange(0, new[] { header, header.Select(h => new string('-', h.Length)).ToArray() });
            // Each column is two characters wider than its longest cell, header included; trailing
            // padding is trimmed from each line.
            var widths = header.Select((_, i) => lines.Max(r => r[i].Length) + 2).ToArray();
            report.Append($"\n{title}:\n\n");
            foreach (var line in lines)
                report.AppendLine(string.Concat(line.Select((c, i) => c.PadRight(widths[i]))).TrimEnd());
        }

        public static string Generate(BDROM disc, List<TSPlaylistFile> playlists)
        {
            var report = new StringBuilder(Summary(disc));
            foreach (var playlist in playlists)
            {
                report.Append($"\n********************\nPLAYLIST: {playlist.PlayListName}\n********************\n\n");
                report.Append($"Name: {playlist.PlayListName}\nLength: {Time(playlist.Length)}\nSize: {Size(playlist.TotalSize)}\n" +
                    $"Total Bitrate: {Rate(playlist.TotalBitRate)}\n");
                for (var kind = 0; kind < 3; kind++)
                    Table(report, Kinds[kind].ToUpperInvariant(), playlist.SortedStreams.Where(s => s.Kind == kind)
                        .Select(s => new object[] { s.Codec, s.Language, Rate(s.BitRate), s.Description }), "Codec", "Language", "Bitrate", "Description");
                Table(report, "FILES", playlist.Items.Select(i => new object[] { i.ClipName, Time(i.TimeIn), Time(i.Length), Size(i.TotalSize),
                    Rate(i.TotalSize * 8 / i.Length) }), "Name", "Time In", "Length", "Size", "Total Bitrate");
                var chapters = playlist.ChapterTimes;
                // Each chapter lasts until the next one starts, and the last one until the
                // playlist ends.
                Table(report, "CHAPTERS", chapters.Select((t, i) => new object[] { i + 1, Time(t), Time((i + 1 < chapters.Count ? chapters[i + 1] : playlist.Length) - t) }),
                    "Number", "Time In", "Length");
                if (!BDInfoSettings.GenerateStreamDiagnostics) continue;
                var extended = BDInfoSettings.ExtendedStreamDiagnostics;
                // One row for each distinct clip and each playlist stream, using stats from the
                // last scan; a clip or PID with none shows zeros.
                Table(report, "STREAM DIAGNOSTICS", playlist.Items.DistinctBy(i => i.Name).SelectMany(i => playlist.Streams.Select(s =>
                {
                    var stats = disc.Stats.GetValueOrDefault(i.Name)?.GetValueOrDefault(s.PID) ?? new PidStats();
                    var row = new object[] { i.ClipName, $"0x{s.PID:X4}", Kinds[s.Kind], s.Codec, s.Language, i.Duration.ToString("F3"),
                        Rate(stats.Bytes * 8 / i.Duration), stats.Bytes.ToString("N0"), stats.Packets.ToString("N0") };
                    // Extended mode adds the PES packet count and the largest PES size for video
                    // only, with blanks for other kinds so every row has the same column count.
                    return extended ? row.Concat(s.Kind == 0 ? new object[] { stats.PesPackets.ToString("N0"), stats.PesMax.ToString("N0") } : new object[] { "", "" }).ToArray() : row;
                })), new[] { "File", "PID", "Type", "Codec", "Language", "Seconds", "Bitrate", "Bytes", "Packets" }
                    .Concat(extended ? new[] { "Frames", "Max Frame Bytes" } : []).ToArray());
            }
            if (!BDInfoSettings.GenerateTextSummary) return report.ToString();
            report.Append($"\nQUICK SUMMARY:\n\nDisc Title: {disc.VolumeLabel}\nDisc Size: {Size(disc.Size)}\n");
            foreach (var playlist in playlists)
            {
                report.Append($"\nPlaylist: {playlist.PlayListName}\nSize: {Size(playlist.TotalSize)}\nLength: {Time(playlist.Length)}\n" +
                    $"Total Bitrate: {Rate(playlist.TotalBitRate)}\n");
                foreach (var s in playlist.SortedStreams)
                    report.AppendLine(Kinds[s.Kind] + ": " + string.Join(" / ", new[] { s.Codec, s.Language, Rate(s.BitRate), s.Description }.Where(t => t != "")));
            }
            return report.ToString();
        }
    }
}

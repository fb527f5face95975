/*
 * Opens a Blu-ray disc either from a UDF image file or from a folder tree containing BDMV, and
 * parses its clip-info and playlist files into TSStreamClip and TSPlaylistFile objects. The
 * constructor first indexes the files under BDMV by bare name and reads one duration per clip. It
 * then parses each playlist, which looks its clips up by name, so the clips must be built first.
 * Binary fields are read big-endian through U16 and U32. Scan is static and separate: it walks one
 * clip's packets and counts bytes per PID, and callers store the result in Stats.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using DiscUtils.Udf;

namespace BDInfo
{
    public class PidStats
    {
        /// <summary>
        /// Per-PID counters filled by Scan; PesSize is the running size of the current PES packet
        /// and PesMax the largest seen.
        /// </summary>
        public long Packets, Bytes, PesPackets, PesMax, PesSize;
    }

    public class BDROM
    {
        private readonly string root;
        private readonly UdfReader udf;
        private readonly Dictionary<string, string> files;

        public string VolumeLabel;
        public ulong Size;
        public string Protection;
        public List<TSPlaylistFile> PlaylistFiles = new();
        public List<TSStreamClip> StreamClips;
        public Dictionary<string, Dictionary<int, PidStats>> Stats = new();

        public BDROM(string path)
        {
            if (File.Exists(path))
            {
                var stream = File.OpenRead(path);
                if (!UdfReader.Detect(stream)) throw new IOException(path + " is not a UDF disc image.");
                udf = new UdfReader(stream);
                VolumeLabel = udf.VolumeLabel;
            }
            else
            {
                // Walks up from the given path to the first folder, itself included, that holds
                // BDMV, so any subfolder of a disc tree is accepted.
                for (var dir = new DirectoryInfo(path); dir != null && root == null; dir = dir.Parent)
                    if (Directory.Exists(Path.Combine(dir.FullName, "BDMV"))) root = dir.FullName;
                VolumeLabel = Path.GetFileName(root ?? throw new DirectoryNotFoundException("No BDMV folder found in " + path + "."));
            }
            Size = (ulong)Files("", SearchOption.AllDirectories).Sum(Length);
            var protection = new[] { Exists("AACS") ? "AACS" : null, Exists("BDSVM") ? "BD+" : null }.Where(p => p != null);
            Protection = protection.Any() ? string.Join(" / ", protection) : "None";
            // Keys are bare file names compared case-insensitively, mapped to the full path in the
            // image or on disk; backslashes become slashes first so GetFileName also splits UDF
            // paths.
            files = new[] { "PLAYLIST", "CLIPINF", "STREAM", "STREAM/SSIF" }.SelectMany(d => Files("BDMV/" + d))
                .ToDictionary(f => Path.GetFileName(f.Replace('\\', '/')), StringComparer.OrdinalIgnoreCase);
            StreamClips = files.Keys.Where(f => f.EndsWith(".m2ts", StringComparison.OrdinalIgnoreCase)).Order().Select(f =>
            {
                var name = f[..5].ToUpperInvariant();
                var clpi = Read(name + ".clpi");
                // The 32-bit value at offset 8 points to a block whose fields at +18 and +22 are
                // subtracted and divided by 45000 to give seconds; for example, 0 and 5,400,000
                // give 120 s.
                var seq = (int)U32(clpi, 8);
                var duration = (U32(clpi, seq + 22) - U32(clpi, seq + 18)) / 45000.0;
                return new TSStreamClip { Name = name, Duration = duration, Length = duration, EstimatedSize = (ulong)FileLength(f) };
            }).ToList();
            foreach (var name in files.Keys.Where(f => f.EndsWith(".mpls", StringComparison.OrdinalIgnoreCase)).Order())
                PlaylistFiles.Add(ReadPlaylist(name.ToUpperInvariant(), Read(name)));
        }

        private string PathOf(string name) => udf != null ? name.Replace('/', '\\') : Path.Combine(root, name);

        private bool Exists(string name) => udf?.Exists(PathOf(name)) ?? Path.Exists(PathOf(name));

        private IEnumerable<string> Files(string dir, SearchOption option = SearchOption.TopDirectoryOnly) => udf != null
            ? udf.DirectoryExists(PathOf(dir)) ? udf.GetFiles(PathOf(dir), "*.*", option) : []
            : Directory.Exists(PathOf(dir)) ? Directory.GetFiles(PathOf(dir), "*", option) : [];

        private long Length(string file) => udf?.GetFileLength(file) ?? new FileInfo(file).Length;

        /// <summary>
        /// Takes a bare name from the index; a name not in the index throws KeyNotFoundException.
        /// </summary>
        public long FileLength(string file) => Length(files[file]);

        /// <summary>
        /// The caller owns and must dispose the returned stream.
        /// </summary>
        public Stream Open(string file) => udf != null ? udf.OpenFile(files[file], FileMode.Open, FileAccess.Read) : File.OpenRead(files[file]);

        public bool HasFile(string file) => files.ContainsKey(file);

        private byte[] Read(string file)
        {
            using var stream = Open(file);
            var data = new MemoryStream();
            stream.CopyTo(data);
            return data.ToArray();
        }

        /// <summary>
        /// Big-endian: bytes 0x01 0x02 give 258.
        /// </summary>
        private static int U16(byte[] data, int pos) => data[pos] << 8 | data[pos + 1];

        private static uint U32(byte[] data, int pos) => (uint)(U16(data, pos) << 16 | U16(data, pos + 2));

        private TSPlaylistFile ReadPlaylist(string name, byte[] data)
        {
            var playlist = new TSPlaylistFile { PlayListName = name };
            // Offset 8 holds the start of the item list; the item count is at +6 and the first
            // item at +10.
            var pos = (int)U32(data, 8);
            var count = U16(data, pos + 6);
            var starts = new List<(double TimeIn, uint In)>();
            pos += 10;
            for (var i = 0; i < count; i++)
            {
                // Each item begins with a 16-bit length that excludes itself, so the next item
                // starts 2 + length bytes on.
                var next = pos + 2 + U16(data, pos);
                var clip = StreamClips.First(c => c.Name == Encoding.ASCII.GetString(data, pos + 2, 5));
                var timeIn = U32(data, pos + 14);
                // Records where this item starts on the playlist timeline and its in-time in clip
                // units, so chapter marks can be mapped below.
                starts.Add((playlist.Length, timeIn));
                playlist.Items.Add(clip.PlayAt(i + 1, playlist.Length, (U32(data, pos + 18) - timeIn) / 45000.0));
                // Streams are read from the first item only. When bit 0x10 of byte pos+12 is set,
                // a block of 2 + (n − 1) × 10 bytes is skipped, where n is the byte at pos+34.
                if (i == 0) ReadStreams(playlist, data, pos + 34 + ((data[pos + 12] & 0x10) != 0 ? 2 + (data[pos + 34] - 1) * 10 : 0));
                pos = next;
            }
            pos = (int)U32(data, 12);
            for (var i = 0; i < U16(data, pos + 4); i++)
            {
                var mark = pos + 6 + i * 14;
                var start = starts[U16(data, mark + 2)];
                // Only marks whose type byte is 1 become chapters. The time is the item's playlist
                // start plus the mark's offset from the item's in-time; for example, a start of
                // 600 s, an in-time of 900,000 and a mark at 1,800,000 give 620 s.
                if (data[mark + 1] == 1) playlist.ChapterTimes.Add(start.TimeIn + (U32(data, mark + 4) - start.In) / 45000.0);
            }
            return playlist;
        }

        private static void ReadStreams(TSPlaylistFile playlist, byte[] data, int pos)
        {
            // Four one-byte counts, one per stream group; groups 2 and 3 both become Kind 2
            // through Math.Min.
            var counts = data.Skip(pos + 4).Take(4).ToArray();
            pos += 16;
            for (var kind = 0; kind < 4; kind++)
                for (var i = 0; i < counts[kind]; i++)
                {
                    // Each entry is a length-prefixed block holding the PID, followed by a
                    // length-prefixed attribute block; the PID's offset in the first block depends
                    // on its type byte.
                    var attr = pos + 1 + data[pos];
                    var type = data[pos + 1];
                    var stream = new TSStream
                    {
                        PID = U16(data, pos + (type == 1 ? 2 : type == 3 ? 3 : 4)), StreamType = data[attr + 1], Kind = Math.Min(kind, 2)
                    };
                    // The high nibble picks one name and the low nibble the other; for example,
                    // video 0x61 gives "1080p / 23.976 fps". An index past a table gives an empty
                    // part.
                    var format = data[attr + 2];
                    if (kind == 0)
                        stream.Description = $"{Pick(format >> 4, "", "480i", "576i", "480p", "1080i", "720p", "1080p", "576p", "2160p")} / " +
                            $"{Pick(format & 15, "", "23.976", "24", "25", "29.97", "", "50", "59.94")} fps";
                    else if (kind == 1)
                    {
                        stream.Description = $"{Pick(format >> 4, "", "Mono", "", "Stereo", "", "", "Multi-Channel")} / " +
                            $"{Pick(format & 15, "", "48 kHz", "", "", "96 kHz", "192 kHz")}";
                        stream.LanguageCode = Encoding.ASCII.GetString(data, attr + 3, 3);
                    }
                    else stream.LanguageCode = Encoding.ASCII.GetString(data, attr + (stream.StreamType == 0x92 ? 3 : 2), 3);
                    playlist.Streams.Add(stream);
                    pos = attr + 1 + data[attr];
                }
        }

        private static string Pick(int index, params string[] names) => names.ElementAtOrDefault(index) ?? "";

        public static Dictionary<int, PidStats> Scan(Stream stream, Action<int> progress, CancellationToken token)
        {
            var stats = new Dictionary<int, PidStats>();
            var buffer = new byte[192 * 4096];
            int length;
            // ReadAtLeast fills the whole buffer unless the stream ends, so every full read holds
            // whole 192-byte records and none is split across reads; a short tail is ignored.
            while ((length = stream.ReadAtLeast(buffer, buffer.Length, false)) > 0)
            {
                token.ThrowIfCancellationRequested();
                for (var pos = 0; pos + 192 <= length; pos += 192)
                {
                    // Each record has a 4-byte prefix before the transport packet, so the 0x47
                    // sync byte sits at offset 4; records without it are skipped.
                    if (buffer[pos + 4] != 0x47) continue;
                    var pid = (buffer[pos + 5] & 0x1F) << 8 | buffer[pos + 6];
                    if (!stats.TryGetValue(pid, out var s)) stats[pid] = s = new PidStats();
                    s.Packets++;
                    s.Bytes += 192;
                    // The start flag begins a new PES packet, so its running size resets.
                    if ((buffer[pos + 5] & 0x40) != 0)
                    {
                        s.PesPackets++;
                        s.PesSize = 0;
                    }
                    // Adaptation-field control 1 adds a full 184-byte payload, 3 adds 183 bytes
                    // less the adaptation length at byte 8, and other values add nothing.
                    var control = buffer[pos + 7] >> 4 & 3;
                    s.PesSize += control == 1 ? 184 : control == 3 ? 183 - buffer[pos + 8] : 0;
                    s.PesMax = Math.Max(s.PesMax, s.PesSize);
                }
                // Reports the bytes read in this chunk, not a running total.
                progress(length);
            }
            return stats;
        }
    }
}

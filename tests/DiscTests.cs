/*
 * Tests that open the sample disc from its folder, from a gzipped ISO and from paths that are not
 * discs, and check playlist order, groups, lengths, chapters, sizes, stream lists, both playlist
 * filters and a custom playlist. Each test gets a new view model from TestApp.Open, which rescans
 * the path with fixed filter and display settings.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using BDInfo.ViewModels;
using Xunit;
using static BDInfo.Tests.TestApp;

namespace BDInfo.Tests
{
    public class DiscTests
    {
        /// <summary>
        /// Lists playlists by the first five characters of their names, so 00000.MPLS becomes
        /// 00000, joined by spaces.
        /// </summary>
        private static string Names(MainWindowViewModel viewModel) => string.Join(" ", viewModel.PlaylistFiles.Select(p => p.PlayListName[..5]));

        [AvaloniaFact]
        public async Task ReadsPlaylistsStreamFilesAndStreamsFromFolder()
        {
            var viewModel = await Open(Path.Combine(Disc, "BDMV"));
            // The expected order lines up with the group and length lists below: 00000 at 90 s and
            // 00003 at 60 s in group 1, 00001 at 20 s and 00002 at 5 s in group 2.
            Assert.Equal("00000 00003 00001 00002", Names(viewModel));
            Assert.Equal(new[] { 1, 1, 2, 2 }, viewModel.PlaylistFiles.Select(p => p.Group));
            Assert.Equal(new[] { 90.0, 60, 20, 5 }, viewModel.PlaylistFiles.Select(p => p.Length));
            var playlist = viewModel.PlaylistFiles[0];
            Assert.Equal(new[] { 0.0, 30, 60, 75 }, playlist.ChapterTimes);
            // The estimate sums the two clip sizes, 78144 + 39744 = 117888 bytes.
            Assert.Equal(78144UL + 39744, playlist.EstimatedSize);
            Assert.Contains("Disc Title: disc\nDisc Size: 222,522 bytes\nProtection: AACS", viewModel.DiscSummary);
            // Selecting a playlist is what fills StreamFiles and Streams for it.
            viewModel.SelectedPlaylist = playlist;
            // Each entry is clip name, index, length in seconds and estimated size; 60 + 30 = 90 s
            // matches the playlist length.
            Assert.Equal(new[] { "00001.M2TS 1 60 78144", "00002.M2TS 2 30 39744" },
                viewModel.StreamFiles.Select(f => $"{f.ClipName} {f.Index} {f.Length} {f.EstimatedSize}"));
            // Presentation Graphics has an empty description, hence the trailing space.
            Assert.Equal(new[]
            {
                "MPEG-4 AVC Video  1080p / 23.976 fps", "DTS-HD Master Audio French Multi-Channel / 48 kHz",
                "Dolby Digital Audio English Multi-Channel / 48 kHz", "Presentation Graphics English "
            }, viewModel.Streams.Select(s => $"{s.Codec} {s.Language} {s.Description}"));
        }

        [AvaloniaFact]
        public async Task ReadsTheSameFromIso()
        {
            // The image is decompressed to a fixed name in the temp folder, and File.Create
            // overwrites any copy left from an earlier run.
            var iso = Path.Combine(Path.GetTempPath(), "bdinfo-sample.iso");
            using (var file = File.Create(iso))
                new GZipStream(File.OpenRead(Disc + ".iso.gz"), CompressionMode.Decompress).CopyTo(file);
            var viewModel = await Open(iso);
            Assert.Equal("00000 00003 00001 00002", Names(viewModel));
            Assert.Equal(new[] { 0.0, 30, 60, 75 }, viewModel.PlaylistFiles[0].ChapterTimes);
            // Read from the ISO, the title is SAMPLE_DISC, where the folder version gives disc.
            Assert.StartsWith("Disc Title: SAMPLE_DISC", viewModel.DiscSummary);
            // Here the size comes from a scan and must equal the folder case's estimate of 117888
            // bytes.
            await viewModel.StartScan();
            Assert.Equal(78144UL + 39744, viewModel.PlaylistFiles[0].TotalSize);
        }

        [AvaloniaFact]
        public async Task FiltersLoopingAndShortPlaylists()
        {
            // The loop filter drops 00001; the short filter, set to 20 s by Open, drops 00002 at 5
            // s but keeps 00001 at exactly 20 s; both together leave group 1.
            Assert.Equal("00000 00003 00002", Names(await Open(Disc, filterLoops: true)));
            Assert.Equal("00000 00003 00001", Names(await Open(Disc, filterShort: true)));
            Assert.Equal("00000 00003", Names(await Open(Disc, true, true)));
        }

        [AvaloniaFact]
        public async Task KeepsStreamOrderWhenAsked()
        {
            var viewModel = await Open(Disc);
            // With KeepStreamOrder on, streams are expected in PID order; the setting is switched
            // off again afterwards.
            viewModel.KeepStreamOrder = true;
            viewModel.SelectedPlaylist = viewModel.PlaylistFiles[0];
            Assert.Equal(new[] { 0x1011, 0x1100, 0x1101, 0x1200 }, viewModel.Streams.Select(s => s.PID));
            viewModel.KeepStreamOrder = false;
        }

        [AvaloniaFact]
        public async Task AddsACustomPlaylistOfCheckedClips()
        {
            var viewModel = await Open(Disc, true, true);
            // Pressing OK with no clip checked is expected to add nothing, leaving the two
            // filtered playlists.
            var custom = new PlaylistViewModel(viewModel) { PlaylistName = "Custom" };
            custom.Ok();
            Assert.Equal(2, viewModel.PlaylistFiles.Count);
            // Checking two clips and pressing OK again appends a third playlist, already checked,
            // built from those clips.
            custom.Clips[2].IsChecked = custom.Clips[1].IsChecked = true;
            custom.Ok();
            var playlist = viewModel.PlaylistFiles[2];
            Assert.True(playlist.IsChecked);
            Assert.Equal("00002 00003", string.Join(" ", playlist.Items.Select(i => i.Name)));
            Assert.Equal(40, playlist.Length);
            Assert.Equal(new[] { 0x1011, 0x1101, 0x1100, 0x1200 }, playlist.SortedStreams.Select(s => s.PID));
            await viewModel.StartScan();
            // After a scan its size is the two clips' scanned sizes, 39744 + 14784 = 54528 bytes.
            Assert.Equal(39744UL + 14784, playlist.TotalSize);
        }

        [AvaloniaFact]
        public async Task ShowsNoPlaylistsForWhatIsNotADisc()
        {
            // An empty temp folder and a text file named .iso both stand for paths that hold no
            // disc.
            var empty = Directory.CreateTempSubdirectory().FullName;
            var viewModel = await Open(Path.Combine(Disc, "BDMV"));
            viewModel.Folder = empty;
            // Rescanning the new folder must clear the playlists and summary loaded from the real
            // disc.
            await viewModel.Rescan();
            Assert.Empty(viewModel.PlaylistFiles);
            Assert.Null(viewModel.DiscSummary);
            File.WriteAllText(Path.Combine(empty, "x.iso"), "not a disc image");
            viewModel = await Open(Path.Combine(empty, "x.iso"));
            Assert.Empty(viewModel.PlaylistFiles);
        }
    }
}

/*
 * Tests the text report of a scanned sample disc: which playlists it covers, and how the settings
 * for human-readable sizes, stream diagnostics and a quick summary change it. Each test opens the
 * disc with TestApp.Open and scans before reading Report.
 */
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using Xunit;
using static BDInfo.Tests.TestApp;

namespace BDInfo.Tests
{
    public class ReportTests
    {
        [AvaloniaFact]
        public async Task ReportsTheCheckedPlaylistsWithScannedFigures()
        {
            var viewModel = await Open(Disc);
            await viewModel.StartScan();
            var report = viewModel.Report;
            Assert.StartsWith("Disc Title: disc\nDisc Size: 222,522 bytes\nProtection: AACS\n", report);
            Assert.Contains("PLAYLIST: 00000.MPLS", report);
            // The total bitrate follows from 117,888 bytes × 8 / 90 s ≈ 10,479 bps, shown as 10
            // kbps.
            Assert.Contains("Name: 00000.MPLS\nLength: 0:01:30.000\nSize: 117,888 bytes\nTotal Bitrate: 10 kbps\n", report);
            Assert.Contains("MPEG-4 AVC Video            8 kbps   1080p / 23.976 fps", report);
            Assert.Contains("DTS-HD Master Audio  French    2 kbps   Multi-Channel / 48 kHz", report);
            // Clip row: name, start within the playlist, length, size and bitrate.
            Assert.Contains("00002.M2TS  0:01:00.000  0:00:30.000  39,744 bytes  11 kbps", report);
            // Chapter 4 starts at 75 s and runs the last 15 s up to the 90 s end.
            Assert.Contains("4       0:01:15.000  0:00:15.000", report);
            // Once 00002 is checked, the report is expected to list it and no longer 00000.
            viewModel.PlaylistFiles[3].IsChecked = true;
            report = viewModel.Report;
            Assert.Contains("PLAYLIST: 00002.MPLS", report);
            Assert.DoesNotContain("PLAYLIST: 00000.MPLS", report);
        }

        [AvaloniaFact]
        public async Task SettingsShapeTheReport()
        {
            var viewModel = await Open(Disc);
            await viewModel.StartScan();
            viewModel.StreamSizesHR = true;
            viewModel.GenerateStreamDiagnostics = true;
            viewModel.GenerateTextSummary = true;
            var report = viewModel.Report;
            // 115.13 KB is 117,888 / 1024 = 115.125; the disc's 222,522 bytes likewise become
            // 217.31 KB.
            Assert.Contains("Size: 115.13 KB", report);
            // Diagnostics row: file, PID, type, codec, seconds, bitrate, bytes and packets, where
            // 57,600 / 192 = 300 packets.
            Assert.Contains("00001.M2TS  0x1011  Video     MPEG-4 AVC Video                 60.000   8 kbps   57,600  300", report);
            // The frame columns appear only once extended diagnostics is also on.
            Assert.DoesNotContain("Frames", report);
            Assert.StartsWith("Disc Title: disc\nDisc Size: 217.31 KB\n", report);
            Assert.Contains("QUICK SUMMARY:\n\nDisc Title: disc\nDisc Size: 217.31 KB\n\nPlaylist: 00000.MPLS\n", report);
            Assert.Contains("Video: MPEG-4 AVC Video / 8 kbps / 1080p / 23.976 fps\n", report);
            Assert.Contains("Audio: DTS-HD Master Audio / French / 2 kbps / Multi-Channel / 48 kHz\n", report);
            viewModel.ExtendedStreamDiagnostics = true;
            Assert.Contains("Packets  Frames  Max Frame Bytes", viewModel.Report);
            Assert.Contains("57,600  300      30      1,840", viewModel.Report);
            // The chained assignment turns all four settings off, after which neither section may
            // appear.
            viewModel.StreamSizesHR = viewModel.GenerateStreamDiagnostics = viewModel.ExtendedStreamDiagnostics = viewModel.GenerateTextSummary = false;
            Assert.DoesNotContain("QUICK SUMMARY", viewModel.Report);
            Assert.DoesNotContain("STREAM DIAGNOSTICS", viewModel.Report);
        }
    }
}

/*
 * Tests the scan: bitrates and sizes worked out from 192-byte packet counts over the sample's 90 s
 * playlist, cancelling by starting a new scan while one runs, and reading SSIF files in place of
 * M2TS files.
 */
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using Xunit;
using static BDInfo.Tests.TestApp;

namespace BDInfo.Tests
{
    public class ScanTests
    {
        [AvaloniaFact]
        public async Task MeasuresBitratesAndSizesFromPacketCounts()
        {
            var viewModel = await Open(Disc);
            viewModel.SelectedPlaylist = viewModel.PlaylistFiles[0];
            await viewModel.StartScan();
            Assert.Equal(100, viewModel.ScanProgress);
            Assert.False(viewModel.IsScanRunning);
            // The video stream has 300 packets in one clip and 150 in the other: 450 × 192 bytes ×
            // 8 bits / 90 s = 7,680 bps.
            Assert.Equal((300 + 150) * 192 * 8 / 90.0, viewModel.Streams[0].BitRate, 6);
            Assert.Equal((60 + 30) * 192 * 8 / 90.0, viewModel.Streams[1].BitRate, 6);
            Assert.Equal(new ulong[] { 78144, 39744 }, viewModel.StreamFiles.Select(f => f.TotalSize));
            // 00000 spans both clips and 00003 only the first; 00001 and 00002 are expected at
            // twice and half of 14,784 bytes.
            Assert.Equal(new ulong[] { 78144 + 39744, 78144, 2 * 14784, 14784 / 2 }, viewModel.PlaylistFiles.Select(p => p.TotalSize));
        }

        [AvaloniaFact]
        public async Task CancelKeepsLastFiguresAndAllowsANewScan()
        {
            var viewModel = await Open(Disc);
            // A second StartScan while the first runs is expected to cancel it, keeping the
            // earlier figures, all 0 here, rather than partial ones.
            var scan = viewModel.StartScan();
            await viewModel.StartScan();
            await scan;
            Assert.False(viewModel.IsScanRunning);
            Assert.All(viewModel.PlaylistFiles, p => Assert.Equal(0UL, p.TotalSize));
            await viewModel.StartScan();
            Assert.Equal(78144UL + 39744, viewModel.PlaylistFiles[0].TotalSize);
        }

        [AvaloniaFact]
        public async Task ReadsSsifInsteadOfM2tsWhenEnabled()
        {
            var viewModel = await Open(Disc);
            viewModel.EnableSSIF = true;
            viewModel.PlaylistFiles[1].IsChecked = true;
            await viewModel.StartScan();
            // With SSIF on, the checked 00003 reads 87,744 bytes instead of 78,144, and 00001 is
            // expected to stay at 0.
            Assert.Equal(87744UL, viewModel.PlaylistFiles[1].TotalSize);
            Assert.Equal(0UL, viewModel.PlaylistFiles[2].TotalSize);
            viewModel.EnableSSIF = false;
        }
    }
}

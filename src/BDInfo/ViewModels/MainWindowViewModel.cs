/*
 * View model for the main window: it opens a disc folder or image, lists its playlists, runs the
 * bit-rate scan and produces the report. Rescan builds a BDROM on a worker thread, then filters
 * and groups its playlists. StartScan reads the chosen clips on a worker thread, applies the
 * statistics to every playlist and refreshes the shown lists. Progress counters are shared between
 * the scan thread and a dispatcher timer that copies them into bound properties. The settings
 * properties pass straight through to BDInfoSettings, so each change is saved at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using BDInfo.Views;
using MessageBox.Avalonia;
using MessageBox.Avalonia.Enums;
using ReactiveUI;

namespace BDInfo.ViewModels
{
    public class MainWindowViewModel : ViewModelBase
    {
        private string folder;
        private bool showConfig, isPopupVisible, isScanRunning;
        private List<TSPlaylistFile> playlistFiles = new();
        private TSPlaylistFile selectedPlaylist;
        private int selectedPlaylistIndex = -1;
        private List<TSStreamClip> streamFiles = new();
        private List<TSStream> streams = new();
        private string discSummary, processedFile;
        private TimeSpan elapsedTime, remainingTime;
        private double scanProgress;
        /// <summary>
        /// Non-null while a scan runs; StartScan uses it to tell a start from a cancel.
        /// </summary>
        private CancellationTokenSource scan;
        /// <summary>
        /// Written from the scan thread and read by the progress timer; bytesRead is increased with
        /// Interlocked.Add.
        /// </summary>
        private long bytesRead, bytesTotal;
        private string scanFile;
        private readonly Stopwatch scanWatch = new();

        public MainWindowViewModel()
        {
        }

        public MainWindowViewModel(string[] args)
        {
            // The first argument is taken as the disc path and loaded without awaiting; Rescan
            // shows its own errors.
            Folder = args[0];
            _ = Rescan();
        }

        public BDROM Disc { get; private set; }
        public Size WindowSize => BDInfoSettings.WindowSize;
        public WindowState WindowState { get => BDInfoSettings.WindowState; set => BDInfoSettings.WindowState = value; }

        public bool StreamSizesHR { get => BDInfoSettings.StreamSizesHR; set => BDInfoSettings.StreamSizesHR = value; }
        public bool GenerateStreamDiagnostics { get => BDInfoSettings.GenerateStreamDiagnostics; set => BDInfoSettings.GenerateStreamDiagnostics = value; }
        public bool ExtendedStreamDiagnostics { get => BDInfoSettings.ExtendedStreamDiagnostics; set => BDInfoSettings.ExtendedStreamDiagnostics = value; }
        public bool GenerateTextSummary { get => BDInfoSettings.GenerateTextSummary; set => BDInfoSettings.GenerateTextSummary = value; }
        public bool AutosaveReport { get => BDInfoSettings.AutosaveReport; set => BDInfoSettings.AutosaveReport = value; }
        public bool KeepStreamOrder { get => BDInfoSettings.KeepStreamOrder; set => BDInfoSettings.KeepStreamOrder = value; }
        public bool FilterLoopingPlaylists { get => BDInfoSettings.FilterLoopingPlaylists; set => BDInfoSettings.FilterLoopingPlaylists = value; }
        public bool FilterShortPlaylists { get => BDInfoSettings.FilterShortPlaylists; set => BDInfoSettings.FilterShortPlaylists = value; }
        public int FilterShortPlaylistsValue { get => BDInfoSettings.FilterShortPlaylistsValue; set => BDInfoSettings.FilterShortPlaylistsValue = value; }
        public bool UseImagePrefix { get => BDInfoSettings.UseImagePrefix; set => BDInfoSettings.UseImagePrefix = value; }
        public string UseImagePrefixValue { get => BDInfoSettings.UseImagePrefixValue; set => BDInfoSettings.UseImagePrefixValue = value; }
        public bool EnableSSIF { get => BDInfoSettings.EnableSSIF; set => BDInfoSettings.EnableSSIF = value; }
        public bool DisplayChapterCount { get => BDInfoSettings.DisplayChapterCount; set => BDInfoSettings.DisplayChapterCount = value; }
        public bool UseDarkTheme { get => BDInfoSettings.UseDarkTheme; set => BDInfoSettings.UseDarkTheme = value; }

        public bool ShowConfig
        {
            get => showConfig;
            set
            {
                this.RaiseAndSetIfChanged(ref showConfig, value);
                // Also notifies DisplayChapterCount, which reads straight from BDInfoSettings and
                // raises no change of its own.
                this.RaisePropertyChanged(nameof(DisplayChapterCount));
            }
        }

        public bool IsPopupVisible { get => isPopupVisible; set => this.RaiseAndSetIfChanged(ref isPopupVisible, value); }
        public bool IsScanRunning { get => isScanRunning; set => this.RaiseAndSetIfChanged(ref isScanRunning, value); }
        public string Folder { get => folder; set => this.RaiseAndSetIfChanged(ref folder, value); }
        public List<TSPlaylistFile> PlaylistFiles { get => playlistFiles; set => this.RaiseAndSetIfChanged(ref playlistFiles, value); }
        public int SelectedPlaylistIndex { get => selectedPlaylistIndex; set => this.RaiseAndSetIfChanged(ref selectedPlaylistIndex, value); }
        public List<TSStreamClip> StreamFiles { get => streamFiles; set => this.RaiseAndSetIfChanged(ref streamFiles, value); }
        public List<TSStream> Streams { get => streams; set => this.RaiseAndSetIfChanged(ref streams, value); }
        public string DiscSummary { get => discSummary; set => this.RaiseAndSetIfChanged(ref discSummary, value); }
        public string ProcessedFile { get => processedFile; set => this.RaiseAndSetIfChanged(ref processedFile, value); }
        public TimeSpan ElapsedTime { get => elapsedTime; set => this.RaiseAndSetIfChanged(ref elapsedTime, value); }
        public TimeSpan RemainingTime { get => remainingTime; set => this.RaiseAndSetIfChanged(ref remainingTime, value); }
        public double ScanProgress { get => scanProgress; set => this.RaiseAndSetIfChanged(ref scanProgress, value); }

        public TSPlaylistFile SelectedPlaylist
        {
            get => selectedPlaylist;
            set
            {
                this.RaiseAndSetIfChanged(ref selectedPlaylist, value);
                // Changing the selection refreshes the file and stream lists; null empties them.
                ShowPlaylist();
            }
        }

        private void ShowPlaylist()
        {
            StreamFiles = SelectedPlaylist?.Items.ToList() ?? new();
            Streams = SelectedPlaylist?.SortedStreams.ToList() ?? new();
        }

        private List<TSPlaylistFile> CheckedPlaylists =>
            PlaylistFiles.Any(p => p.IsChecked) ? PlaylistFiles.Where(p => p.IsChecked).ToList() : PlaylistFiles;

        /// <summary>
        /// Regenerated on every read, so it reflects the current settings and the latest scan.
        /// </summary>
        public string Report => ReportGenerator.Generate(Disc, CheckedPlaylists);

        public async Task SelectFolder()
        {
            var folders = await MainWindow.Instance.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions { Title = "Select a BD-ROM folder" });
            await Open(folders);
        }

        public async Task SelectIso()
        {
            var files = await MainWindow.Instance.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = "Select a BD-ROM image", FileTypeFilter = new[] { new FilePickerFileType("ISO image") { Patterns = new[] { "*.iso" } } }
            });
            await Open(files);
        }

        private async Task Open(IEnumerable<IStorageItem> items)
        {
            // Null when the picker returned nothing or the item has no local path; then nothing
            // changes.
            var path = items.FirstOrDefault()?.TryGetLocalPath();
            if (path == null) return;
            Folder = path;
            await Rescan();
        }

        public async Task Rescan()
        {
            IsPopupVisible = true;
            SelectedPlaylist = null;
            try
            {
                // Parsing reads every playlist and clip-info file, so it runs off the UI thread.
                Disc = await Task.Run(() => new BDROM(Folder));
                var groups = new List<List<TSPlaylistFile>>();
                // Longest playlists come first, after dropping those with repeated clips or
                // shorter than the configured seconds, when those filters are on.
                foreach (var playlist in Disc.PlaylistFiles.OrderByDescending(p => p.Length).Where(p =>
                    !(FilterLoopingPlaylists && p.HasLoops) && !(FilterShortPlaylists && p.Length < FilterShortPlaylistsValue)))
                {
                    // A playlist joins the first group that has a member sharing any clip name, or
                    // else starts a new group. Groups are numbered from 1 in order of their
                    // longest playlist, and the flattened list keeps each group together.
                    var group = groups.FirstOrDefault(g => g.Any(q => q.Items.Any(i => playlist.Items.Any(j => j.Name == i.Name))));
                    if (group == null) groups.Add(group = new());
                    group.Add(playlist);
                    playlist.Group = groups.IndexOf(group) + 1;
                }
                PlaylistFiles = groups.SelectMany(g => g).ToList();
                DiscSummary = ReportGenerator.Summary(Disc);
            }
            catch (Exception ex)
            {
                // On failure the previous disc and its playlists are dropped and the error message
                // is shown.
                Disc = null;
                PlaylistFiles = new();
                DiscSummary = null;
                MessageBoxManager.GetMessageBoxStandardWindow("BDInfo Error", ex.Message, ButtonEnum.Ok).Show(MainWindow.Instance);
            }
            IsPopupVisible = false;
        }

        public void SelectAllPlaylists() => PlaylistFiles.ForEach(p => p.IsChecked = true);

        public void UnselectPlaylists() => PlaylistFiles.ForEach(p => p.IsChecked = false);

        public async Task StartScan()
        {
            // A call during a scan cancels it; the running call's finally block does the cleanup.
            if (scan != null)
            {
                scan.Cancel();
                return;
            }
            var playlists = PlaylistFiles.Where(p => p.IsChecked).ToList();
            // Uses clips from the checked playlists, or all disc clips when none is checked, each
            // scanned once. The .ssif file replaces the .m2ts when SSIF is enabled and the file
            // exists.
            var clips = (playlists.Any() ? playlists.SelectMany(p => p.Items) : Disc.StreamClips).Select(c => c.Name).Distinct()
                .Select(c => (Name: c, File: c + (EnableSSIF && Disc.HasFile(c + ".ssif") ? ".ssif" : ".m2ts"))).ToList();
            scan = new CancellationTokenSource();
            IsScanRunning = true;
            bytesRead = 0;
            bytesTotal = clips.Sum(c => Disc.FileLength(c.File));
            scanWatch.Restart();
            // Ticks every half second on the UI thread to copy the shared progress counters into
            // bound properties.
            var timer = new DispatcherTimer(TimeSpan.FromSeconds(0.5), DispatcherPriority.Background, (_, _) => UpdateProgress());
            var token = scan.Token;
            try
            {
                // Clips are read one after another on a single worker thread; scanFile records the
                // current one for the progress display.
                var stats = await Task.Run(() => clips.ToDictionary(c => c.Name, c =>
                {
                    scanFile = c.File;
                    using var stream = Disc.Open(c.File);
                    return BDROM.Scan(stream, n => Interlocked.Add(ref bytesRead, n), token);
                }));
                Disc.Stats = stats;
                // Stats are applied to every playlist, not only the scanned ones; clips that were
                // not scanned count as zero.
                PlaylistFiles.ForEach(p => p.Apply(stats));
                ShowPlaylist();
                // The relative path puts the report in the current working directory, named after
                // the volume label.
                if (AutosaveReport) File.WriteAllText($"BDINFO.{Disc.VolumeLabel}.txt", Report);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                timer.Stop();
                UpdateProgress();
                // Clearing scan lets the next call start a new scan.
                scan = null;
                IsScanRunning = false;
            }
        }

        private void UpdateProgress()
        {
            ProcessedFile = scanFile;
            ElapsedTime = scanWatch.Elapsed;
            ScanProgress = bytesTotal > 0 ? 100.0 * bytesRead / bytesTotal : 0;
            // Extrapolates from the rate so far; for example, 25 of 100 bytes read in 10 s leaves
            // 30 s.
            RemainingTime = bytesRead > 0 ? ElapsedTime * (bytesTotal - bytesRead) / bytesRead : TimeSpan.Zero;
        }

        public void CustomPlaylist()
        {
            var viewModel = new PlaylistViewModel(this);
            viewModel.Window = new Playlist { DataContext = viewModel };
            viewModel.Window.ShowDialog(MainWindow.Instance);
        }

        /// <summary>
        /// The report window binds to this view model and reads its Report property.
        /// </summary>
        public void OpenReportWindow() => new Report { DataContext = this }.Show(MainWindow.Instance);
    }
}

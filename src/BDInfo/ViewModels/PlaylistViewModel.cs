/*
 * Lets the user build a custom playlist from the disc's stream clips and adds it to the main view
 * model's playlists. The constructor copies every disc clip into Clips; Ok takes the checked ones
 * in list order, builds the playlist, borrows its streams and closes Window.
 */
using System.Collections.Generic;
using System.Linq;
using ReactiveUI;
using Avalonia.Controls;
using MessageBox.Avalonia.Enums;
using System.Timers;
using MessageBox.Avalonia;
using Avalonia;

namespace BDInfo.ViewModels
{
    public class PlaylistViewModel : ViewModelBase
    {
        private readonly MainWindowViewModel main;

        public Size WindowSize => BDInfoSettings.WindowSize;
        public List<TSStreamClip> Clips { get; }
        public string PlaylistName { get; set; }
        public Window Window;

        public PlaylistViewModel()
        {
        }

        public PlaylistViewModel(MainWindowViewModel main)
        {
            this.main = main;
            Clips = main.Disc.StreamClips.Select(c => c.PlayAt(0, 0, c.Duration)).ToList();
        }

        public void Ok()
        {
            var clips = Clips.Where(c => c.IsChecked).ToList();
            if (clips.Count == 0 || string.IsNullOrWhiteSpace(PlaylistName))
            {
                MessageBoxManager.GetMessageBoxStandardWindow("BDInfo Error", "Enter a playlist name and check at least one stream clip.", ButtonEnum.Ok)
                    .Show(Window);
                return;
            }
            var playlist = new TSPlaylistFile { PlayListName = PlaylistName, IsChecked = true };
            foreach (var clip in clips)
                playlist.Items.Add(clip.PlayAt(playlist.Items.Count + 1, playlist.Length, clip.Duration));
            // Streams are cloned from the first disc playlist containing the first checked clip's
            // name; if none matches, the list stays empty.
            playlist.Streams = main.Disc.PlaylistFiles.FirstOrDefault(p => p.Items.Any(i => i.Name == clips[0].Name))?
                .Streams.Select(s => s.Clone()).ToList() ?? new();
            main.PlaylistFiles = main.PlaylistFiles.Append(playlist).ToList();
            Window?.Close();
        }
    }
}

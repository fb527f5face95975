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
        public Size WindowSize => BDInfoSettings.WindowSize;

        public PlaylistViewModel()
        {
        }
    }
}

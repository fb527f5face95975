/*
 * A window whose content is loaded from its XAML markup when constructed.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace BDInfo.Views
{
    public class Playlist : Window
    {
        public Playlist()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passing false skips loading, so the window gets no markup content.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml) AvaloniaXamlLoader.Load(this);
        }
    }
}

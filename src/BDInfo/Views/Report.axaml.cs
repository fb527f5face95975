/*
 * Code-behind for a window whose whole layout is loaded from its XAML.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace BDInfo.Views
{
    public class Report : Window
    {
        public Report()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}

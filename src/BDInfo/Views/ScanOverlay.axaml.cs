/*
 * Code-behind for a user control whose content comes wholly from its XAML.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace BDInfo.Views
{
    public class ScanOverlay : UserControl
    {
        public ScanOverlay()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}

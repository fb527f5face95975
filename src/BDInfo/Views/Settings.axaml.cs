/*
 * Code-behind for a settings user control that only loads its XAML-defined layout on construction.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Interactivity;
using BDInfo.ViewModels;

namespace BDInfo.Views
{
    public partial class Settings : UserControl
    {
        public Settings()
        {
            // Builds the control tree declared in the paired markup; without it the control
            // renders empty.
            InitializeComponent();
        }
    }
}

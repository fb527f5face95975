/*
 * Restores the window's saved position, records position and size changes in BDInfoSettings, and
 * accepts file drops by putting the first dropped path into the view model's Folder and
 * rescanning.
 */
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using BDInfo.ViewModels;

namespace BDInfo.Views
{
    public class MainWindow : Window
    {
        /// <summary>
        /// Set by each constructed window, so it refers to the most recently created one.
        /// </summary>
        public static MainWindow Instance;

        public MainWindow()
        {
            InitializeComponent();
            Instance = this;
            Position = BDInfoSettings.WindowLocation;
            // Direct plus Bubble lets the window handle drops aimed at it and drops bubbling up
            // from its child controls.
            AddHandler(DragDrop.DropEvent, DropHandler, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            AddHandler(DragDrop.DragOverEvent, DragOverHandler, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        }

        private void DragOverHandler(object sender, DragEventArgs e)
        {
            // Keeps only Copy or Link from what the source offers; anything without file names is
            // then refused outright.
            e.DragEffects = e.DragEffects & (DragDropEffects.Copy | DragDropEffects.Link);

            if (!e.Data.Contains(DataFormats.FileNames))
                e.DragEffects = DragDropEffects.None;
        }

        private void DropHandler(object sender, DragEventArgs e)
        {
            if (e.Data.Contains(DataFormats.FileNames))
            {
                if (DataContext is MainWindowViewModel viewModel)
                {
                    // Only the first dropped path is used; Folder is assigned before Rescan runs.
                    viewModel.Folder = e.Data.GetFileNames().First();
                    viewModel.Rescan();
                }
            }
        }

        private void OnPositionChanged(object sender, PixelPointEventArgs e)
        {
            BDInfoSettings.WindowLocation = e.Point;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Settings are written only when width or height actually changed.
            if (e.HeightChanged || e.WidthChanged)
                BDInfoSettings.WindowSize = e.NewSize;
        }

        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
                AvaloniaXamlLoader.Load(this);
        }
    }
}

/*
 * Shared test setup: points settings at a new temp config folder before any test, runs Avalonia
 * headless with ReactiveUI, and offers Open, which builds a view model for a path with fixed
 * filter and display settings and rescans it.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Headless;
using Avalonia.ReactiveUI;
using BDInfo.Tests;
using BDInfo.ViewModels;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BDInfo.Tests
{
    public static class TestApp
    {
        public static readonly string Disc = Path.Combine(AppContext.BaseDirectory, "disc");

        /// <summary>
        /// Runs once as the test assembly loads, before any test, setting XDG_CONFIG_HOME to a new
        /// empty temp folder.
        /// </summary>
        [ModuleInitializer]
        internal static void UseTemporarySettings() =>
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory().FullName);

        /// <summary>
        /// Named by AvaloniaTestApplication above; the headless platform lets windows show without
        /// a display.
        /// </summary>
        public static AppBuilder BuildAvaloniaApp() =>
            AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions()).UseReactiveUI();

        public static async Task<MainWindowViewModel> Open(string path, bool filterLoops = false, bool filterShort = false)
        {
            // The 20 s short-playlist limit applies only when filterShort is true.
            var viewModel = new MainWindowViewModel
            {
                Folder = path, FilterLoopingPlaylists = filterLoops, FilterShortPlaylists = filterShort, FilterShortPlaylistsValue = 20,
                EnableSSIF = false, KeepStreamOrder = false, StreamSizesHR = false
            };
            await viewModel.Rescan();
            return viewModel;
        }
    }
}

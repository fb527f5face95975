/*
 * Headless tests for the main window, for settings surviving a save and load through the static
 * BDInfoSettings, and for the value converters. The settings test sets values through a view model
 * and expects BDInfoSettings to hold them after Load, so view-model properties must write through
 * to the settings. The converter test switches the global StreamSizesHR flag and leaves it false
 * for later tests.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Data;
using Avalonia.Headless.XUnit;
using BDInfo.Converters;
using BDInfo.ViewModels;
using BDInfo.Views;
using Xunit;

namespace BDInfo.Tests
{
    public class AppTests
    {
        [AvaloniaFact]
        public void MainWindowShowsWithItsViewModel()
        {
            // WindowSize is set before the window is built, so the window is expected to open at
            // that width.
            BDInfoSettings.WindowSize = new Size(900, 700);
            var window = new MainWindow { DataContext = new MainWindowViewModel() };
            window.Show();
            Assert.True(window.IsVisible);
            Assert.Equal(900, window.Width);
        }

        [AvaloniaFact]
        public void SettingsSurviveSaveAndLoad()
        {
            var viewModel = new MainWindowViewModel { FilterShortPlaylistsValue = 42, UseImagePrefixValue = "img-", GenerateTextSummary = false };
            // WindowLocation is set directly on the static settings, not through a view model, yet
            // must still come back from Load.
            BDInfoSettings.WindowLocation = new PixelPoint(12, 34);
            BDInfoSettings.Load();
            Assert.Equal(42, BDInfoSettings.FilterShortPlaylistsValue);
            // A fresh view model is expected to take its prefix from the loaded settings.
            Assert.Equal("img-", new MainWindowViewModel().UseImagePrefixValue);
            Assert.False(BDInfoSettings.GenerateTextSummary);
            Assert.Equal(new PixelPoint(12, 34), BDInfoSettings.WindowLocation);
            // Turns the summary flag back on, since the settings are static and shared with tests
            // that run after this one.
            viewModel.GenerateTextSummary = true;
        }

        [Fact]
        public void ConvertersFollowTheirRules()
        {
            var culture = CultureInfo.InvariantCulture;
            // A double is read as seconds and keeps milliseconds, so 3723.5 gives 1:02:03.500,
            // while the same span as a TimeSpan gives 1:02:03 without them.
            Assert.Equal("1:02:03.500", new TimeSpanConverter().Convert(3723.5, typeof(string), null, culture));
            Assert.Equal("1:02:03", new TimeSpanConverter().Convert(TimeSpan.FromSeconds(3723.5), typeof(string), null, culture));
            BDInfoSettings.StreamSizesHR = false;
            Assert.Equal("1,234,567", new FileSizeConverter().Convert(1234567UL, typeof(string), null, culture));
            BDInfoSettings.StreamSizesHR = true;
            // With human-readable sizes on, 1234567 / 1024 / 1024 ≈ 1.177 gives 1.18 MB, while
            // 1000 bytes is still shown as a plain grouped count.
            Assert.Equal("1.18 MB", new FileSizeConverter().Convert(1234567UL, typeof(string), null, culture));
            Assert.Equal("1,000", new FileSizeConverter().Convert(1000UL, typeof(string), null, culture));
            BDInfoSettings.StreamSizesHR = false;
            // 1,500,000 bits per second is shown as 1,500 kbps.
            Assert.Equal("1,500 kbps", new BitrateConverter().Convert(1500000.0, typeof(string), null, culture));
            Assert.Equal(12, new IntegerConverter().ConvertBack("12", typeof(int), null, culture));
            // Text that does not parse gives BindingOperations.DoNothing, so the binding leaves
            // its source value as it was.
            Assert.Same(BindingOperations.DoNothing, new IntegerConverter().ConvertBack("1x", typeof(int), null, culture));
            var enabled = new IsEnabledConverter();
            // True only when the first value is true and the second is a non-zero count; an unset
            // second value gives false.
            Assert.Equal(true, enabled.Convert(new object[] { true, 3 }, typeof(bool), null, culture));
            Assert.Equal(false, enabled.Convert(new object[] { true, 0 }, typeof(bool), null, culture));
            Assert.Equal(false, enabled.Convert(new object[] { false, 3 }, typeof(bool), null, culture));
            Assert.Equal(false, enabled.Convert(new object[] { true, AvaloniaProperty.UnsetValue }, typeof(bool), null, culture));
        }
    }
}

/*
 * Starts the Avalonia desktop app by loading its markup, choosing a light or dark theme from a
 * setting when a Fluent theme is present, then opening the main window with a view model built
 * from any command-line arguments.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;
using BDInfo.ViewModels;
using BDInfo.Views;

namespace BDInfo
{
    public class App : Application
    {
        public override void Initialize()
        {
            // Loading markup here fills Styles, which the theme check below depends on.
            AvaloniaXamlLoader.Load(this);
        }

        public override void OnFrameworkInitializationCompleted()
        {
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {

                FluentTheme? theme = null;
                foreach (var style in Styles)
                {
                    if (style is FluentTheme fluentTheme)
                        theme = fluentTheme;
                }

                if (theme != null)
                {
                    // Only the theme's presence matters; the variant is applied app-wide.
                    RequestedThemeVariant = BDInfoSettings.UseDarkTheme ? ThemeVariant.Dark : ThemeVariant.Light;
                }

                desktop.MainWindow = new MainWindow
                {
                    DataContext = desktop.Args?.Length > 0 ? 
                        new MainWindowViewModel(desktop.Args) : new MainWindowViewModel()
                };
            }

            base.OnFrameworkInitializationCompleted();
        }
    }
}

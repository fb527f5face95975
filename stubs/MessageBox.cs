// Stand-in for the MessageBox.Avalonia package, which no registry here serves:
// a plain Avalonia window with a title, a text and an OK button.
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Layout;
using MessageBox.Avalonia.Enums;

namespace MessageBox.Avalonia.Enums
{
    public enum ButtonEnum { Ok }
}

namespace MessageBox.Avalonia
{
    public class MessageBoxWindow
    {
        public Window Window { get; }

        public MessageBoxWindow(string title, string text)
        {
            var ok = new Button { Content = "OK", HorizontalAlignment = HorizontalAlignment.Center };
            Window = new Window
            {
                Title = title, Width = 400, SizeToContent = SizeToContent.Height, WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Content = new StackPanel { Margin = new(20), Spacing = 10, Children = { new TextBlock { Text = text, TextWrapping = global::Avalonia.Media.TextWrapping.Wrap }, ok } }
            };
            ok.Click += (_, _) => Window.Close();
        }

        public Task Show(Window owner)
        {
            if (owner == null || !owner.IsVisible)
            {
                Window.Show();
                return Task.CompletedTask;
            }
            return Window.ShowDialog(owner);
        }
    }

    public static class MessageBoxManager
    {
        /// <summary>
        /// The buttons argument is ignored here and only an OK button is ever shown, whereas the
        /// library builds the buttons the enum names.
        /// </summary>
        public static MessageBoxWindow GetMessageBoxStandardWindow(string title, string text, ButtonEnum buttons) =>
            new(title, text);
    }
}

/*
 * Finds a view for a view model by renaming its type, so BDInfo.ViewModels.MainWindowViewModel
 * becomes BDInfo.Views.MainWindow, and shows a text block naming the missing type when none
 * exists.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using BDInfo.ViewModels;

namespace BDInfo
{
    public class ViewLocator : IDataTemplate
    {
        public Control Build(object data)
        {
            var name = data.GetType().FullName.Replace("ViewModels", "Views").Replace("ViewModel", "");
            var type = Type.GetType(name);
            return type != null ? (Control)Activator.CreateInstance(type) : new TextBlock { Text = "Not Found: " + name };
        }

        public bool Match(object data) => data is ViewModelBase;
    }
}

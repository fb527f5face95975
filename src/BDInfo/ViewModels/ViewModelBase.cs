/*
 * Shared ReactiveObject base; ViewLocator only builds views for instances of it.
 */
using ReactiveUI;

namespace BDInfo.ViewModels
{
    public class ViewModelBase : ReactiveObject
    {
    }
}

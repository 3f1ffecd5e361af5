using Prism.Mvvm;
using Prism.Navigation;

namespace Ralmetra.ViewModels
{
    /// <summary>
    /// Base of the screens' view models; the navigation service calls these in the order
    /// Initialize, OnNavigatedTo, ..., OnNavigatedFrom, Destroy.
    /// </summary>
    public abstract class ViewModelBase : BindableBase, IViewModelBase
    {
        public virtual void Initialize(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public virtual void Destroy()
        {
        }
    }
}

using Prism.Navigation;

namespace Ralmetra.ViewModels
{
    /// <summary>
    /// A screen's view model: told when it is navigated to and from, initialized with the
    /// navigation parameters and destroyed when its page leaves the stack.
    /// </summary>
    public interface IViewModelBase : INavigationAware, IInitialize, IDestructible
    {
    }
}

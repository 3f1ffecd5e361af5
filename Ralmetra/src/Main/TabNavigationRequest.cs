using Optional;
using Prism.Navigation;

namespace Ralmetra.Main
{
    /// <summary>
    /// A request to show a main screen tab: the tab asked from (None when not known), the tab to
    /// show, and what to hand the tab's view model.
    /// </summary>
    public class TabNavigationRequest
    {
        public TabNavigationRequest(Option<MainScreenTab> source, MainScreenTab target, Option<INavigationParameters> navigationParameters)
        {
            Source = source;
            Target = target;
            NavigationParameters = navigationParameters;
        }

        public Option<MainScreenTab> Source { get; }

        public MainScreenTab Target { get; }

        public Option<INavigationParameters> NavigationParameters { get; }
    }
}

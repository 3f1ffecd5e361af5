using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Maui.Controls;
using Optional;
using Prism.Navigation;
using Ralmetra.I18n;
using Ralmetra.Navigation;
using Ralmetra.Search;
using Ralmetra.Shelf;

namespace Ralmetra.Main
{
    /// <summary>
    /// The main screen: a tabbed page whose tabs (dashboard, catalogue, shelves, search, menu)
    /// are the MainScreenTab pages, in the order of MainScreenTab's values. The tab the view model
    /// shows is the current page, and a tab the user picks becomes the view model's current tab.
    /// The tab views are hosted as the content of the tab pages: the shown one is the current view
    /// (for the app's lifecycle), is told it was navigated to with the parameters of the request that
    /// showed it, and the one left that it was navigated from. The back button goes to the shown tab
    /// first, then to the view model (back over the visited tabs).
    /// </summary>
    public class MainView : TabbedPage, IViewHost
    {
        private readonly MainViewModel _viewModel;
        private Option<View> _shownView;

        public MainView(MainViewModel viewModel)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BindingContext = _viewModel = viewModel;
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        /// <summary>
        /// The main screen with the given tab views, in the order of MainScreenTab's values; each
        /// tab's title is its text (MainTab and the tab's name).
        /// </summary>
        public MainView(MainViewModel viewModel, IEnumerable<View> tabViews) : this(viewModel)
        {
            foreach (var tabView in tabViews)
            {
                Children.Add(new ContentPage { Content = tabView, Title = LocalizedTextExtension.Get($"MainTab{(MainScreenTab)Children.Count}") });
            }
        }

        public Option<View> CurrentView => (CurrentPage as ContentPage)?.Content.SomeNotNull() ?? Option.None<View>();

        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            var index = Children.IndexOf(CurrentPage);
            if (index >= 0)
            {
                _viewModel.CurrentTab = (MainScreenTab)index;
            }

            var parameters = _viewModel.CurrentTabParameters.ValueOr(() => new NavigationParameters());
            _shownView.MatchSome(view => (view.BindingContext as INavigatedAware)?.OnNavigatedFrom(parameters));
            _shownView = CurrentView;
            _shownView.MatchSome(view => (view.BindingContext as INavigatedAware)?.OnNavigatedTo(parameters));
        }

        protected override bool OnBackButtonPressed() =>
            CurrentView.Exists(TabHandlesBack) || _viewModel.OnBackButtonPressed();

        /// <summary>
        /// The tab view's own back, else its view model's (search and shelves close their details first).
        /// </summary>
        private static bool TabHandlesBack(View view) =>
            (view as IBackNavigationAware ?? view.BindingContext as IBackNavigationAware)?.OnBackButtonPressed() ?? false;

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var index = (int)_viewModel.CurrentTab;
            if (e.PropertyName == nameof(MainViewModel.CurrentTab) && index < Children.Count)
            {
                CurrentPage = Children[index];
            }
        }
    }
}

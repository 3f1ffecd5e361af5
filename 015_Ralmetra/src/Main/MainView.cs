using System.ComponentModel;
using Microsoft.Maui.Controls;

namespace Ralmetra.Main
{
    /// <summary>
    /// The main screen: a tabbed page whose tabs (dashboard, catalogue, shelves, search, menu)
    /// are the MainScreenTab pages, in the order of MainScreenTab's values. The tab the view model
    /// shows is the current page, and a tab the user picks becomes the view model's current tab.
    /// </summary>
    public class MainView : TabbedPage
    {
        private readonly MainViewModel _viewModel;

        public MainView(MainViewModel viewModel)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BindingContext = _viewModel = viewModel;
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            var index = Children.IndexOf(CurrentPage);
            if (index >= 0)
            {
                _viewModel.CurrentTab = (MainScreenTab)index;
            }
        }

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

using Microsoft.Maui.Controls;

namespace Ralmetra.Main
{
    /// <summary>
    /// The main screen: a tabbed page whose tabs (dashboard, catalogue, shelves, search, menu)
    /// are the MainScreenTab pages.
    /// </summary>
    public class MainView : TabbedPage
    {
        public MainView(MainViewModel viewModel)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BindingContext = viewModel;
        }
    }
}

using System;
using System.Linq;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Label = Microsoft.Maui.Controls.Label;
using Ralmetra.Controls;
using Ralmetra.Controls.Effects;
using Ralmetra.Mobile.Localization;
using Ralmetra.Search.Controls;
using Ralmetra.Search.Items;

namespace Ralmetra.Search
{
    /// <summary>
    /// The search tab, built in code over the search tab's view model: the phrase, the progress
    /// while it is searched, the results (or that nothing was found), and, over them, the details
    /// of a see-more group with its header, back and the next results as the list nears its end; both
    /// lists are search lists over their view models. A tapped row goes to the tapped-item command of
    /// the list it stands in.
    /// </summary>
    public class SearchTabView : MainScreenTabPage
    {
        private const string SearchPath = nameof(ISearchTabViewModel.Search) + ".";
        private const string DetailsPath = nameof(ISearchTabViewModel.SearchDetails) + ".";

        public SearchTabView(ISearchTabViewModel viewModel)
        {
            Automation.SetUiId(this, UiId.SearchScreenTab);
            PhraseEntry = new Entry { Placeholder = StringResources.CatalogueSearchPhrase };
            PhraseEntry.SetBinding(Entry.TextProperty, SearchPath + nameof(ISearchViewModel.SearchText));
            var searching = new ActivityIndicator { IsRunning = true };
            searching.SetBinding(IsVisibleProperty, SearchPath + nameof(ISearchViewModel.IsSearching));
            var noResult = new Label();
            noResult.SetBinding(Label.TextProperty, SearchPath + nameof(ISearchViewModel.NoSearchResultText));
            noResult.SetBinding(IsVisibleProperty, SearchPath + nameof(ISearchViewModel.NoSearchResult));
            ResultsList = ItemsList(viewModel.Search);
            Automation.SetUiId(ResultsList, UiId.SearchResultListView);
            var search = new Grid { RowDefinitions = { new(GridLength.Auto), new(GridLength.Auto), new(GridLength.Star) } };
            search.Add(PhraseEntry, 0, 0);
            search.Add(searching, 0, 1);
            search.Add(noResult, 0, 1);
            search.Add(ResultsList, 0, 2);
            search.SetBinding(IsVisibleProperty, nameof(ISearchTabViewModel.ShowSearchDetailsView), converter: new Ralmetra.Controls.Converters.InvertedBooleanValueConverter());

            var back = new Ralmetra.Controls.ImageButton { ImageSource = "icon_darkgrey_arrowleft" };
            back.SetDynamicResource(StyleProperty, "ToolbarImageButton");
            back.SetBinding(Button.CommandProperty, DetailsPath + nameof(ISearchDetailsViewModel.GoBackCommand));
            var header = new Label { VerticalOptions = LayoutOptions.Center };
            header.SetDynamicResource(StyleProperty, "ToolbarHeaderLabel");
            header.SetBinding(Label.TextProperty, DetailsPath + nameof(ISearchDetailsViewModel.Header));
            DetailsList = ItemsList(viewModel.SearchDetails as ISearchViewModelCommands);
            // The next results as one of the last two rows comes into view.
            DetailsList.ItemAppearing += (_, e) =>
            {
                if (e.ItemIndex >= viewModel.SearchDetails.Items.Count - 2 && viewModel.SearchDetails.LoadMoreCommand.CanExecute(null))
                {
                    viewModel.SearchDetails.LoadMoreCommand.Execute(null);
                }
            };
            var details = new Grid { RowDefinitions = { new(GridLength.Auto), new(GridLength.Star) } };
            details.Add(new HorizontalStackLayout { Children = { back, header } }, 0, 0);
            details.Add(DetailsList, 0, 1);
            details.SetBinding(IsVisibleProperty, nameof(ISearchTabViewModel.ShowSearchDetailsView));

            Content = new Grid { Children = { search, details } };
            BindingContext = viewModel;
        }

        public Entry PhraseEntry { get; }

        public SearchListView ResultsList { get; }

        public SearchListView DetailsList { get; }

        /// <summary>
        /// The rows of the view model (its Items) in the search list's templates; a tapped row is
        /// handed to that view model's SearchItemTappedCommand and unselected.
        /// </summary>
        private static SearchListView ItemsList(ISearchViewModelCommands viewModel)
        {
            var list = new SearchListView
            {
                BindingContext = viewModel,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None
            };
            list.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(ISearchViewModel.Items));
            list.ItemTapped += (_, e) =>
            {
                list.SelectedItem = null;
                if (e.Item is ISearchItem item && viewModel?.SearchItemTappedCommand is ICommand command && command.CanExecute(item))
                {
                    command.Execute(item);
                }
            };
            return list;
        }
    }
}

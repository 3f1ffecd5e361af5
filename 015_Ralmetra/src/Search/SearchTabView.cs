using System;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Label = Microsoft.Maui.Controls.Label;
using Ralmetra.Controls;
using Ralmetra.Controls.Effects;
using Ralmetra.Mobile.Localization;
using Ralmetra.Search.Items;

namespace Ralmetra.Search
{
    /// <summary>
    /// The search tab, built in code over the search tab's view model: the phrase, the progress
    /// while it is searched, the results (or that nothing was found), and, over them, the details
    /// of a see-more group with its header, back and the next results as the list nears its end. A
    /// tapped row goes to the tapped-item command of the list it stands in.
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
            ResultsList = ItemsList(SearchPath, viewModel.Search);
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
            DetailsList = ItemsList(DetailsPath, viewModel.SearchDetails as ISearchViewModelCommands);
            DetailsList.RemainingItemsThreshold = 2;
            DetailsList.SetBinding(ItemsView.RemainingItemsThresholdReachedCommandProperty, DetailsPath + nameof(ISearchDetailsViewModel.LoadMoreCommand));
            var details = new Grid { RowDefinitions = { new(GridLength.Auto), new(GridLength.Star) } };
            details.Add(new HorizontalStackLayout { Children = { back, header } }, 0, 0);
            details.Add(DetailsList, 0, 1);
            details.SetBinding(IsVisibleProperty, nameof(ISearchTabViewModel.ShowSearchDetailsView));

            Content = new Grid { Children = { search, details } };
            BindingContext = viewModel;
        }

        public Entry PhraseEntry { get; }

        public CollectionView ResultsList { get; }

        public CollectionView DetailsList { get; }

        /// <summary>
        /// The rows of the view model at path (Items), each its text and, for a book, its author; a
        /// picked row is handed to that view model's SearchItemTappedCommand and unpicked.
        /// </summary>
        private static CollectionView ItemsList(string path, ISearchViewModelCommands commands)
        {
            var list = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(() =>
                {
                    var text = new Label();
                    text.SetBinding(Label.TextProperty, ".", converter: new SearchItemTextConverter(false));
                    var author = new Label { FontSize = 12 };
                    author.SetBinding(Label.TextProperty, ".", converter: new SearchItemTextConverter(true));
                    return new VerticalStackLayout { Padding = new(20, 10), Children = { text, author } };
                })
            };
            list.SetBinding(ItemsView.ItemsSourceProperty, path + nameof(ISearchViewModel.Items));
            list.SelectionChanged += (_, e) =>
            {
                if (e.CurrentSelection.FirstOrDefault() is not ISearchItem item)
                {
                    return;
                }

                list.SelectedItem = null;
                if (commands?.SearchItemTappedCommand is ICommand command && command.CanExecute(item))
                {
                    command.Execute(item);
                }
            };
            return list;
        }

        /// <summary>
        /// A row's text (a book's title, a group's name, an error's message...), or with
        /// author set, a book's author.
        /// </summary>
        private class SearchItemTextConverter : IValueConverter
        {
            private readonly bool _author;

            public SearchItemTextConverter(bool author) => _author = author;

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
                _author ? (value as ISearchResultBookItem)?.Author ?? string.Empty : value switch
                {
                    ISearchResultBookItem book => book.Title,
                    ISearchResultCollectionItem collection => collection.DisplayText,
                    ISearchResultSeeMoreItem seeMore => seeMore.Header,
                    ISearchResultSearchInCatalogueItem catalogue => catalogue.Title,
                    ISearchResultRemoteErrorItem error => error.MessageText,
                    ISearchTextItem phrase => phrase.Text,
                    _ => string.Empty
                };

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
        }
    }
}

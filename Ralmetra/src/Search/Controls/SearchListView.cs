/*
 * Configures a list view that renders search screen rows, choosing a cell layout for each kind of
 * search item, such as recent searches, result group headers, books, collections, remote errors, a
 * catalogue-search entry and a loading spinner. The constructor first fixes tablet or phone sizes
 * in get-only properties, then hands one factory per item kind to a
 * SearchItemDataTemplateSelector, which becomes the ItemTemplate. Each factory lambda builds a
 * fresh cell when the list needs one and reads the size properties and the list's BindingContext
 * at that moment. Tap actions go to commands on the list's BindingContext, and the swipe-to-delete
 * command is read from it as an ISearchViewModel.
 */
using Ralmetra.Constants;
using Ralmetra.Controls;
using Ralmetra.Controls.Effects;
using Ralmetra.Extensions;
using Ralmetra.Mobile.UI.Extensions;
using Ralmetra.Search.Items;
using ContextMenu.Views;
using Microsoft.Maui;
using Label = Ralmetra.Controls.Label;
using Colors = Ralmetra.Constants.Colors;

namespace Ralmetra.Search.Controls
{
    public class SearchListView : ExtendedListView
    {
        /// <summary>
        /// Backing field for the placeholder image, created lazily on first use and then reused.
        /// </summary>
        private ImageSource _placeholderImageSource;

        /// <summary>
        /// The ??= caches one ImageSource, built by implicit conversion from the string that nameof
        /// yields (the bare member name, search_cover_placeholder), so every local and remote book
        /// cell shares the same instance.
        /// </summary>
        private ImageSource PlaceholderImageSource =>
            _placeholderImageSource ??= nameof(Resx.Search.search_cover_placeholder);

        private ImageSource _trashImageSource;

        /// <summary>
        /// Cached the same way as the placeholder, so every trash button in the swipe menu reuses
        /// one ImageSource built from the name ic_trash.
        /// </summary>
        private ImageSource TrashImageSource =>
            _trashImageSource ??= nameof(Ralmetra.Resx.Res.ic_trash);

        public SearchListView()
        {
            // These properties are get-only, so the constructor is the only place they can be set;
            // the template lambdas below read them each time a cell is created.
            RecentlySearchedDecorationFontSize =
                Device.Idiom.IsTablet() ? 14 : 12;

            RecentlySearchedContentFontSize =
                Device.Idiom.IsTablet() ? 16 : 12;

            SearchResultGroupHeaderFontSize =
                Device.Idiom.IsTablet() ? 15 : 12;

            ResultsSeparatorMargin =
                Device.Idiom.IsTablet() ? new Thickness(34, 0) : new Thickness(20, 0);

            // The phone value 20 converts implicitly to a Thickness of 20 on all four sides, while
            // tablets get 34 horizontally and 20 vertically.
            ResultsContentMargin =
                Device.Idiom.IsTablet() ? new Thickness(34, 20) : 20;

            PublicationResultMargin =
                Device.Idiom.IsTablet() ? new Thickness(34, 5) : new Thickness(20, 5);

            // Each template is built once here and reused for every item of its kind; the selector
            // chooses among them per item. The book templates receive this list so their cells can
            // refer back to it.
            var selector = new SearchItemDataTemplateSelector
            {
                RecentlySearchedHeaderTemplate = RecentlySearchedHeader(),
                RecentlySearchedItemTemplate = RecentlySearchedItem(),
                RecentlySearchedFooterTemplate = RecentlySearchedFooter(),
                SearchResultGroupHeaderTemplate = SearchResultGroupHeader(),
                SearchResultLocalBookTemplate = SearchResultLocalBook(this),
                SearchResultSeparatorTemplate = SearchResultSeparator(),
                SearchResultSeeMoreFooterTemplate = SearchResultSeeMoreFooter(),
                SearchResultRemoteBookTemplate = SearchResultRemoteBook(this),
                SearchResultRemoteCollectionTemplate = SearchResultRemoteCollection(),
                SearchResultRemoteErrorTemplate = SearchResultRemoteError(),
                SearchResultSearchInCatalogueTemplate = SearchResultSearchInCatalogue(),
                SearchActivityIndicatorTemplate = ActivityIndicator(),
                UnknownTypeTemplate = UnknownDataTemplate()
            };

            // Assigning the selector as ItemTemplate makes the list ask it for a template for each
            // item instead of using one fixed layout.
            ItemTemplate = selector;
            BackgroundColor = Colors.Transparent;
        }

        private double RecentlySearchedDecorationFontSize { get; }
        private Thickness ResultsContentMargin { get; }
        public Thickness ResultsSeparatorMargin { get; }
        private double RecentlySearchedContentFontSize { get; }
        public double SearchResultGroupHeaderFontSize { get; }

        public Thickness PublicationResultMargin { get; }

        /// <summary>
        /// Assigned as the selector's UnknownTypeTemplate; it yields a disabled cell only 0.1 units
        /// tall, so such a row takes almost no space and cannot be selected.
        /// </summary>
        private static DataTemplate UnknownDataTemplate()
        {
            return new DataTemplate(() => new ViewCell
            {
                Height = .1,
                View = new NoSpacingGrid
                {
                    HeightRequest = .1
                },
                IsEnabled = false
            });
        }

        /// <summary>
        /// Builds a two-row header: text sized to its content, then a 1-unit separator row. The
        /// cell is disabled, so the header cannot be selected.
        /// </summary>
        private DataTemplate RecentlySearchedHeader()
        {
            return new DataTemplate(() =>
            {
                var rows = new RowDefinitionCollection
                {
                    new RowDefinition
                    {
                        Height = GridLength.Auto
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Absolute)
                    }
                };

                var header = new Grid { RowSpacing = 0, RowDefinitions = rows };

                var text = new Label
                {
                    FontSize = RecentlySearchedDecorationFontSize,
                    FontFamily = Fonts.Roboto,
                    Style = Application.Current.SecondaryLabelStyle(),
                    Margin = ResultsContentMargin
                };

                // Binds the label text to the header item's Text and passes along whether that
                // text is non-blank.
                text.SetBinding<RecentlySearchedHeaderItem, string>(Label.TextProperty, vm => (vm.Text, !string.IsNullOrWhiteSpace(vm.Text)));

                header.Children.Add(text);
                Grid.SetRow(text, 0);

                var separator = new BoxView
                {
                    Style = Application.Current.ThemedSeparatorStyle(), // workaround for DynamicResource HeightRequestProperty binding error
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.Fill,
                    Margin = ResultsContentMargin
                };

                header.Children.Add(separator);
                Grid.SetRow(separator, 1);

                // IsEnabled false keeps this header row from reacting to selection or taps.
                return new ViewCell { View = header, IsEnabled = false };
            });
        }

        /// <summary>
        /// Builds one recent-search row: a tappable label that runs the view model's tap command, a
        /// separator underneath, and the whole wrapped in a SideContextMenuView so a side swipe
        /// reveals the delete action.
        /// </summary>
        private DataTemplate RecentlySearchedItem()
        {
            return new DataTemplate(() =>
            {
                var rows = new RowDefinitionCollection
                {
                    new RowDefinition
                    {
                        Height = GridLength.Star
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Absolute)
                    }
                };

                // The star row takes whatever the 1-unit separator row leaves of the fixed 62-unit
                // height, so the text row is 61 units tall.
                var item = new Grid { RowSpacing = 0, RowDefinitions = rows, HeightRequest = 62 };
                // Ties the row width to the list's own Width, so the row stays as wide as the list
                // when the list is resized.
                item.SetBinding(WidthRequestProperty, new Binding("Width", source: this));

                var text = new Label
                {
                    FontSize = RecentlySearchedContentFontSize,
                    FontFamily = Fonts.MontserratBold,
                    Style = Application.Current.PrimaryLabelStyle(),
                    VerticalOptions = LayoutOptions.Center,
                    Margin = ResultsContentMargin,
                    LineBreakMode = LineBreakMode.TailTruncation,
                };

                // Tail truncation set above cuts long search strings to one line with a trailing
                // ellipsis rather than wrapping past the fixed row height.
                text.SetBinding<RecentlySearchedItem, string>(Label.TextProperty, vm => (vm.Text, !string.IsNullOrWhiteSpace(vm.Text)));

                var tappableView = new TappableView
                {
                    Content = text
                };

                // The source passed here is the list's BindingContext as it is when this cell is
                // created, not a live link to it; cells created before the list's BindingContext
                // changes keep the earlier source.
                tappableView.SetBinding(BaseTappableView.CommandProperty, new Binding("SearchItemTappedCommand",
                    BindingMode.Default, null, null, null, BindingContext));
                // The "." path passes the cell's own item, the tapped RecentlySearchedItem, as the
                // command parameter.
                tappableView.SetBinding(BaseTappableView.CommandParameterProperty, new Binding("."));

                tappableView.SetUiId(UiId.RecentlySearched);

                item.Children.Add(tappableView);
                Grid.SetRow(tappableView, 0);

                var separator = new BoxView
                {
                    Margin = ResultsSeparatorMargin,
                    Style = Application.Current.ThemedSeparatorStyle(), // workaround for DynamicResource HeightRequestProperty binding error
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.Fill
                };

                item.Children.Add(separator);
                Grid.SetRow(separator, 1);

                var viewCell = new ViewCell();

                // The context menu view holds the visible row in View and builds the
                // swipe-revealed delete panel from ContextTemplate.
                var contextMenuView = new SideContextMenuView
                {
                    View = item,
                    ContextTemplate = RecentlySearchedItemContext()
                };

                viewCell.View = contextMenuView;

                return viewCell;
            });
        }

        /// <summary>
        /// Builds the red delete panel shown when a recent-search row is swiped: a white-tinted 20
        /// by 20 trash icon inside a tappable view.
        /// </summary>
        private DataTemplate RecentlySearchedItemContext()
        {
            return new DataTemplate(() =>
            {
                var button = new TintedFastImage
                {
                    Source = TrashImageSource,
                    TintColor = Microsoft.Maui.Graphics.Colors.White,
                    IsTintEnabled = true,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    ImageWidthRequest = 20,
                    ImageHeightRequest = 20,
                    Margin = 20
                };

                var tappable = new TappableView
                {
                    Content = button
                };

                tappable.SetUiId(UiId.SwipeMenuDeleteButton);

                // Unlike the bindings above, this command reads the list's BindingContext when it
                // runs, so it always uses the current view model.
                var command = new Command<RecentlySearchedItem>(delegate(RecentlySearchedItem item)
                {
                    // Closes the open swipe menu before the delete runs, so the menu is already
                    // shut when the command acts on the item.
                    SideContextMenuView.LastOpenedView?.ForceClose();

                    // If the BindingContext is not an ISearchViewModel or its delete command is
                    // null, the tap only closes the menu and deletes nothing.
                    if ((BindingContext as ISearchViewModel)?.DeleteSearchItemTappedCommand is { } c)
                        c.Execute(item);
                });

                // The command is set as a fixed value rather than bound, because it is created
                // here in code and does not come from the binding context.
                tappable.SetValue(BaseTappableView.CommandProperty, command);
                // Binds the parameter to the panel's binding context, which the command's
                // parameter type expects to be the RecentlySearchedItem.
                tappable.SetBinding(BaseTappableView.CommandParameterProperty, new Binding("."));

                var view = new StackLayout
                {
                    BackgroundColor = Colors.ListContextActionRed,
                    Children = {tappable},
                    HorizontalOptions = LayoutOptions.Fill,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0
                };

                return view;
            });
        }

        /// <summary>
        /// Builds the footer under the recent searches: a half-transparent secondary label in a
        /// TouchableViewCell, which unlike the header cell is left enabled.
        /// </summary>
        private DataTemplate RecentlySearchedFooter()
        {
            return new DataTemplate(() =>
            {
                var text = new Label
                {
                    FontSize = RecentlySearchedDecorationFontSize,
                    FontFamily = Fonts.Roboto,
                    Style = Application.Current.SecondaryLabelStyle(),
                    Opacity = .5,
                    Margin = ResultsContentMargin
                };

                text.SetBinding<RecentlySearchedFooterItem, string>(Label.TextProperty, vm => (vm.Text, !string.IsNullOrWhiteSpace(vm.Text)));

                // Tags the label with a fixed automation id so UI tests can locate the footer.
                text.SetUiId(UiId.ClearRecentlySearch);

                return new TouchableViewCell
                {
                    View = text
                };
            });
        }

        /// <summary>
        /// Builds a bold title row for a group of search results; the cell is disabled so the title
        /// cannot be selected.
        /// </summary>
        private DataTemplate SearchResultGroupHeader()
        {
            return new DataTemplate(() =>
            {
                var text = new Label
                {
                    FontSize = SearchResultGroupHeaderFontSize,
                    FontFamily = Fonts.MontserratBold,
                    Style = Application.Current.PrimaryLabelStyle(),
                    Margin = ResultsContentMargin
                };

                text.SetBinding<SearchResultGroupHeaderItem, string>(Label.TextProperty,
                    vm => (vm.Text, !string.IsNullOrWhiteSpace(vm.Text)));

                var viewCell = new ViewCell { View = text };
                viewCell.IsEnabled = false;
                return viewCell;
            });
        }

        /// <summary>
        /// The local and remote book cells get this list and the shared cached placeholder image.
        /// </summary>
        private DataTemplate SearchResultLocalBook(SearchListView searchListView)
        {
            return new DataTemplate(() => new LocalBookViewCell(searchListView, PlaceholderImageSource));
        }

        private DataTemplate SearchResultRemoteBook(SearchListView searchListView)
        {
            return new DataTemplate(() => new RemoteBookViewCell(searchListView, PlaceholderImageSource));
        }

        /// <summary>
        /// Builds a standalone result separator: a 1-unit themed line inset by
        /// ResultsSeparatorMargin, 34 units on tablets and 20 on phones at each side.
        /// </summary>
        private DataTemplate SearchResultSeparator()
        {
            return new DataTemplate(() =>
            {
                var separator = new BoxView
                {
                    Style = Application.Current.ThemedSeparatorStyle(), // workaround for DynamicResource HeightRequestProperty binding error
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.Fill,
                    Margin = ResultsSeparatorMargin
                };

                return new ViewCell { View = separator };
            });
        }

        /// <summary>
        /// Builds the see-more footer: secondary text at a fixed size of 12 on every device, with a
        /// separator below, in a touchable cell.
        /// </summary>
        DataTemplate SearchResultSeeMoreFooter()
        {
            return new DataTemplate(() =>
            {
                var rows = new RowDefinitionCollection
                {
                    new RowDefinition
                    {
                        Height = GridLength.Auto
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Absolute)
                    }
                };

                var footerView = new Grid
                {
                    RowSpacing = 0,
                    RowDefinitions = rows
                };

                var textView = new Label
                {
                    FontSize = 12,
                    FontFamily = Fonts.Roboto,
                    Style = Application.Current.SecondaryLabelStyle(),
                    Margin = ResultsContentMargin
                };

                textView.SetBinding<SearchResultSeeMoreItem, string>(Label.TextProperty,
                    vm => (vm.Text, !string.IsNullOrWhiteSpace(vm.Text)));

                footerView.Children.Add(textView);
                Grid.SetRow(textView, 0);

                var separator = new BoxView
                {
                    Style = Application.Current.ThemedSeparatorStyle(), // workaround for DynamicResource HeightRequestProperty binding error
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.Fill,
                    Margin = ResultsSeparatorMargin
                };

                footerView.Children.Add(separator);
                Grid.SetRow(separator, 1);

                // Unlike the catalogue footer's fixed id, the automation id comes from each item's
                // Id, so several see-more footers can carry different ids.
                footerView.SetBinding<SearchResultSeeMoreItem, UiId>(Automation.UiIdProperty, vm => (vm.Id, true));

                return new TouchableViewCell {View = footerView};
            });
        }

        /// <summary>
        /// Builds a touchable single-line row showing a remote collection's display text, tagged
        /// with the item's own automation id.
        /// </summary>
        DataTemplate SearchResultRemoteCollection()
        {
            return new DataTemplate(() =>
            {
                var text = new SimpleLabel
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 14,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontFamily = Fonts.Roboto,
                    Style = Application.Current.VeryLightLabelStyle(),
                    LineBreakMode = LineBreakMode.TailTruncation
                };

                text.SetBinding<ISearchResultCollectionItem, string>(Label.TextProperty,
                    vm => (vm.DisplayText, !string.IsNullOrWhiteSpace(vm.DisplayText)));

                text.SetBinding<ISearchResultCollectionItem, UiId>(Automation.UiIdProperty, vm => (vm.Id, true));

                // The margin values are applied here as Padding, inside the label rather than
                // around it.
                text.Padding = ResultsContentMargin;

                return new TouchableViewCell {View = text};
            });
        }

        /// <summary>
        /// Builds the remote-error cell: a centered, word-wrapped message above a green retry label
        /// wrapped in a tappable view.
        /// </summary>
        DataTemplate SearchResultRemoteError()
        {
            return new DataTemplate(() =>
            {
                var root = new StackLayout
                {
                    Style = Application.Current.ThemedNoConnectionSearchStackLayoutStyle(),
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.Fill,
                    Padding = 20,
                    Spacing = 18
                };

                var messageLabel = new Label
                {
                    Style = Application.Current.PrimaryLabelStyle(),
                    Margin = 0,
                    LineBreakMode = LineBreakMode.WordWrap,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = 16,
                    FontFamily = Fonts.MontserratSemiBold,
                };

                // Binds the message to MessageText and passes along whether it is non-blank.
                messageLabel.SetBinding<ISearchResultRemoteErrorItem, string>(Label.TextProperty,
                    vm => (vm.MessageText, !string.IsNullOrWhiteSpace(vm.MessageText)));

                root.Children.Add(messageLabel);

                var buttonLabel = new Label
                {
                    FontSize = 12,
                    TextColor = Colors.RalmetraGreen,
                    FontFamily = Fonts.MontserratSemiBold
                };

                buttonLabel.SetBinding<ISearchResultRemoteErrorItem, string>(Label.TextProperty,
                    vm => (vm.ButtonText, !string.IsNullOrWhiteSpace(vm.ButtonText)));

                var tappableView = new TappableView
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = 12,
                    Content = buttonLabel
                };

                // Binds the retry tap to RetryCommand on the list's BindingContext captured when
                // this cell is created, as with the recent-search tap command.
                tappableView.SetBinding(BaseTappableView.CommandProperty, new Binding("RetryCommand",
                    BindingMode.Default, null, null, null, BindingContext));

                root.Children.Add(tappableView);

                return new ViewCell {View = root};
            });
        }

        /// <summary>
        /// Builds the search-in-catalogue row: item Title in a light label above a separator, in a
        /// touchable cell with a fixed automation id.
        /// </summary>
        DataTemplate SearchResultSearchInCatalogue()
        {
            return new DataTemplate(() =>
            {
                var rows = new RowDefinitionCollection
                {
                    new RowDefinition
                    {
                        Height = GridLength.Auto
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Absolute)
                    }
                };

                var footerView = new Grid
                {
                    RowSpacing = 0,
                    RowDefinitions = rows
                };

                var textView = new Label
                {
                    FontSize = 12,
                    FontFamily = Fonts.Roboto,
                    Style = Application.Current.VeryLightLabelStyle(),
                    Margin = ResultsContentMargin
                };

                textView.SetBinding<SearchResultSearchInCatalogueItem, string>(Label.TextProperty,
                    vm => (vm.Title, !string.IsNullOrWhiteSpace(vm.Title)));

                footerView.Children.Add(textView);
                Grid.SetRow(textView, 0);

                var separator = new BoxView
                {
                    Margin = ResultsSeparatorMargin,
                    Style = Application.Current.ThemedSeparatorStyle(), // workaround for DynamicResource HeightRequestProperty binding error
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.Fill
                };

                footerView.Children.Add(separator);
                Grid.SetRow(separator, 1);

                footerView.SetUiId(UiId.SearchInCatalogue);

                return new TouchableViewCell {View = footerView};
            });
        }

        /// <summary>
        /// Builds a centered, always-running green spinner; with its 36-unit height and 10-unit top
        /// and bottom margins the content is about 56 units tall.
        /// </summary>
        DataTemplate ActivityIndicator()
        {
            return new DataTemplate(() =>
            {
                var cell = new ViewCell();

                // Although this method is named ActivityIndicator, the new expression can only
                // name a type, so this creates the platform ActivityIndicator control rather than
                // calling the method.
                var ai = new ActivityIndicator
                {
                    Color = Colors.RalmetraGreen,
                    HeightRequest = 36,
                    WidthRequest = 36,
                    IsRunning = true,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 10)
                };

                cell.View = ai;

                return cell;
            });
        }
    }
}

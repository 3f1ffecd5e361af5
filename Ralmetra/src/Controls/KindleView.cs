using System.Collections;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Localization;
using Ralmetra.Theme;

namespace Ralmetra.Shelf.Kindle
{
    /// <summary>
    /// The shelf in Kindle mode: its titles (title, author and whether chosen for the Kindle) as tiles
    /// or as a list, as the shelf's view type says, in the list theme's colours (rows take them as
    /// they are made); the empty-shelf text when there are none. A tap on a title runs
    /// PublicationTappedCommand with it, the send button SynchronizeCommand, and a pull, even on the
    /// empty shelf, RefreshCommand.
    /// </summary>
    public class KindleView : ContentView
    {
        public static readonly BindableProperty PublicationsProperty = BindableProperty.Create(nameof(Publications), typeof(IEnumerable), typeof(KindleView),
            propertyChanged: (bindable, _, newValue) => ((KindleView)bindable)._list.ItemsSource = (IEnumerable)newValue);

        public static readonly BindableProperty AreAnyPublicationsProperty = BindableProperty.Create(nameof(AreAnyPublications), typeof(bool), typeof(KindleView), false,
            propertyChanged: (bindable, _, _) => ((KindleView)bindable).ShowEmptyText());

        public static readonly BindableProperty ShelfViewTypeProperty = BindableProperty.Create(nameof(ShelfViewType), typeof(ShelfViewType), typeof(KindleView), ShelfViewType.Tile,
            propertyChanged: (bindable, _, _) => ((KindleView)bindable).ApplyLayout());

        public static readonly BindableProperty ThemeProperty = BindableProperty.Create(nameof(Theme), typeof(ListTheme), typeof(KindleView),
            propertyChanged: (bindable, _, _) => ((KindleView)bindable).ApplyTheme());

        public static readonly BindableProperty PublicationTappedCommandProperty = BindableProperty.Create(nameof(PublicationTappedCommand), typeof(ICommand), typeof(KindleView));

        public static readonly BindableProperty SynchronizeCommandProperty = BindableProperty.Create(nameof(SynchronizeCommand), typeof(ICommand), typeof(KindleView),
            propertyChanged: (bindable, _, newValue) => ((KindleView)bindable)._sendButton.Command = (ICommand)newValue);

        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(KindleView),
            propertyChanged: (bindable, _, newValue) => ((KindleView)bindable)._refreshView.Command = (ICommand)newValue);

        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(KindleView), false,
            propertyChanged: (bindable, _, newValue) => ((KindleView)bindable)._refreshView.IsRefreshing = (bool)newValue);

        /// <summary>
        /// Tiles side by side in a row.
        /// </summary>
        private const int TileColumns = 3;

        private readonly CollectionView _list = new CollectionView();
        private readonly Label _emptyLabel = new Label { Text = StringResources.ShelfIsEmpty, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(16) };
        private readonly Button _sendButton = new Button { Text = StringResources.SettingsKindleSync, Margin = new Thickness(12, 6) };
        private readonly RefreshView _refreshView = new RefreshView();

        public KindleView()
        {
            _list.ItemTemplate = new DataTemplate(() =>
            {
                var title = new Label { FontAttributes = FontAttributes.Bold };
                title.SetBinding(Label.TextProperty, "Title");
                var author = new Label();
                author.SetBinding(Label.TextProperty, "Author");
                var state = new Label();
                state.SetBinding(Label.TextProperty, "State");
                var item = new VerticalStackLayout { Padding = new Thickness(12, 6), Children = { title, author, state } };
                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(PublicationTappedCommand), source: this));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                item.GestureRecognizers.Add(tap);
                if (Theme != null)
                {
                    title.TextColor = Theme.PrimaryText;
                    author.TextColor = Theme.SecondaryText;
                    state.TextColor = Theme.SecondaryText;
                }

                return item;
            });
            _refreshView.Content = new Grid { Children = { _list, _emptyLabel } };
            Content = new Grid { RowDefinitions = { new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Auto) }, Children = { _refreshView } };
            ((Grid)Content).Add(_sendButton, 0, 1);
            ApplyLayout();
            ShowEmptyText();
        }

        public IEnumerable Publications
        {
            get => (IEnumerable)GetValue(PublicationsProperty);
            set => SetValue(PublicationsProperty, value);
        }

        public bool AreAnyPublications
        {
            get => (bool)GetValue(AreAnyPublicationsProperty);
            set => SetValue(AreAnyPublicationsProperty, value);
        }

        public ShelfViewType ShelfViewType
        {
            get => (ShelfViewType)GetValue(ShelfViewTypeProperty);
            set => SetValue(ShelfViewTypeProperty, value);
        }

        public ListTheme Theme
        {
            get => (ListTheme)GetValue(ThemeProperty);
            set => SetValue(ThemeProperty, value);
        }

        public ICommand PublicationTappedCommand
        {
            get => (ICommand)GetValue(PublicationTappedCommandProperty);
            set => SetValue(PublicationTappedCommandProperty, value);
        }

        public ICommand SynchronizeCommand
        {
            get => (ICommand)GetValue(SynchronizeCommandProperty);
            set => SetValue(SynchronizeCommandProperty, value);
        }

        public ICommand RefreshCommand
        {
            get => (ICommand)GetValue(RefreshCommandProperty);
            set => SetValue(RefreshCommandProperty, value);
        }

        public bool IsRefreshing
        {
            get => (bool)GetValue(IsRefreshingProperty);
            set => SetValue(IsRefreshingProperty, value);
        }

        private void ApplyLayout() =>
            _list.ItemsLayout = ShelfViewType == ShelfViewType.List
                ? LinearItemsLayout.Vertical
                : new GridItemsLayout(TileColumns, ItemsLayoutOrientation.Vertical);

        private void ShowEmptyText()
        {
            _emptyLabel.IsVisible = !AreAnyPublications;
            _list.IsVisible = AreAnyPublications;
            _sendButton.IsVisible = AreAnyPublications;
        }

        private void ApplyTheme()
        {
            if (Theme == null)
            {
                return;
            }

            BackgroundColor = Theme.Background;
            _emptyLabel.TextColor = Theme.SecondaryText;
        }
    }
}

using System.Collections;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Localization;
using Ralmetra.Theme;

namespace Ralmetra.Shelf.Kindle
{
    /// <summary>
    /// The shelf in Kindle mode: its titles (title and author) as tiles or as a list, as the shelf's
    /// view type says, in the list theme's colours (rows take them as they are made); the
    /// empty-shelf text when there are none.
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

        /// <summary>
        /// Tiles side by side in a row.
        /// </summary>
        private const int TileColumns = 3;

        private readonly CollectionView _list = new CollectionView();
        private readonly Label _emptyLabel = new Label { Text = StringResources.ShelfIsEmpty, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(16) };

        public KindleView()
        {
            _list.ItemTemplate = new DataTemplate(() =>
            {
                var title = new Label { FontAttributes = FontAttributes.Bold };
                title.SetBinding(Label.TextProperty, "Title");
                var author = new Label();
                author.SetBinding(Label.TextProperty, "Author");
                var item = new VerticalStackLayout { Padding = new Thickness(12, 6), Children = { title, author } };
                if (Theme != null)
                {
                    title.TextColor = Theme.PrimaryText;
                    author.TextColor = Theme.SecondaryText;
                }

                return item;
            });
            Content = new Grid { Children = { _list, _emptyLabel } };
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

        private void ApplyLayout() =>
            _list.ItemsLayout = ShelfViewType == ShelfViewType.List
                ? LinearItemsLayout.Vertical
                : new GridItemsLayout(TileColumns, ItemsLayoutOrientation.Vertical);

        private void ShowEmptyText()
        {
            _emptyLabel.IsVisible = !AreAnyPublications;
            _list.IsVisible = AreAnyPublications;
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

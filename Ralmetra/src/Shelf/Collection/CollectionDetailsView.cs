using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Ralmetra.Controls.Effects;
using Ralmetra.Shelf.Publication;
using ImageButton = Ralmetra.Controls.ImageButton;

namespace Ralmetra.Shelf.Collection;

/// <summary>
/// A collection's titles, the trash, or the choice of titles for a collection (no XAML), over an
/// ICollectionDetailsViewModel: the back button and the name, the titles (a tap opens one, or
/// while choosing adds it to the collection or takes it out; the chosen ones are marked), each
/// with its options, and the empty-list text.
/// </summary>
public class CollectionDetailsView : ContentView
{
    public CollectionDetailsView()
    {
        var back = new ImageButton { ImageSource = "icon_darkgrey_arrowleft", HorizontalOptions = LayoutOptions.Start };
        back.SetValue(Automation.UiIdProperty, UiId.GoBackButton);
        back.SetBinding(Button.CommandProperty, nameof(ICollectionDetailsViewModel.GoBackCommand));
        var name = new Label { FontSize = 18, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
        name.SetBinding(Label.TextProperty, nameof(ICollectionDetailsViewModel.Name));
        var empty = new Label { FontSize = 16, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(0, 32, 0, 16) };
        empty.SetBinding(Label.TextProperty, nameof(ICollectionDetailsViewModel.EmptyListMessage));
        empty.SetBinding(IsVisibleProperty, nameof(ICollectionDetailsViewModel.CanShowEmptyMessage));
        var list = new CollectionView { ItemTemplate = new DataTemplate(Row) };
        list.SetBinding(ItemsView.ItemsSourceProperty, nameof(ICollectionDetailsViewModel.Publications));

        var header = new Grid { Padding = new Thickness(12, 6), ColumnSpacing = 12, ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) } };
        header.Add(back, 0, 0);
        header.Add(name, 1, 0);
        var content = new Grid { RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) } };
        content.Add(header, 0, 0);
        content.Add(empty, 0, 1);
        content.Add(list, 0, 2);
        Content = content;
    }

    private View Row()
    {
        var tap = new TapGestureRecognizer();
        tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding($"{nameof(BindingContext)}.{nameof(ICollectionDetailsViewModel.PublicationTappedCommand)}", source: this));
        tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
        var title = new Label { FontAttributes = FontAttributes.Bold };
        title.SetBinding(Label.TextProperty, nameof(IPublicationModel.Title));
        var author = new Label();
        author.SetBinding(Label.TextProperty, nameof(IPublicationModel.Author));
        var selected = new Label { Text = "\u2713", VerticalOptions = LayoutOptions.Center };
        selected.SetBinding(IsVisibleProperty, nameof(IPublicationModel.IsSelected));
        var options = new Button { Text = "\u22EE" };
        options.SetBinding(Button.CommandProperty, new Binding($"{nameof(BindingContext)}.{nameof(ICollectionDetailsViewModel.ShowPublicationOptionsCommand)}", source: this));
        options.SetBinding(Button.CommandParameterProperty, ".");

        var row = new Grid
        {
            Padding = new Thickness(12, 6),
            ColumnSpacing = 6,
            ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
            GestureRecognizers = { tap },
        };
        row.Add(selected, 0, 0);
        row.Add(new VerticalStackLayout { Children = { title, author } }, 1, 0);
        row.Add(options, 2, 0);
        return row;
    }
}

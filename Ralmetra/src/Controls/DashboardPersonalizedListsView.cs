using Microsoft.Maui.Controls;
using Ralmetra.Mobile.Db.PersonalizedLists.Models;

namespace Ralmetra.Controls;

/// <summary>
/// The dashboard's personalized lists, one under another (ItemsSource of
/// PersonalizedPublicationListDto): each shows its title over its publications scrolled sideways.
/// </summary>
public class DashboardPersonalizedListsView : ItemsStack
{
    public DashboardPersonalizedListsView()
    {
        Orientation = StackOrientation.Vertical;
        ItemTemplate = new DataTemplate(CreateList);
    }

    private View CreateList()
    {
        var title = new Label { Style = FindStyle("PrimaryLabel") };
        title.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, nameof(PersonalizedPublicationListDto.Title));
        var publications = new DashboardPersonalizedPublicationListView();
        var list = new VerticalStackLayout { Children = { title, publications } };
        // The row's items are the list's publications; its binding context stays the dashboard's
        // (the view model whose commands open a tapped publication).
        publications.SetBinding(FastListView.ItemsSourceProperty, new Binding($"{nameof(BindingContext)}.{nameof(PersonalizedPublicationListDto.Publications)}", source: list));
        publications.SetBinding(BindingContextProperty, new Binding(nameof(BindingContext), source: this));
        return list;
    }

    private static Style FindStyle(string key) =>
        Application.Current != null && Application.Current.Resources.TryGetValue(key, out var style) ? style as Style : null;
}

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

    private static View CreateList()
    {
        var title = new Label { Style = FindStyle("PrimaryLabel") };
        title.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, nameof(PersonalizedPublicationListDto.Title));
        var publications = new DashboardPersonalizedPublicationListView();
        publications.SetBinding(FastListView.ItemsSourceProperty, nameof(PersonalizedPublicationListDto.Publications));
        return new VerticalStackLayout { Children = { title, publications } };
    }

    private static Style FindStyle(string key) =>
        Application.Current != null && Application.Current.Resources.TryGetValue(key, out var style) ? style as Style : null;
}

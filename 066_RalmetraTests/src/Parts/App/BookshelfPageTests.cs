using Microsoft.Maui.Controls;
using Ralmetra.Main;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Shelf;
using Ralmetra.Shelf.Publication;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The bookshelf page built from its XAML through the container, as the main screen's shelves tab,
/// after BookshelfTests' start and full sync against the book service stand-in (two books).
/// </summary>
public partial class BookshelfTests
{
    /// <summary>
    /// The main screen as the container builds it (its dashboard tab left empty here: the dashboard
    /// has its own tests), showing the shelves tab.
    /// </summary>
    [Test]
    public void ShelvesTab_OfTheMainScreen_ListsTheSyncedBooks()
    {
        var container = IoCContainer.Instance;
        container.RegisterType<View>(() => new Ralmetra.Controls.MainScreenTabPage { BindingContext = new object() }, Ralmetra.Constants.Views.DashboardView);
        var main = (MainView)container.Resolve<Page>(Ralmetra.Constants.Views.MainView);

        main.CurrentPage = main.Children[(int)MainScreenTab.Shelves];

        var page = ((BookshelfTabView)main.CurrentView.ValueOr(() => null)).Bookshelf;
        var shown = page.FindByName<CollectionView>("ResultsView").ItemsSource.Cast<IPublicationModel>()
            .Select(model => model.PublicationRemoteId).OrderBy(id => id).ToArray();
        var synced = container.Resolve<IRealmFactory>().UseRepository((IPublicationRepository publications) =>
            publications.GetAllShelvePublications().Select(publication => publication.RemoteId).OrderBy(id => id).ToArray());
        Assert.AreEqual(2, synced.Length);
        CollectionAssert.AreEqual(synced, shown);
        Assert.IsTrue(page.FindByName<RefreshView>("ResultsRefreshView").IsVisible);
    }
}

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Optional.Unsafe;
using Ralmetra.Main;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Shelves;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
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

    [Test]
    public void CollectionsSwitch_ListsTheCollectionsInsteadOfTheBooks_AndACollectionOpensOverTheShelfWithItsBook()
    {
        var container = IoCContainer.Instance;
        var collections = container.Resolve<Ralmetra.Mobile.Domain.Collections.ICollectionService>();
        var book = StoredBook(ServerBookIds[0]);
        collections.AddPublicationToCollection(collections.CreateCollection("Favourites"), book.LocalId);
        container.RegisterType<View>(() => new Ralmetra.Controls.MainScreenTabPage { BindingContext = new object() }, Ralmetra.Constants.Views.DashboardView);
        var main = (MainView)container.Resolve<Page>(Ralmetra.Constants.Views.MainView);
        main.CurrentPage = main.Children[(int)MainScreenTab.Shelves];
        var tab = (BookshelfTabView)main.CurrentView.ValueOr(() => null);
        var bookshelf = (IBookshelfViewModel)tab.Bookshelf.BindingContext;

        bookshelf.SwitchShelfViewTypeCommand.Execute(bookshelf.SwitchItems.Single(item => item.Item == ShelfType.Collections));
        var listed = tab.Bookshelf.FindByName<CollectionView>("CollectionsView").ItemsSource.Cast<Ralmetra.Shelf.Collection.ICollectionModel>().ToList();
        Assert.IsFalse(tab.Bookshelf.FindByName<RefreshView>("ResultsRefreshView").IsVisible);
        Assert.AreEqual(new[] { "Favourites" }, listed.Select(collection => collection.Shelf.Name).ToArray());
        bookshelf.CollectionSelectedCommand.Execute(listed.Single());

        Assert.IsTrue(tab.CollectionDetails.IsVisible);
        Assert.IsFalse(tab.Bookshelf.IsVisible);
        var shown = tab.CollectionDetails.GetVisualTreeDescendants().OfType<CollectionView>().Single().ItemsSource.Cast<IPublicationModel>();
        Assert.AreEqual(new[] { book.RemoteId }, shown.Select(model => model.PublicationRemoteId).ToArray());
    }

    /// <summary>
    /// A title's options sheet choosing its collections: those holding it are marked, and a name typed
    /// in the sheet makes a new collection holding it.
    /// </summary>
    [Test]
    public void CollectionsSheet_MarksTheTitlesCollections_AndANameTypedThereMakesANewOneHoldingIt()
    {
        var collections = IoCContainer.Instance.Resolve<Ralmetra.Mobile.Domain.Collections.ICollectionService>();
        var book = StoredBook(ServerBookIds[0]);
        collections.AddPublicationToCollection(collections.CreateCollection("Favourites"), book.LocalId);
        collections.CreateCollection("Later");
        using var choose = new Ralmetra.Options.Publication.CollectionChooseViewModel(IoCContainer.Instance, book.LocalId);
        var page = new Ralmetra.Options.Publication.PublicationOptionsView
        {
            BindingContext = Mock.Of<Ralmetra.Options.Publication.IPublicationOptionsViewModel>(sheet =>
                sheet.ViewType == Ralmetra.Options.Publication.PublicationOptionsViewType.ShelvesSelection && sheet.CollectionChoose == choose)
        };
        string[] Marked() => page.GetVisualTreeDescendants().OfType<HorizontalStackLayout>()
            .Where(row => row.Children.OfType<Label>().Single().IsVisible)
            .Select(row => row.Children.OfType<Button>().Single().Text).OrderBy(name => name).ToArray();
        Assert.AreEqual(new[] { "Favourites" }, Marked());

        page.GetVisualTreeDescendants().OfType<Ralmetra.Controls.MaterialEntry>().Single().Text = "Classics";
        var add = page.GetVisualTreeDescendants().OfType<Button>().Single(button => button.Text == StringResources.AddNewCollection);
        add.Command.Execute(null);

        Assert.AreEqual(new[] { "Classics", "Favourites" }, Marked());
        Assert.AreEqual(new[] { book.LocalId }, _realmFactory.UseRepository((IShelfRepository shelves) =>
            shelves.GetShelfByName("Classics").ValueOrFailure().Publications.Select(publication => publication.LocalId).ToArray()));
    }
}

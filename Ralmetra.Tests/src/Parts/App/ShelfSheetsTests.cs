using System.Threading;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Mopups.Interfaces;
using Optional;
using Optional.Unsafe;
using Ralmetra.Main;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Shelves;
using Ralmetra.Mobile.Domain.Collections;
using Ralmetra.Mobile.IoC;
using IContainer = Ralmetra.Mobile.IoC.IContainer;
using Ralmetra.Mobile.Localization;
using Ralmetra.Options.Collection;
using Ralmetra.Shelf;
using Ralmetra.Shelf.Filters;
using Ralmetra.Shelf.Publication;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The shelf's sheets (filters, a collection's options) opened from the bookshelf page and used
/// through their own pages, after BookshelfTests' start and full sync (two books).
/// </summary>
public class ShelfSheetsTests
{
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(20);
    private readonly BookshelfTests _started = new BookshelfTests();
    private IContainer _container;

    [SetUp]
    public void SetUp()
    {
        UiThread.Install();
        _started.SetUp();
        _container = IoCContainer.Instance;
        _container.RegisterConstant<Ralmetra.Dialogs.IRalmetraDialogService>(Ralmetra.Droid.Dialogs.DroidDialogService.Instance);
    }

    [TearDown]
    public void TearDown()
    {
        _container.Resolve<IPopupNavigation>().PopAllAsync(false).Wait();
        _started.TearDown();
    }

    private BookshelfView ShelvesTab()
    {
        _container.RegisterType<View>(() => new Ralmetra.Controls.MainScreenTabPage { BindingContext = new object() }, Ralmetra.Constants.Views.DashboardView);
        var main = (MainView)_container.Resolve<Page>(Ralmetra.Constants.Views.MainView);
        main.CurrentPage = main.Children[(int)MainScreenTab.Shelves];
        return ((BookshelfTabView)main.CurrentView.ValueOr(() => null)).Bookshelf;
    }

    private T Sheet<T>() where T : Page
    {
        var popups = _container.Resolve<IPopupNavigation>();
        Assert.IsTrue(SpinWait.SpinUntil(() => popups.PopupStack.OfType<T>().Any(), Patience));
        return popups.PopupStack.OfType<T>().Single();
    }

    private static Button Tap(Page sheet, string text)
    {
        var button = sheet.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == text);
        button.Command.Execute(button.CommandParameter);
        return button;
    }

    private bool SheetsClosed() => SpinWait.SpinUntil(() => _container.Resolve<IPopupNavigation>().PopupStack.Count == 0, Patience);

    [Test]
    public void FilterButton_OpensTheFilters_TheReadFilterNarrowsTheShelf_AndCloseClosesTheSheet()
    {
        var books = _container.Resolve<IRealmFactory>().UseRepository((IPublicationRepository publications) => publications.GetAllShelvePublications().ToList());
        var opened = books[1].RemoteId;
        books[1].UpdateLastAccess(DateTimeOffset.Now.Some());
        var page = ShelvesTab();

        page.FindByName<Button>("FiltersButton").Command.Execute(null);
        var sheet = Sheet<ShelfFiltersView>();
        Tap(sheet, nameof(Mobile.Common.Data.ShelfFilterKind.Read));

        var shown = page.FindByName<CollectionView>("ResultsView").ItemsSource.Cast<IPublicationModel>().Select(model => model.PublicationRemoteId);
        CollectionAssert.AreEqual(new[] { opened }, shown);
        Tap(sheet, StringResources.close);
        Assert.IsTrue(SheetsClosed());
    }

    [Test]
    public void CollectionOptions_ChangeNameInTheSheet_RenamesTheCollection_AndClosesTheSheet()
    {
        var collectionId = _container.Resolve<ICollectionService>().CreateCollection("Favourites");
        var bookshelf = (IBookshelfViewModel)ShelvesTab().BindingContext;
        var collection = bookshelf.Collections.Single(c => c.Shelf.LocalId == collectionId);

        bookshelf.ShowCollectionOptionsCommand.Execute(collection);
        var sheet = Sheet<CollectionOptionsView>();
        Tap(sheet, StringResources.OptionsChangeName);
        sheet.GetVisualTreeDescendants().OfType<Entry>().Single().Text = "Read later";
        Tap(sheet, StringResources.Ok);

        Assert.IsTrue(SheetsClosed());
        Assert.AreEqual("Read later", _container.Resolve<IRealmFactory>()
            .UseRepository((IShelfRepository shelves) => shelves.GetShelfById(collectionId)).ValueOrFailure().Name);
    }
}

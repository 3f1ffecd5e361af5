using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Text;
using Microsoft.Maui.Controls;
using Optional;
using Optional.Unsafe;
using Prism;
using Prism.Ioc;
using Ralmetra.Core.Api3.AvailableFormats.Client;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Dialogs;
using Ralmetra.Handlers;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Db.Shelves;
using Ralmetra.Mobile.Db.TextFragments;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.Mobile.Sync.Download.Cover;
using Ralmetra.Mobile.Sync.Download.Temp;
using Ralmetra.Mobile.Sync.Publications;
using Ralmetra.Mobile.Sync.Publications.Formats;
using Ralmetra.Mobile.Sync.Publications.Meta;
using Ralmetra.Mobile.Sync.Publications.Rating;
using Ralmetra.Mobile.Sync.Shelves;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Player;
using Ralmetra.Options.Publication.MainOptionsViews;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu.Rating;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu.Sharing;
using Ralmetra.Publication;
using Ralmetra.Shelf;
using Ralmetra.Shelf.Filters;
using Ralmetra.Shelf.Kindle;
using Ralmetra.Tests.Parts.Books;
using Ralmetra.Viewer;
using StubServer;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The bookshelf of the app started as the Android head starts it, after a full sync against the
/// book service stand-in on 127.0.0.1 (two books).
/// </summary>
public partial class BookshelfTests
{
    private string _root;
    private BookServer _server;
    private IContainer _container;
    private IRealmFactory _realmFactory;
    private long _deviceId;

    [SetUp]
    public void SetUp()
    {
        _root = Directory.CreateTempSubdirectory("bookshelf").FullName;
        var books = Directory.CreateDirectory(Path.Combine(_root, "books")).FullName;
        File.WriteAllBytes(Path.Combine(books, "first.epub"), TestEpub.Create().ToArray());
        File.WriteAllBytes(Path.Combine(books, "second.epub"), TestEpub.Create().ToArray());
        _server = new BookServer(LocalHttpServer.FreePort(), books, "jan", "secret");
        AppStartTests.Start(_server, new AppStartTests.AndroidHead());
        _container = IoCContainer.Instance;
        _container.Resolve<Mobile.Platform.IAppIniter>().PreInit().Wait();
        _realmFactory = _container.Resolve<IRealmFactory>();
        ConfigIniter.InitConfig(_realmFactory, _container.Resolve<IPlatformInfo>());
        RegisterWhatTheHeadAndOtherPartsGive();
        _deviceId = new CoreWrapper("127.0.0.1", _server.Port, "/svc/sync/core.aspx")
            .ActivateDevice(Encoding.UTF8.GetBytes("jan"), Encoding.UTF8.GetBytes("secret"), Encoding.UTF8.GetBytes("phone")).DeviceId;
        _realmFactory.UseRepository((ISettingsRepository s) => s.AppConfig.SaveSignUpConfig("jan", "secret", _deviceId, Domain.Ralmetra, Option.None<string>()));
        Sync();
    }

    /// <summary>
    /// The database is the process's one (the settings factories keep the first they are given):
    /// it is emptied here.
    /// </summary>
    [TearDown]
    public void TearDown()
    {
        _realmFactory.UseRepository((IPublicationRemoveRepository repository) =>
        {
            foreach (var publication in repository.GetAllPublications().ToList())
            {
                repository.DeletePublication(publication);
            }
        });
        _realmFactory.UseRepository((IShelfWriteRepository shelves) => shelves.Clear());
        _container.Resolve<ISettingsWriter>().WriteSettings((IAccountSettings account) => account.RestoreDefaultFilters());
        AppStartTests.Stop(_server, _root);
    }

    /// <summary>
    /// The sync chain as FullSyncTests builds it (a plain-HTTP connection to the stand-in), and
    /// mocks of what the Android head and the download, Kindle and player parts register.
    /// </summary>
    private void RegisterWhatTheHeadAndOtherPartsGive()
    {
        var connection = new Mock<CoreWrapper>("127.0.0.1", _server.Port, "/svc/sync/core.aspx") { CallBase = true };
        var connectionFactory = new Mock<IConnectionFactory>();
        connectionFactory.Setup(f => f.CreateCore()).Returns(() => connection.As<IExtendedCoreConnection>().Object);
        var formats = new Mock<IAvailableFormatsClientFactory>();
        formats.Setup(f => f.CreateClient()).Returns(() => new AvailableFormatsClient(new HttpClient(), new AvailableFormatsClientOptions($"http://127.0.0.1:{_server.Port}")));
        var timeStats = new Mock<ITimeStatsService>();
        timeStats.Setup(t => t.GetNotSendStats()).Returns(Array.Empty<Ralmetra.Mobile.Db.Publications.Stats.ITimeStats>());

        _container.RegisterConstant(new Mock<ILogService>().Object);
        _container.RegisterConstant(Mock.Of<IConnectivity>(c => c.IsConnected));
        _container.RegisterConstant(connectionFactory.Object);
        _container.RegisterConstant(new Mock<ILayoutInfo>().Object);
        _container.RegisterConstant(timeStats.Object);
        _container.RegisterConstant(formats.Object);
        _container.RegisterConstant(new Mock<IPublicationFileService>().Object);
        _container.RegisterConstant(new Mock<ICoverDownloadService>().Object);
        _container.RegisterConstant(new Mock<ITempFileDownloadService>().Object);
        _container.RegisterConstant(new Mock<ICoverConverter>().Object);
        _container.RegisterConstant(new Mock<IExtendedStorageManager>().Object);
        _container.RegisterConstant(new Mock<ISynchrobookService>().Object);
        _container.RegisterConstant(new Mock<IKindleBookshelfViewModel>().Object);
        _container.RegisterConstant(new Mock<IPublicationOpenHandler>().Object);
        _container.RegisterConstant(new Mock<IRalmetraPlaybackService>().Object);
        _container.RegisterConstant(new Mock<IViewerStateService>().Object);
        _container.RegisterType<IPublicationContentService>(() => new PublicationContentService(_container));
        _container.RegisterType<ISyncContentFilterService, SyncContentFilterService>();
        _container.RegisterType<IConnectionLoginHandler, ConnectionLoginHandler>();
        _container.RegisterType<IPublicationSyncService, PublicationSyncService>();
        _container.RegisterType<IShelvesSyncService, ShelvesSyncService>();
        _container.RegisterType<IPublicationMetaSyncService, PublicationMetaSyncService>();
        _container.RegisterType<IPublicationRatingSyncService, PublicationRatingSyncService>();
        _container.RegisterType<IAvailableFormatsSyncService, AvailableFormatsSyncService>();
        _container.RegisterType<IRemovePublicationSyncService, RemovePublicationSyncService>();
        _container.RegisterType<ITrashSyncService, TrashSyncService>();
        _container.RegisterConstant(new Mock<IRemoveFileWorkflow>().Object);
        _container.RegisterType<ITrashWorkflow, TrashWorkflow>();
    }

    private void Sync() => Sync(SyncRequest.SyncAllRequest(Guid.NewGuid()));

    private void Sync(SyncRequest request)
    {
        var result = SyncManager.Create(_container).Synchronize(request).Wait();
        Assert.That(result.Match(id => id.ToString(), e => e.ToString()), Is.EqualTo(request.RequestId.ToString()));
    }

    private IBookshelfViewModel OpenBookshelf()
    {
        var bookshelf = _container.Resolve<IBookshelfViewModel>();
        bookshelf.OnBecomeActive();
        return bookshelf;
    }

    private static long[] RemoteIds(IBookshelfViewModel bookshelf) =>
        bookshelf.Publications.Select(model => model.PublicationRemoteId).OrderBy(id => id).ToArray();

    private long[] ServerBookIds => _server.Library.Books.Select(book => book.Id).OrderBy(id => id).ToArray();

    private IPublication StoredBook(long remoteId) =>
        _realmFactory.UseRepository((IPublicationRepository publications) => publications.GetPublicationByRemoteId(remoteId)).ValueOrFailure();

    [Test]
    public void AfterSync_TheBookshelfListsTheSyncedBooks()
    {
        var bookshelf = OpenBookshelf();

        Assert.AreEqual(2, ServerBookIds.Length);
        CollectionAssert.AreEqual(ServerBookIds, RemoteIds(bookshelf));
        Assert.IsFalse(bookshelf.ShowEmptyTemplate);
    }

    [Test]
    public void ReadFilter_NarrowsTheShelfToTheOpenedBook_AndItsResetChipWidensItAgain()
    {
        var opened = ServerBookIds[1];
        StoredBook(opened).UpdateLastAccess(DateTimeOffset.Now.Some());
        var bookshelf = OpenBookshelf();

        using (var filters = _container.Resolve<IShelfFilterViewModel>())
        {
            filters.ReadFilter.IsActiveChangedCommand.Execute(null);
        }

        CollectionAssert.AreEqual(new[] { opened }, RemoteIds(bookshelf));
        Assert.IsTrue(bookshelf.CanShowChips);
        bookshelf.FilterChips.Single(chip => !chip.FilterKind.HasValue).RemoveFilterCommand.Execute(null);
        CollectionAssert.AreEqual(ServerBookIds, RemoteIds(bookshelf));
    }

    [Test]
    public void NewCollection_NamedInItsDialog_HoldsTheBookPickedForIt()
    {
        _container.RegisterConstant<IRalmetraDialogService>(Ralmetra.Droid.Dialogs.DroidDialogService.Instance);
        var tab = _container.Resolve<IBookshelfTabViewModel>();
        tab.Bookshelf.OnBecomeActive();

        tab.Bookshelf.AddCollectionCommand.Execute(null);
        var popups = _container.Resolve<Mopups.Interfaces.IPopupNavigation>();
        Assert.IsTrue(System.Threading.SpinWait.SpinUntil(() => popups.PopupStack.OfType<InputCollectionDialogView>().Any(), TimeSpan.FromSeconds(20)));
        var dialog = popups.PopupStack.OfType<InputCollectionDialogView>().Single();
        var nameModel = ((InputCollectionDialogViewModel)dialog.BindingContext).Model;
        nameModel.CollectionName = "Favourites";
        nameModel.ValidateInputCommand.Execute(null);
        Assert.IsTrue(System.Threading.SpinWait.SpinUntil(() => popups.PopupStack.Count == 0, TimeSpan.FromSeconds(20)), "the name dialog closes on Ok");
        Assert.IsTrue(tab.ShowCollectionDetailsView);
        var picked = tab.CollectionDetails.Publications.First();
        tab.CollectionDetails.PublicationTappedCommand.Execute(picked);
        Assert.IsTrue(tab.OnBackButtonPressed());
        tab.OnFinishCollectionDetailsAnimationCommand.Execute(null);

        var collection = tab.Bookshelf.Collections.Single();
        Assert.AreEqual("Favourites", collection.Shelf.Name);
        Assert.AreEqual(1, collection.PublicationsCount);
        Assert.AreEqual(picked.PublicationRemoteId, collection.Shelf.Publications.Single().RemoteId);
    }

    [Test]
    public void CollectionOptions_ChangeName_RenamesTheCollection()
    {
        var collectionId = _container.Resolve<Ralmetra.Mobile.Domain.Collections.ICollectionService>().CreateCollection("Favourites");
        var options = (Ralmetra.Options.Collection.MainCollectionOptionsViewModel)_container
            .Resolve<Ralmetra.Options.Collection.IMainCollectionOptionsViewModel, Guid>(collectionId);

        options.Options.Single(option => option.Kind == Ralmetra.Options.MenuOptionKind.ChangeName).Command.Execute(null);
        options.NameModel.CollectionName = "Read later";
        options.NameModel.ValidateInputCommand.Execute(null);

        Assert.IsTrue(options.IsChangingName);
        Assert.AreEqual("Read later", _realmFactory.UseRepository((IShelfRepository shelves) => shelves.GetShelfById(collectionId)).ValueOrFailure().Name);
    }

    /// <summary>A synced collection renamed, then removed before the next sync, is gone after it.</summary>
    [Test]
    public void RenamedCollection_RemovedBeforeTheSync_StaysRemovedAfterIt()
    {
        var collections = _container.Resolve<Ralmetra.Mobile.Domain.Collections.ICollectionService>();
        var collectionId = collections.CreateCollection("Favourites");
        Sync();
        collections.RenameCollection(collectionId, "Read later");
        collections.RemoveCollection(collectionId);

        Sync();

        Assert.IsFalse(_realmFactory.UseRepository((IShelfRepository shelves) => shelves.GetAllShelves().Any()));
    }

    /// <summary>
    /// A collection given a book a while after its first sync, then removed right after the second,
    /// is gone after the next sync (the app stamps an edit with the time since its last sync).
    /// </summary>
    [Test]
    public void Collection_RemovedRightAfterASync_StaysRemovedAfterTheNext()
    {
        var collections = _container.Resolve<Ralmetra.Mobile.Domain.Collections.ICollectionService>();
        var collectionId = collections.CreateCollection("Favourites");
        Sync();
        System.Threading.Thread.Sleep(500);
        collections.AddPublicationToCollection(collectionId, StoredBook(ServerBookIds[0]).LocalId);
        Sync();
        collections.RemoveCollection(collectionId);

        Sync();

        Assert.IsFalse(_realmFactory.UseRepository((IShelfRepository shelves) => shelves.GetAllShelves().Any()));
    }

    /// <summary>A synced collection renamed here is listed once, under its new name with its book, after the next syncs.</summary>
    [Test]
    public void CollectionRenamedHere_IsListedOnceUnderItsNewName_AfterTheNextSyncs()
    {
        var collectionId = SyncedCollectionWithABook("Favourites");
        _container.Resolve<Ralmetra.Mobile.Domain.Collections.ICollectionService>().RenameCollection(collectionId, "Read later");

        Sync();
        Sync();

        AssertTheOnlyCollection("Read later");
    }

    /// <summary>One renamed on another install (as the app sends it: its old name, the new one) is too.</summary>
    [Test]
    public void CollectionRenamedOnAnotherInstall_IsListedOnceUnderItsNewName_AfterTheNextSyncs()
    {
        SyncedCollectionWithABook("Favourites");
        var renamed = new ShelfSyncItem("Favourites") { NewName = "Read later", ModificationTimestamp = 1000 };
        renamed.addItem(ServerBookIds[0], StoredBook(ServerBookIds[0]).Version);
        AnotherInstall(_server.Port).Export(new List<AbstractSyncItem> { renamed });

        Sync();
        Sync();

        AssertTheOnlyCollection("Read later");
    }

    /// <summary>
    /// A book taken out of a collection (changed since the last sync) while the shelves' sync list
    /// is being asked for is gone from it on the other install after the next sync.
    /// </summary>
    [Test]
    public void BookTakenOutOfACollection_WhileTheSyncListIsAskedFor_IsGoneFromItAfterTheNextSync()
    {
        var collections = _container.Resolve<Ralmetra.Mobile.Domain.Collections.ICollectionService>();
        var collectionId = SyncedCollectionWithABook("Favourites");
        System.Threading.Thread.Sleep(500);
        collections.AddPublicationToCollection(collectionId, StoredBook(ServerBookIds[1]).LocalId);
        var first = StoredBook(ServerBookIds[0]).LocalId;
        var connection = new Mock<CoreWrapper>("127.0.0.1", _server.Port, "/svc/sync/core.aspx") { CallBase = true };
        connection.Setup(c => c.GetSyncList(It.IsAny<SyncItemId[]>(), CustomSyncType.Shelf))
            .Callback(() => Task.Run(() => collections.RemovePublicationFromCollection(collectionId, first)).Wait()).CallBase();
        _container.RegisterConstant(Mock.Of<IConnectionFactory>(f => f.CreateCore() == connection.As<IExtendedCoreConnection>().Object));

        Sync();
        Sync();

        var other = AnotherInstall(_server.Port);
        var import = new Ralmetra.Core.Comm.Packets.Requests.ImportRequest();
        import.AddRange(other.GetSyncList(Array.Empty<SyncItemId>(), CustomSyncType.Shelf).ImportItems.Select(id => new ShelfSyncItem(id).UniqueName).ToList(), CustomSyncType.Shelf);
        CollectionAssert.AreEqual(new[] { ServerBookIds[1] }, other.Import(import).OfType<ShelfSyncItem>().Single().Items.Select(i => i.Id));
    }

    /// <summary>A new collection with a book, kept through the sync that sends it and the next.</summary>
    private Guid SyncedCollectionWithABook(string name)
    {
        var collections = _container.Resolve<Ralmetra.Mobile.Domain.Collections.ICollectionService>();
        var collectionId = collections.CreateCollection(name);
        collections.AddPublicationToCollection(collectionId, StoredBook(ServerBookIds[0]).LocalId);
        Sync();
        Sync();
        return collectionId;
    }

    private void AssertTheOnlyCollection(string name)
    {
        var shelf = _realmFactory.UseRepository((IShelfRepository shelves) => shelves.GetAllShelves().ToList()).Single();
        Assert.AreEqual(name, shelf.Name);
        CollectionAssert.AreEqual(new[] { ServerBookIds[0] }, shelf.Publications.Select(p => p.RemoteId));
    }

    /// <summary>A bookmark named "here" at position 5 of the stored book, made on this install.</summary>
    private void AddBookmarkHere(Guid localId) =>
        _realmFactory.WithRealm(realm => _realmFactory.UseRepository<ITextFragmentWriteRepository>(realm, fragments =>
            fragments.AddBookmark(_realmFactory.UseRepository<IPublicationRepository, IPublication>(realm, r => r.GetPublicationById(localId).ValueOrFailure()), 5, "here")));

    /// <summary>The same account signed in on another device, through the core protocol.</summary>
    internal static CoreWrapper AnotherInstall(int port)
    {
        var core = new CoreWrapper("127.0.0.1", port, "/svc/sync/core.aspx");
        byte[] login = Encoding.UTF8.GetBytes("jan"), password = Encoding.UTF8.GetBytes("secret");
        core.Login(login, password, core.ActivateDevice(login, password, Encoding.UTF8.GetBytes("tablet")).DeviceId, "1", 0, 0);
        return core;
    }

    /// <summary>
    /// A book's text fragments' sync sends its new bookmark and brings the bookmark and quote
    /// another install made in it; that install is then offered the bookmark made here.
    /// </summary>
    [Test]
    public void BookmarksAndQuotes_ReachTheOtherInstall_BothWays()
    {
        var book = StoredBook(ServerBookIds[0]);
        AddBookmarkHere(book.LocalId);
        var other = AnotherInstall(_server.Port);
        other.Export(new List<AbstractSyncItem>
        {
            new BookmarkSyncItem(Guid.NewGuid().ToString()) { BookId = book.RemoteId, BookVersion = book.Version, PositionInText = 10, BookmarkName = "there", ModificationTimestamp = 1 },
            new QuoteSyncItem(Guid.NewGuid().ToString()) { BookId = book.RemoteId, BookVersion = book.Version, PositionInText = 20, Text = "a quote", ModificationTimestamp = 1 },
        });

        Sync(SyncRequest.SyncTextFragmentsRequest(book.LocalId, Guid.NewGuid()));

        book = StoredBook(ServerBookIds[0]);
        CollectionAssert.AreEquivalent(new[] { "here", "there" }, book.Bookmarks.Select(b => b.Name.ValueOrFailure()));
        Assert.AreEqual("a quote", ((IEbook)book).Quotes.Single().Content.ValueOrFailure());
        var offered = other.GetSyncList(new[] { new BookSync(book.RemoteId).SynchronizationId }, CustomSyncType.TextFragments);
        var here = book.Bookmarks.Single(b => b.Name.ValueOrFailure() == "here").RemoteId.ToString();
        CollectionAssert.Contains(offered.GetEncodedImportBookmarks().Select(id => new BookmarkSyncItem(id).UniqueName), here);
    }

    /// <summary>A bookmark removed on another install, which names no book, is gone here after the book's next sync.</summary>
    [Test]
    public void BookmarkRemovedOnAnotherInstall_IsGoneHere_AfterTheBooksNextSync()
    {
        var book = StoredBook(ServerBookIds[0]);
        var other = AnotherInstall(_server.Port);
        var id = Guid.NewGuid().ToString();
        other.Export(new List<AbstractSyncItem> { new BookmarkSyncItem(id) { BookId = book.RemoteId, BookVersion = book.Version, PositionInText = 10, BookmarkName = "there", ModificationTimestamp = 1 } });
        Sync(SyncRequest.SyncTextFragmentsRequest(book.LocalId, Guid.NewGuid()));
        Assert.AreEqual(1, StoredBook(ServerBookIds[0]).Bookmarks.Count());

        other.Export(new List<AbstractSyncItem> { new BookmarkSyncItem(id) { Removed = true, ModificationTimestamp = 20 } });
        Sync(SyncRequest.SyncTextFragmentsRequest(book.LocalId, Guid.NewGuid()));

        CollectionAssert.IsEmpty(StoredBook(ServerBookIds[0]).Bookmarks);
    }

    /// <summary>
    /// A bookmark removed from the reader's contents list, then another book opened here before the removal's
    /// queued sync runs (the other book's sync first), is offered removed to another install after that sync.
    /// </summary>
    [Test]
    public void BookmarkRemovedFromTheReadersContents_ThenAnotherBookOpened_IsGoneOnTheOtherInstall()
    {
        var book = StoredBook(ServerBookIds[0]);
        AddBookmarkHere(book.LocalId);
        Sync(SyncRequest.SyncTextFragmentsRequest(book.LocalId, Guid.NewGuid()));
        var queued = _container.Resolve<ISyncRequestService>().SyncRequestedStream
            .FirstAsync(r => r.LocalId.Contains(book.LocalId)).Timeout(TimeSpan.FromSeconds(20)).ToTask();
        using var bookmarks = _container.Resolve<Ralmetra.Viewer.Toc.IBookmarkListViewModel, Guid>(book.LocalId);
        bookmarks.Init();

        bookmarks.RemoveTextFragmentCommand.Execute(bookmarks.Items.Single());
        Sync(SyncRequest.SyncTextFragmentsRequest(StoredBook(ServerBookIds[1]).LocalId, Guid.NewGuid()));
        Sync(queued.Result);

        Assert.IsTrue(OfferedBookmarks(AnotherInstall(_server.Port), book.RemoteId).Single().Removed);
    }

    /// <summary>The bookmarks that the book's text fragment sync list offers the install, as it imports them.</summary>
    internal static BookmarkSyncItem[] OfferedBookmarks(CoreWrapper install, long bookId)
    {
        var import = new Ralmetra.Core.Comm.Packets.Requests.ImportRequest();
        foreach (var id in install.GetSyncList(new[] { new BookSync(bookId).SynchronizationId }, CustomSyncType.TextFragments).GetEncodedImportBookmarks())
        {
            import.add(new BookmarkSyncItem(id).UniqueName, CustomSyncType.Bookmark);
        }

        return install.Import(import).OfType<BookmarkSyncItem>().ToArray();
    }

    [Test]
    public void EmptyCollectionName_IsRefusedWithItsMessage_AndNoCollectionIsCreated()
    {
        var nameModel = _container.Resolve<ICollectionNameEditModel>();
        var closed = false;
        using var results = nameModel.ResultStream.Subscribe(_ => closed = true);

        nameModel.CollectionName = string.Empty;
        nameModel.ValidateInputCommand.Execute(null);

        Assert.IsTrue(nameModel.HasCollectionNameError);
        Assert.AreEqual(StringResources.BookshelvesEnterCollectionName, nameModel.CollectionNameErrorText);
        Assert.IsFalse(closed);
        Assert.IsFalse(_realmFactory.UseRepository((IShelfRepository shelves) => shelves.GetAllVisibleShelves().Any()));
    }

    /// <summary>
    /// Through the title's rating sub-menu (its sharing sub-menu is a mock: no class yet).
    /// </summary>
    [Test]
    public void Rating_SavedInTheRatingSubMenu_IsSentWithTheNextSync()
    {
        _container.RegisterType(() => Mock.Of<ISharingViewModel>(s => s.Kind == PublicationSubMenuKind.Share));
        var model = OpenBookshelf().Publications.First();
        bool RatingOnServer() => _server.State.SyncItems.Any(item => item.Kind == CustomSyncType.Rating.ToString());
        Assert.IsFalse(RatingOnServer());

        var rating = _container.Resolve<ISubMenuFlowController>()
            .CreateSubMenus(PublicationSubMenuKind.Rate, model, Ralmetra.Constants.Views.BookshelfView)
            .OfType<IRatingViewModel>().Single();
        rating.Rating = 4;
        rating.SaveCommand.Execute(null);
        Sync();

        Assert.IsTrue(RatingOnServer());
        Assert.AreEqual(Option.Some(4), StoredBook(model.PublicationRemoteId).Rating);
    }

    [Test]
    public void RemovingABook_TakesItOffTheShelf()
    {
        var bookshelf = OpenBookshelf();
        var removed = bookshelf.Publications.First();

        Assert.IsTrue(_container.Resolve<IPublicationRemoveWorkflow>().RemovePublication(removed.Publication.LocalId));
        bookshelf.OnResume();

        CollectionAssert.DoesNotContain(RemoteIds(bookshelf), removed.PublicationRemoteId);
        Assert.AreEqual(1, bookshelf.Publications.Count);
    }
}

/// <summary>
/// The shelf's own rules with their collaborators mocked.
/// </summary>
public class BookshelfRulesTests
{
    [TestCase("Favourites", true)]
    [TestCase("a name longer than thirty characters", false)]
    public void CollectionName_ThatExistsOrIsTooLong_IsRefusedWithItsMessage(string name, bool exists)
    {
        var realmFactory = new Mock<IRealmFactory>();
        realmFactory.Setup(f => f.UseRepository(It.IsAny<Func<IShelfRepository, bool>>())).Returns(exists);
        var container = new Ralmetra.Mobile.IoC.DryIoc.DryIocAdapter();
        container.RegisterConstant(realmFactory.Object);
        var model = new Ralmetra.Shelf.Collection.CollectionNameEditModel(container);

        model.CollectionName = name;
        model.ValidateInputCommand.Execute(null);

        Assert.AreEqual(exists
            ? StringResources.BookshelvesCollectionWithSuchNameAlreadyExists
            : string.Format(StringResources.BookshelvesCollectionNameLimitReached, 30), model.CollectionNameErrorText);
    }

    [TestCase(ShelfFilterKind.Read | ShelfFilterKind.Unread, new ShelfFilterKind[0])]
    [TestCase(ShelfFilterKind.Unread | ShelfFilterKind.OnlyDownloaded,
        new[] { ShelfFilterKind.Unread, ShelfFilterKind.OnlyDownloaded })]
    public void FilterChips_StandForTheFiltersThatNarrowTheShelf_ThenTheResetChip(ShelfFilterKind active, ShelfFilterKind[] narrowing)
    {
        var container = new Ralmetra.Mobile.IoC.DryIoc.DryIocAdapter();
        container.RegisterConstant(new Mock<ISettingsWriter>().Object);
        container.RegisterType<IFilterChipModel, FilterChipModel>();
        IoCContainer.ConfigureContainer(container);

        var chips = new FiltersChipModelFactory().BuildChipModels(active).ToList();

        var expected = narrowing.Select(kind => Option.Some(kind)).ToList();
        if (expected.Any())
        {
            expected.Add(Option.None<ShelfFilterKind>());
        }

        CollectionAssert.AreEqual(expected, chips.Select(chip => chip.FilterKind));
    }

    [Test]
    public void SubMenuFlow_WithoutARalmetraSignIn_OffersNoReview_AndClosesAfterItsLastSubMenu()
    {
        var container = new Ralmetra.Mobile.IoC.DryIoc.DryIocAdapter();
        container.RegisterConstant(Mock.Of<ISettingsReader>());
        container.RegisterConstant(Mock.Of<Mobile.Sync.IConnectivity>(c => c.IsConnected));
        container.RegisterConstant(Mock.Of<IRatingViewModel>());
        container.RegisterConstant(Mock.Of<ISharingViewModel>());
        var flow = new SubMenuFlowController(container);
        var closed = false;
        using var closeRequests = EventsHub.EventsStream<Ralmetra.Events.Options.PublicationOptionEvents.PublicationOptionsCloseRequest>()
            .Subscribe(_ => closed = true);

        flow.CreateSubMenus(PublicationSubMenuKind.Rate, Mock.Of<Ralmetra.Shelf.Publication.IPublicationModel>(), string.Empty).ToList();
        flow.NextSubMenu(PublicationSubMenuKind.Share);

        Assert.AreEqual(PublicationSubMenuKind.Share, flow.HasNextSubMenu(PublicationSubMenuKind.Rate).ValueOrFailure());
        Assert.IsTrue(closed);
    }
}

using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using Microsoft.Maui.Controls;
using Optional;
using Prism;
using Prism.Ioc;
using Ralmetra.Browser;
using Ralmetra.Core.Api3.Search;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dialogs;
using Ralmetra.Events.Store;
using Ralmetra.Main;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Platform;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Mobile.UI;
using Ralmetra.Search;
using Ralmetra.Search.Items;
using Ralmetra.Store;
using Ralmetra.Tests.Parts.Books;
using Ralmetra.ViewModels.OnBoarding;
using Realms;
using StubBilling;
using StubServer;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The search tab and the store of the app started as the Android head starts it, against the book
/// service stand-in (search) and the billing stand-in (store).
/// </summary>
public class StoreSearchTests
{
    private string _root;
    private BookServer _server;
    private Mock<ISearchClientFactory> _searchClients;
    private Mock<IMainScreenTabsController> _tabs;
    private BillingStoreService _billing;
    private Mock<IBrowserActionViewModel> _browser;
    private Mock<IDialogService> _dialogs;

    /// <summary>
    /// The Android head of the app start tests with the search client at the stand-in server and a
    /// signed-out user manager (no operation going on, no sign-in coming); StorePagesTests' head too.
    /// </summary>
    internal class SearchHead : AppStartTests.AndroidHead
    {
        private readonly ISearchClientFactory _searchClients;

        public SearchHead(ISearchClientFactory searchClients) => _searchClients = searchClients;

        public override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            base.RegisterTypes(containerRegistry);
            IoCContainer.Instance.RegisterConstant(Mock.Of<IUserManager>(u => u.OperationInProgress == Observable.Return(false)
                && u.LoginResultStream == Observable.Never<Option<SignInData, SingInError>>()));
            IoCContainer.Instance.RegisterConstant(_searchClients);
        }
    }

    /// <summary>The search head with the billing stand-in as the store service.</summary>
    private class AndroidHead : SearchHead
    {
        private readonly StoreSearchTests _test;

        public AndroidHead(StoreSearchTests test) : base(test._searchClients.Object) => _test = test;

        public override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            base.RegisterTypes(containerRegistry);
            var container = IoCContainer.Instance;
            container.RegisterConstant(_test._tabs.Object);
            container.RegisterConstant<IStoreService>(_test._billing);
            container.RegisterConstant(_test._browser.Object);
            container.RegisterConstant(_test._dialogs.Object);
        }
    }

    /// <summary>
    /// The book service stand-in over four books in a new folder, and the search clients at it: the
    /// app's own factory's, over HTTPS at the stored server address (counted by the mock around it).
    /// </summary>
    internal static (string Root, BookServer Server, Mock<ISearchClientFactory> SearchClients) StandIn(string folder)
    {
        var root = Directory.CreateTempSubdirectory(folder).FullName;
        for (int i = 1; i <= 4; i++)
        {
            File.WriteAllBytes(Path.Combine(root, $"book{i}.epub"), TestEpub.Create().ToArray());
        }

        var server = new BookServer(LocalHttpServer.FreePort(), root, "jan", "secret");
        var searchClients = new Mock<ISearchClientFactory>();
        searchClients.Setup(f => f.CreateSearchClient()).Returns(() => new SearchClientFactory(IoCContainer.Instance.Resolve<ISettingsReader>()).CreateSearchClient());
        return (root, server, searchClients);
    }

    [SetUp]
    public void SetUp()
    {
        (_root, _server, _searchClients) = StandIn("store-search");
        _tabs = new Mock<IMainScreenTabsController>();
        _browser = new Mock<IBrowserActionViewModel>();
        _dialogs = new Mock<IDialogService>();
        _dialogs.Setup(d => d.ShowMessage(It.IsAny<IMessageDialogModel>())).Returns(Observable.Return(Ralmetra.Dialogs.Results.DialogResult.Negative));
        _billing = new BillingStoreService(new[]
        {
            new StorePackage("monthly", "Subscription", "9.99", string.Empty, true, Enumerable.Empty<StorePackageRowInfo>(), false)
        });

        AppStartTests.Start(_server, new AndroidHead(this)).NavigateToInitialPage();
    }

    [TearDown]
    public void TearDown() => AppStartTests.Stop(_server, _root);

    internal static T WaitFor<T>(Func<T> read, Func<T, bool> done)
    {
        var until = DateTime.UtcNow.AddSeconds(60);
        var value = read();
        while (!done(value) && DateTime.UtcNow < until)
        {
            Thread.Sleep(20);
            value = read();
        }

        return value;
    }

    [Test]
    public void Search_AWordOfABooksTitle_ListsTheBook_AndItsDetailsOpen()
    {
        var tab = IoCContainer.Instance.Resolve<ISearchTabViewModel>();

        tab.Search.SearchText = "book";

        var items = WaitFor(() => tab.Search.Items.ToList(), x => x.Count > 0);
        Assert.That(items.OfType<ISearchResultRemoteBookItem>().Select(b => b.Title), Is.EqualTo(new[] { "Test Book", "Test Book", "Test Book" }));
        tab.Search.SearchItemTappedCommand.Execute(items.OfType<ISearchResultSeeMoreRemoteItem>().Single());
        Assert.IsTrue(tab.ShowSearchDetailsView);
        var details = WaitFor(() => tab.SearchDetails.Items.OfType<ISearchResultRemoteBookItem>().ToList(), x => x.Count > 0);
        Assert.AreEqual(4, details.Count);
        ((SearchDetailsViewModel)tab.SearchDetails).SearchItemTappedCommand.Execute(details[0]);
        _tabs.Verify(t => t.RequestCatalogueTab(details[0].BookItem.CatalogueUrl, MainScreenTab.Search));
    }

    [Test]
    public void Search_AWordNoBookHas_SaysNothingMatches()
    {
        var search = IoCContainer.Instance.Resolve<ISearchTabViewModel>().Search;

        search.SearchText = "lighthouse";

        Assert.IsTrue(WaitFor(() => search.NoSearchResult, shown => shown));
        Assert.IsEmpty(search.Items);
        _searchClients.Verify(f => f.CreateSearchClient());
    }

    [Test]
    public void Search_ABlankPhrase_IsNotSearched()
    {
        var search = IoCContainer.Instance.Resolve<ISearchTabViewModel>().Search;

        search.SearchText = "   ";

        Assert.IsFalse(search.HasValidSearchText);
        Assert.IsFalse(search.IsSearching);
        Assert.IsEmpty(search.Items);
        _searchClients.Verify(f => f.CreateSearchClient(), Times.Never);
    }

    [Test]
    public void Store_ShowsThePriceList_AndBuyingAnswersUnpaid()
    {
        var started = false;
        using var subscription = EventsHub.EventsStream<StoreEvents.SubscriptionStarted>().Subscribe(_ => started = true);
        var store = (StoreViewModel)IoCContainer.Instance.Resolve<IStoreViewModel>();

        store.LoadPackages(false);
        var package = store.Package.ValueOr((StorePackage)null);
        store.BuyPackageCommand.Execute(package);

        Assert.AreEqual("Subscription", package?.Title);
        Assert.IsFalse(started);
        Assert.IsFalse(store.TransactionInProgress);
    }

    [Test]
    public void ForceLoginStore_SignedOut_DoesNotStartThePurchase()
    {
        var transactions = 0;
        using var subscription = EventsHub.EventsStream<StoreEvents.TransactionProcessing>().Subscribe(_ => transactions++);
        using var store = new ForceLoginStoreViewModel(IoCContainer.Instance);

        store.LoadPackages(false);
        store.BuyPackageCommand.Execute(null);

        Assert.IsTrue(store.Package.HasValue);
        Assert.AreEqual(0, transactions);
        _dialogs.Verify(d => d.ShowMessage(It.IsAny<IMessageDialogModel>()));
    }

    [Test]
    public void StorePage_ShowsTheRegulationsOverTheStore_AndBackClosesThemFirst()
    {
        using var page = IoCContainer.Instance.Resolve<IMainStoreViewModel>();

        page.StoreViewModel.OpenRegulationsCommand.Execute(null);
        Assert.IsTrue(page.AreRegulationsShown);
        _browser.Verify(b => b.OnNavigatedTo(It.Is<Prism.Navigation.INavigationParameters>(p => Equals(p["BrowserAction"], BrowserAction.Regulations))));
        page.GoBackCommand.Execute(null);

        Assert.IsFalse(page.AreRegulationsShown);
        _browser.Verify(b => b.Clear());
    }
}

using System.Reactive.Linq;
using Optional;
using Prism.Ioc;
using Prism.Navigation;
using Ralmetra.Browser;
using Ralmetra.Catalogue;
using Ralmetra.Controls;
using Ralmetra.Core.Comm;
using Ralmetra.Events;
using Ralmetra.MainMenu.Subscription;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Platform;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.PriceList;
using Ralmetra.SignIn;
using Ralmetra.Store;
using StubServer;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The catalogue tab, the web price list and the subscription page of the app started as the Android head starts it,
/// a user signed in: the catalogue pages open through the catalogue's sign-in with the account's
/// data, and what their scripts send is handled.
/// </summary>
public class CatalogueTests
{
    private string _root;
    private BookServer _server;
    private Mock<IStoreNavigationService> _store;
    private readonly List<SyncRequest> _syncRequests = new();
    private IDisposable _syncRequested;

    private class AndroidHead : AppStartTests.AndroidHead
    {
        private readonly CatalogueTests _test;

        public AndroidHead(CatalogueTests test) => _test = test;

        public override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            base.RegisterTypes(containerRegistry);
            var container = IoCContainer.Instance;
            container.RegisterConstant(Mock.Of<IPlatformInfo>(p => p.IsDroid && p.IsGooglePlayDistribution && p.PlatformVersion == "Android 14+"));
            container.RegisterConstant(Mock.Of<ITelephonyManager>(t => t.GetNormalizedSimOperator() == "26002".Some()));
            container.RegisterConstant(_test._store.Object);
            container.RegisterConstant(Mock.Of<IUserManager>(u => u.LoginResultStream == Observable.Never<Option<SignInData, SingInError>>()));
        }
    }

    [SetUp]
    public void SetUp()
    {
        _root = Directory.CreateTempSubdirectory("price-list").FullName;
        _server = new BookServer(LocalHttpServer.FreePort(), _root, "jan", "secret");
        _store = new Mock<IStoreNavigationService>();
        AppStartTests.Start(_server, new AndroidHead(this));
        // The app's sync handler hands its syncs to the sync request service.
        _syncRequests.Clear();
        _syncRequested = IoCContainer.Instance.Resolve<ISyncRequestService>().SyncRequestedStream.Subscribe(_syncRequests.Add);
        IoCContainer.Instance.Resolve<IAppIniter>().PreInit().Wait();
        IoCContainer.Instance.Resolve<ISettingsWriter>().WriteSettings((IAppConfig config) =>
            config.SaveSignUpConfig("reader", "secret", 7, Domain.PLAY, Option.None<string>()));
    }

    [TearDown]
    public void TearDown()
    {
        _syncRequested.Dispose();
        AppStartTests.Stop(_server, _root);
    }

    /// <summary>The catalogue's host, as the resolver (here its fallback: the server stand-in) names it.</summary>
    private static string CatalogueAddress =>
        IoCContainer.Instance.Resolve<ISettingsReader>().GetSettings((IAppConfig config) => config.BaseAddress);

    [Test]
    public void PriceList_OpensTheCataloguesSignIn_WithTheAccount_RedirectingToThePriceList()
    {
        var priceList = IoCContainer.Instance.Resolve<IPriceListViewModel>();

        ((PriceListViewModel)priceList).OnNavigatedTo(new NavigationParameters { { StoreNavigationService.SourceViewParameter, "MainMenuView" } });

        Assert.AreEqual($"https://{CatalogueAddress}/login?appMode=true&os=Android+14%2B&sim=26002&theme=light&v=4", priceList.UrlSource.Url);
        Assert.AreEqual("reader", priceList.UrlSource.Data["UserName"]);
        Assert.AreEqual("true", priceList.UrlSource.Data[CataloguePostDataProvider.RedirectToPriceListKey]);
    }

    [Test]
    public void PriceList_PageAsksForThePayment_TheStoreTakesThePurchase_AndInjectsTheProxyOnlyIntoCataloguePages()
    {
        var priceList = IoCContainer.Instance.Resolve<IPriceListViewModel>();
        var scripts = new List<string>();
        using var evals = priceList.JavaScriptProxy.EvalStream.Subscribe(scripts.Add);

        priceList.WebNavigatedCommand.Execute("https://payments.example/?from=" + CatalogueAddress);
        priceList.WebNavigatedCommand.Execute($"https://{CatalogueAddress}/cennik");
        priceList.JavaScriptMessageReceivedCommand.Execute("{\"type\":\"APPPROXY:PROXY_UPDATED_HEADER\",\"data\":{\"title\":\"Plans\"}}");
        priceList.JavaScriptMessageReceivedCommand.Execute("{\"type\":\"APPPROXY:OPEN_PAYMENT_PATH\",\"data\":{\"url\":\"/pay/1\",\"loginRequest\":false,\"title\":\"Pay\"}}");

        Assert.AreEqual(1, scripts.Count);
        StringAssert.Contains(CatalogueJavaScriptProxy.BridgeName, scripts[0]);
        Assert.AreEqual("Plans", priceList.Title);
        _store.Verify(s => s.TryOpenStoreView(Constants.Views.PriceListView));
    }

    [Test]
    public void Subscription_OpensTheSubscriptionPageSignedIn_AndSyncsWhenABrowserCloses()
    {
        var subscription = IoCContainer.Instance.Resolve<SubscriptionViewModel>();

        subscription.OnNavigatedTo(new NavigationParameters());
        UiEvents.BrowserClosed.Publish(BrowserAction.ViewExternalUrl);

        var source = (UrlHybridWebViewSource)subscription.Source;
        StringAssert.StartsWith($"https://{CatalogueAddress}/login?appMode=true&os=Android+14%2B&redirect=%2Fcatalogue%3FappMode%3Dtrue", source.Url);
        Assert.AreEqual("secret", source.Data["Password"]);
        Assert.AreEqual(1, _syncRequests.Count(r => r.SyncType == SyncType.All));
    }

    [Test]
    public void Browser_TheProxyIsInjectedOnTheSubscriptionPage_UntilThePageRegistersIt_AndAnUnknownMessageChangesNothing()
    {
        var browser = IoCContainer.Instance.Resolve<IBrowserActionViewModel>();
        browser.OnNavigatedTo(new NavigationParameters { { BrowserActionViewModel.BrowserActionNav, BrowserAction.Subscription } });

        browser.NavigatedCommand.Execute(null);
        Assert.IsTrue(browser.IsInjectingAppProxy);
        browser.JavaScriptMessageReceivedCommand.Execute("{\"type\":\"APPPROXY:UNKNOWN\"}");
        browser.JavaScriptMessageReceivedCommand.Execute("not json");
        Assert.IsTrue(browser.IsInjectingAppProxy);
        browser.JavaScriptMessageReceivedCommand.Execute("{\"type\":\"APPPROXY:APP_PROXY_REGISTERED\",\"data\":{\"url\":\"/x\"}}");

        Assert.IsFalse(browser.IsInjectingAppProxy);
    }

    [Test]
    public void Catalogue_OpensSignedIn_ThenTheAskedPage_AndBackReturnsOverThePagesVisited()
    {
        var catalogue = IoCContainer.Instance.Resolve<ICatalogueViewModel>();
        Assert.AreEqual("true", catalogue.UrlSource.Data[CataloguePostDataProvider.RedirectToCatalogueKey]);

        ((CatalogueViewModel)catalogue).OnNavigatedTo(new NavigationParameters { { Constants.NavigationParams.CatalogueUrl, "/ebook,b7.html" } });
        Assert.AreEqual($"https://{CatalogueAddress}/ebook,b7.html?appMode=true&theme=light", catalogue.UrlSource.Url);
        catalogue.WebNavigatedCommand.Execute($"https://{CatalogueAddress}/catalogue");
        catalogue.WebNavigatedCommand.Execute(catalogue.UrlSource.Url);

        Assert.IsTrue(catalogue.IsInjectingAppProxy);
        Assert.IsTrue(catalogue.OnBackButtonPressed());
        Assert.AreEqual($"https://{CatalogueAddress}/catalogue?appMode=true&theme=light", catalogue.UrlSource.Url);
        catalogue.WebNavigatedCommand.Execute(catalogue.UrlSource.Url);
        Assert.IsFalse(catalogue.OnBackButtonPressed());
    }

    [Test]
    public void Catalogue_PageScript_NamesItsSearchInfo_AndAsksForThePriceList()
    {
        var catalogue = IoCContainer.Instance.Resolve<ICatalogueViewModel>();

        catalogue.JavaScriptMessageReceivedCommand.Execute("{\"type\":\"APPPROXY:APP_PROXY_REGISTERED\",\"data\":{\"url\":\"/\",\"searchInfo\":{\"enabled\":true,\"text\":\"Search tips\"}}}");
        catalogue.JavaScriptMessageReceivedCommand.Execute("{\"type\":\"APPPROXY:OPEN_PAYMENT_PATH\",\"data\":{\"url\":\"/cennik\"}}");

        Assert.IsTrue(catalogue.CanShowInfo);
        Assert.IsFalse(catalogue.IsInjectingAppProxy);
        _store.Verify(s => s.OpenPriceList(Constants.Views.CatalogueView));
    }

    [Test]
    public void OperatorLogin_OpensTheOperatorsSignInPage_AndSyncsWhenThePageSaysTheSubscriptionChanged()
    {
        var login = IoCContainer.Instance.Resolve<IOperatorLoginViewModel>();
        var scripts = new List<string>();
        using var evals = login.JavaScriptProxy.EvalStream.Subscribe(scripts.Add);

        ((OperatorLoginViewModel)login).OnNavigatedTo(new NavigationParameters { { nameof(SignInOption), SignInOption.Play } });
        login.WebNavigatedCommand.Execute(login.UrlSource.Url);
        login.JavaScriptMessageReceivedCommand.Execute("{\"type\":\"APPPROXY:UNLIMITED_SUBSCRIPTION_CHANGED\"}");

        Assert.AreEqual($"https://{CatalogueAddress}/play/login/?appMode=true", login.UrlSource.Url);
        Assert.AreEqual(1, scripts.Count);
        Assert.AreEqual(1, _syncRequests.Count(r => r.SyncType == SyncType.All));
    }
}

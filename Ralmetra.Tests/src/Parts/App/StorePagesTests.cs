using System.Reactive.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Optional;
using Prism.Ioc;
using Ralmetra.Browser;
using Ralmetra.Catalogue;
using Ralmetra.Controls;
using Ralmetra.Core.Api3.Search.Client;
using Ralmetra.Core.Comm;
using Ralmetra.Main;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Platform;
using Ralmetra.Mobile.Sync;
using Ralmetra.PriceList;
using Ralmetra.Search;
using Ralmetra.Search.Items;
using Ralmetra.Store;
using Ralmetra.Sync;
using StubServer;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The pages of the catalogue, the store and the search of the app started as the Android head
/// starts it, a user signed in, against the book service stand-in: what the app shows, reached as
/// the app's own code reaches it.
/// </summary>
public class StorePagesTests
{
    private string _root;
    private BookServer _server;
    private Ralmetra.App _app;
    private Mock<ISearchClientFactory> _searchClients;

    /// <summary>
    /// StoreSearchTests' search head with its store navigation (the app distributed outside the
    /// store) and the sync the web pages ask for.
    /// </summary>
    private class AndroidHead : StoreSearchTests.SearchHead
    {
        public AndroidHead(StorePagesTests test) : base(test._searchClients.Object)
        {
        }

        public override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            base.RegisterTypes(containerRegistry);
            var container = IoCContainer.Instance;
            container.RegisterConstant(Mock.Of<IPlatformInfo>(p => p.IsDroid && p.PlatformVersion == "Android 14+"));
            container.RegisterType<IStoreNavigationService>(() => new Droid.Native.Store.DroidStoreNavigationService(
                container.Resolve<Navigation.IAppNavigationService>(), container.Resolve<Ralmetra.Dialogs.IDialogService>()));
            container.RegisterConstant(Mock.Of<ISyncHandler>());
        }
    }

    [SetUp]
    public void SetUp()
    {
        (_root, _server, _searchClients) = StoreSearchTests.StandIn("store-pages");
        _app = AppStartTests.Start(_server, new AndroidHead(this));
        IoCContainer.Instance.Resolve<IAppIniter>().PreInit().Wait();
        IoCContainer.Instance.Resolve<ISettingsWriter>().WriteSettings((IAppConfig config) =>
            config.SaveSignUpConfig("reader", "secret", 7, Domain.PLAY, Option.None<string>()));
        _app.NavigateToInitialPage();
    }

    [TearDown]
    public void TearDown() => AppStartTests.Stop(_server, _root);

    private Page Shown => _app.GetWindow(_app).Page is NavigationPage nav
        ? nav.Navigation.ModalStack.LastOrDefault() ?? nav.CurrentPage
        : null;

    private static string Message(string type, string data) => $"{{\"type\":\"{type}\",\"data\":{data}}}";

    [Test]
    public void CatalogueTab_IsItsXamlPageOnTheSignIn_ThePagesMessagesReachItsViewModel_AndAFailedPageShowsTheError()
    {
        var main = (MainView)Shown;
        main.CurrentPage = main.Children[(int)MainScreenTab.Catalogue];
        var tab = (CatalogueView)main.CurrentView.ValueOr(() => null);
        var webView = tab.FindByName<CatalogueWebView>("WebView");
        var catalogue = (ICatalogueViewModel)tab.BindingContext;

        var message = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null,
            CatalogueWebView.BridgeMessageUrl + Uri.EscapeDataString(Message("APPPROXY:PROXY_UPDATED_HEADER", "{\"title\":\"Nowości\"}")));
        ((IWebViewController)webView).SendNavigating(message);
        ((IWebViewController)webView).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, null, "https://offline.example/", WebNavigationResult.Failure));

        Assert.AreSame(catalogue.UrlSource, webView.Source);
        Assert.IsTrue(message.Cancel);
        Assert.AreEqual("Nowości", catalogue.Title);
        Assert.IsTrue(catalogue.IsFatalError);
        Assert.IsTrue(tab.FindByName<VisualElement>("ErrorLayout").IsVisible);
    }

    [Test]
    public void PriceList_AskedByTheCataloguePage_LandsOnItsPage_AndItsPaymentOnTheBrowserPage()
    {
        var main = (MainView)Shown;
        var catalogue = (ICatalogueViewModel)((ContentPage)main.Children[(int)MainScreenTab.Catalogue]).Content.BindingContext;

        catalogue.JavaScriptMessageReceivedCommand.Execute(Message("APPPROXY:OPEN_PAYMENT_PATH", "{\"url\":\"/cennik\"}"));
        var priceList = StoreSearchTests.WaitFor(() => Shown, page => page is PriceListView) as PriceListView;
        Assert.IsNotNull(priceList);
        Assert.AreEqual("true", ((IPriceListViewModel)priceList.BindingContext).UrlSource.Data[CataloguePostDataProvider.RedirectToPriceListKey]);
        Assert.AreSame(((IPriceListViewModel)priceList.BindingContext).UrlSource, priceList.WebView.Source);
        priceList.WebView.JavaScriptMessageReceivedCommand.Execute(Message("APPPROXY:OPEN_PAYMENT_PATH", "{\"url\":\"/pay/1\",\"title\":\"Pay\"}"));

        var browser = StoreSearchTests.WaitFor(() => Shown, page => page is BrowserView) as BrowserView;
        Assert.IsNotNull(browser);
        StringAssert.EndsWith("/pay/1?appMode=true", ((UrlHybridWebViewSource)browser.WebView.Source).Url);
        Assert.AreEqual("Pay", ((IBrowserActionViewModel)browser.BindingContext).Title);
    }

    [Test]
    public void SearchTab_APhraseTypedShowsItsRowsInTheSearchListsCells_AndTheSeeMoreRowOpensTheDetails()
    {
        var tab = (SearchTabView)IoCContainer.Instance.Resolve<View>(Constants.Views.SearchView);

        tab.PhraseEntry.Text = "book";
        StoreSearchTests.WaitFor(() => tab.ResultsList.ItemsSource?.Cast<ISearchItem>().Count(), x => x > 0);
        // The cells as the list makes them from its template selector, bound to their rows.
        var cells = ((ITemplatedItemsView<Cell>)tab.ResultsList).TemplatedItems.ToList();
        string Texts(Cell cell) => string.Join(" | ", ((ViewCell)cell).View.GetVisualTreeDescendants().OfType<Microsoft.Maui.Controls.Label>().Select(l => l.Text));
        Assert.AreEqual("Books", Texts(cells[0]));
        Assert.That(cells.OfType<Ralmetra.Search.Controls.RemoteBookViewCell>().Select(Texts), Is.EqualTo(Enumerable.Repeat("Test Book | Ann Author | Ebook", 3)));
        var seeMore = cells.Single(c => c.BindingContext is ISearchResultSeeMoreRemoteItem);
        Assert.AreEqual("See more (4)", Texts(seeMore));
        tab.ResultsList.NotifyRowTapped(cells.IndexOf(seeMore), seeMore);

        Assert.IsNull(tab.ResultsList.SelectedItem);
        Assert.IsTrue(tab.DetailsList.Parent is VisualElement { IsVisible: true });
        var details = StoreSearchTests.WaitFor(() => tab.DetailsList.ItemsSource.OfType<ISearchResultRemoteBookItem>().ToList(), x => x.Count > 0);
        Assert.AreEqual(4, details.Count);
    }
}

using Prism.Navigation;
using Ralmetra.Browser;
using Ralmetra.Controls;
using Ralmetra.Main;
using Ralmetra.Mobile.IoC;
using Ralmetra.Navigation;
using Ralmetra.SignIn;
using Ralmetra.Store;

namespace Ralmetra.Tests.Parts.App;

/// <summary>The app's web pages in the main activity: what their scripts post reaches the app's handlers.</summary>
public partial class AndroidHostTests
{
    [Test, Order(35)]
    public void CataloguePage_ItsScriptsMessages_SetTheTitle_OpenTheSignIn_AndThePriceList()
    {
        SignIn();
        var navigation = IoCContainer.Instance.Resolve<IAppNavigationService>();
        void OnTheCatalogueTab()
        {
            Do(() => navigation.ResetNavigationStack(Ralmetra.Constants.Views.MainView).Subscribe());
            var main = (MainView)_host.Screen.CurrentPage;
            Do(() => Control(i => i.Control == main.Children[(int)MainScreenTab.Catalogue]).Tap());
        }
        try
        {
            OnTheCatalogueTab();
            PostMessage("{\"type\":\"APPPROXY:PROXY_UPDATED_HEADER\",\"data\":{\"title\":\"Nowości\"}}");
            StringAssert.Contains("\n  Nowości\n", _host.Screen.Render());

            PostMessage("{\"type\":\"APPPROXY:PROXY_LOGIN_REQUEST\"}");
            Assert.IsInstanceOf<AppLoginView>(_host.Screen.CurrentPage, _host.Screen.Render());

            OnTheCatalogueTab();
            PostMessage("{\"type\":\"APPPROXY:OPEN_PAYMENT_PATH\"}");
            Assert.IsTrue(WaitFor(() => _host.Screen.CurrentPage is MainStoreView), _host.Screen.Render());
        }
        finally
        {
            // Back on the dashboard, as the earlier tests leave it.
            Do(() => navigation.ResetNavigationStack(Ralmetra.Constants.Views.MainView).Subscribe());
            if (_host.Screen.CurrentPage is MainView shown)
                Do(() => shown.CurrentPage = shown.Children[(int)MainScreenTab.Dashboard]);
            SignOut();
        }
    }

    [Test, Order(36)]
    public void BrowserPage_ItsScriptsOpenBrowser_ShowsTheAddressInThePhonesBrowser_UntilBack()
    {
        var page = _host.Screen.CurrentPage;
        Do(() => IoCContainer.Instance.Resolve<IAppNavigationService>().NavigateTo(Ralmetra.Constants.Views.BrowserViewBottom,
            new NavigationParameters { { BrowserActionViewModel.BrowserActionNav, BrowserAction.ForgetPassword } }).Subscribe());
        Assert.IsInstanceOf<BrowserView>(_host.Screen.CurrentPage, _host.Screen.Render());

        PostMessage("{\"type\":\"APPPROXY:OPEN_BROWSER\",\"data\":{\"url\":\"https://example.org/help\",\"external\":true}}");
        StringAssert.StartsWith("== example.org [browser]\n  https://example.org/help", _host.Screen.Render());

        Do(() => _host.Runtime.Back());
        Assert.IsInstanceOf<BrowserView>(_host.Screen.CurrentPage, _host.Screen.Render());
        Do(() => _host.Runtime.Back());
        Assert.AreSame(page, _host.Screen.CurrentPage, _host.Screen.Render());
    }

    [Test]
    public void FileHandlerWebView_ALinkToAnHtmlPage_LoadsInTheView()
    {
        var page = Do(() => Descendants(Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(new FileHandlerWebView(), _host.Runtime.Activity).View)
            .OfType<global::Android.Webkit.WebView>().Single());

        Do(() => page.FollowLink("https://example.org/regulamin.html"));

        Assert.AreEqual("https://example.org/regulamin.html", page.Url, _host.Screen.Render());
    }

    /// <summary>What the shown web page's script posts through its bridge, typed into the page's numbered line.</summary>
    private void PostMessage(string json)
    {
        var webPage = Control(i => i.Control is CatalogueWebView && i.Number > 0);
        StringAssert.StartsWith("(web page ", webPage.Text);
        Do(() => webPage.Type("HybridWebViewJavaScriptBridge.postMessage " + json));
    }
}

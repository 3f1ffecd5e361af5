using Microsoft.Maui.Controls;
using Ralmetra.Controls;
using Ralmetra.MainMenu.LegalInfo;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The legal information page, opened from the menu of the app set up as in MenuTests, a user signed in.
/// </summary>
public partial class MenuTests
{
    [Test]
    public void LegalInformationFromTheMenu_OpensOverIt_AndShowsTheRegulationsInTheWebView()
    {
        SignIn();
        _app.NavigateToInitialPage();
        var menu = ShowMenu();

        Click(menu, StringResources.LegalInformation);
        var page = _app.GetWindow(_app).Page.Navigation.ModalStack.LastOrDefault();
        Assert.IsInstanceOf<AppLegalInfoView>(page);
        var webView = Descendants(page).OfType<WebView>().Single();
        Assert.IsFalse(((View)webView.Parent).IsVisible);
        Click(page, StringResources.Regulations);

        Assert.IsTrue(((View)webView.Parent).IsVisible);
        Assert.AreEqual(StringResources.Regulations, page.Title);
        StringAssert.Contains("/regulations", ((UrlHybridWebViewSource)webView.Source).Url);
        Assert.IsFalse(Descendants(page).OfType<DeleteAccountView>().Single().IsVisible);
    }
}

using AndroidHost;
using Microsoft.Maui.Controls;
using Mopups.Services;
using Optional.Unsafe;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Platform;
using Ralmetra.ReaderSettings;
using Ralmetra.Viewer;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The reader as a user drives it on the host: the book's page in ViewerActivity's fragment, taps
/// on its web view, the menu's contents and settings panels, the page script's bridge.
/// </summary>
public partial class AndroidHostTests
{
    /// <summary>
    /// The reader is used signed in, as the app's user is: its position and quotes are synced.
    /// </summary>
    private Screen.Item OpenBook(string name, params (string title, string text)[] chapters)
    {
        if (!IoCContainer.Instance.Resolve<Mobile.Db.Settings.ISettingsReader>().GetSettings(config => config.IsUserLoggedIn))
            SignIn();
        var path = ReaderTests.WriteEpub(Directory.CreateDirectory(Path.Combine(_folder, name)).FullName, chapters);
        _host.Looper.Dispatch(() => _host.Open(AndroidRuntime.ViewIntent(path)));
        _host.Looper.RunPending(TimeSpan.FromSeconds(2));
        Assert.IsInstanceOf<ViewerView>(_host.Screen.CurrentPage, _host.Screen.Render());
        return Control(i => i.Control is WebView);
    }

    private string PageText() => Control(i => i.Control is WebView).Text;

    private static bool InContents(Element element) =>
        element != null && (element is Ralmetra.Viewer.Toc.ViewerTocView || InContents(element.Parent));

    /// <summary>Back until the reader is closed: a back may first put away the reader's onboarding hint.</summary>
    private void CloseReader()
    {
        for (var presses = 0; presses < 3 && _host.Runtime.Activity is Ralmetra.Droid.ViewerActivity; presses++)
            Do(() => _host.Runtime.Back());
    }

    [Test, Order(4)]
    public void Reader_ShowsTheBooksText_ItsRightTurnsThePage_AndItsContentsGoToAChapter_ThenBackReturnsToTheApp()
    {
        var main = _host.Runtime.Activity;
        var page = OpenBook("contents", ("Początek", "<p>Ala ma kota.</p>"), ("Środek", "<p>Kot ma psa.</p>"), ("Koniec", "<p>Pies ma Alę.</p>"));
        StringAssert.Contains("Ala ma kota.", page.Text);

        Do(() => page.Type("right"));
        StringAssert.Contains("Kot ma psa.", PageText());

        Do(() => Control(i => i.Control is WebView).Type("middle"));
        Do(() => Control(i => i.Text == "[TableOfContentButton]").Tap());
        Do(() => Control(i => i.Text.StartsWith("(Bookmarks", StringComparison.Ordinal)).Tap());
        Do(() => Control(i => i.Text == "[GoBackButton]" && InContents(i.Control)).Tap());
        StringAssert.DoesNotContain("(Bookmarks", _host.Screen.Render(), "the contents panel closes");
        Do(() => Control(i => i.Text == "[TableOfContentButton]").Tap());
        Do(() => Control(i => i.Text == "(Koniec)").Tap());
        StringAssert.Contains("Pies ma Alę.", PageText());

        CloseReader();
        Assert.AreSame(main, _host.Runtime.Activity, "the app's activity comes back, not a new one");
        Assert.IsNotNull(_host.Screen.CurrentPage, _host.Screen.Render());
    }

    [Test, Order(5)]
    public void Reader_SelectionThePageScriptPosts_OpensTheSelectionMenu_WhoseQuoteColoursShow_AndWhoseQuoteIsListedInTheContents()
    {
        var page = OpenBook("selection", ("Początek", "<p>Ala ma kota.</p>"));
        var html = ((IViewerViewModel)_host.Screen.CurrentPage.BindingContext).CurrentChapter.ValueOrFailure().SourceChapter.GetRawContent();
        var fp = System.Text.Encoding.UTF8.GetByteCount(html[..html.IndexOf("Ala", StringComparison.Ordinal)]);

        Do(() => page.Type("HybridWebViewJavaScriptBridge.postMessage {\"selection\":true,\"selectionText\":\"Ala ma kota.\",\"selectionFp\":" + fp + ",\"startX\":20,\"startY\":100,\"endX\":120,\"endY\":120}"));
        Do(() => Control(i => i.Text == "(tap QuoteToggleButton)").Tap());
        Do(() => Control(i => i.Text == "[ShowQuoteColorsButton]").Tap());
        StringAssert.Contains("GreenQuoteButton", _host.Screen.Render(), "the quote colours show");
        Do(() => Control(i => i.Control is WebView).Type("middle"));
        Do(() => Control(i => i.Text == "[TableOfContentButton]").Tap());
        Do(() => Control(i => i.Text.StartsWith("(Quotes", StringComparison.Ordinal)).Tap());

        var shown = _host.Screen.Render();
        CloseReader();
        StringAssert.Contains("(Ala ma kota.", shown);
    }

    /// <summary>
    /// The panel in its fragment appears and disappears as it is shown and closed: a margin picked in
    /// its list shows in the main list's row, and after back the panel opens again on the main list.
    /// </summary>
    [Test, Order(6)]
    public void ReaderSettingsPanel_MarginPickedShowsInItsRow_BackClosesIt_AndItReopensOnTheMainList()
    {
        var margins = $"[{Mobile.Localization.StringResources.MainReaderSettingsViewMargins}]";
        string MarginsRow() => Do(() => _host.Screen.Items.SkipWhile(i => i.Text != margins).ElementAt(1).Text);
        OpenBook("settings", ("Początek", "<p>Ala ma kota.</p>"));
        Do(() => Control(i => i.Control is WebView).Type("middle"));

        Do(() => Control(i => i.Text == "[SettingsButton]").Tap());
        Assert.IsInstanceOf<ReaderSettingsView>(_host.Screen.CurrentPage, _host.Screen.Render());
        Do(() => Control(i => i.Text == margins).Tap());
        Do(() => Control(i => i.Text == "(item) 8").Tap());
        Assert.AreEqual("8", MarginsRow(), _host.Screen.Render());
        Do(() => _host.Runtime.Back());

        Assert.IsInstanceOf<ViewerView>(_host.Screen.CurrentPage, _host.Screen.Render());
        Assert.IsInstanceOf<Ralmetra.Droid.ViewerActivity>(_host.Runtime.Activity);
        Do(() => Control(i => i.Text == "[SettingsButton]").Tap());
        Assert.IsFalse(Do(() => _host.Screen.Items.Any(i => i.Text.StartsWith("(item)", StringComparison.Ordinal))), _host.Screen.Render());
        Assert.AreEqual("8", MarginsRow());
        Do(() => _host.Runtime.Back());
        CloseReader();
    }

    /// <summary>A back asked for while no reader is open (as a closed panel's late back is) leaves the panel free to open.</summary>
    [Test, Order(6)]
    public void ReaderSettingsPanel_OpensAfterABackAskedForOutsideTheReader()
    {
        Do(() => _ = IoCContainer.Instance.Resolve<Ralmetra.Mobile.UI.IViewerNavigationService>().GoBackAsync());
        OpenBook("late-back", ("Początek", "<p>Ala ma kota.</p>"));
        Do(() => Control(i => i.Control is WebView).Type("middle"));

        Do(() => Control(i => i.Text == "[SettingsButton]").Tap());
        Assert.IsInstanceOf<ReaderSettingsView>(_host.Screen.CurrentPage, _host.Screen.Render());
        Do(() => _host.Runtime.Back());
        CloseReader();
    }

    /// <summary>The settings panel's line spacing list shows its values as the panel's own row does: plain numbers.</summary>
    [Test, Order(6)]
    public void ReaderSettingsLineSpacingList_ShowsItsValuesAsPlainNumbers()
    {
        OpenBook("spacing", ("Początek", "<p>Ala ma kota.</p>"));
        Do(() => Control(i => i.Control is WebView).Type("middle"));
        Do(() => Control(i => i.Text == "[SettingsButton]").Tap());

        Do(() => Control(i => i.Text == $"[{Mobile.Localization.StringResources.MainReaderSettingsViewLineSpacing}]").Tap());

        var shown = _host.Screen.Render();
        Do(() => _host.Runtime.Back());
        CloseReader();
        StringAssert.Contains($"(item) {1.2.ToString(System.Globalization.CultureInfo.CurrentCulture)}", shown);
        StringAssert.DoesNotContain("Some(", shown);
    }

    /// <summary>The font list and the panel's font row show the fonts' names; the one picked shows in the row.</summary>
    [Test, Order(6)]
    public void ReaderSettingsFontList_ShowsTheFontsNames_AndThePickedOneInItsRow()
    {
        var font = $"[{Mobile.Localization.StringResources.MainReaderSettingsViewFont}]";
        string FontRow() => Do(() => _host.Screen.Items.SkipWhile(i => i.Text != font).ElementAt(1).Text);
        var fonts = Do(() => IoCContainer.Instance.Resolve<Ralmetra.Viewer.Font.IViewerFontSettings>());
        var before = Do(() => fonts.CurrentFont);
        OpenBook("fonts", ("Początek", "<p>Ala ma kota.</p>"));
        Do(() => Control(i => i.Control is WebView).Type("middle"));
        Do(() => Control(i => i.Text == "[SettingsButton]").Tap());
        Assert.AreEqual(before.DisplayName, FontRow(), _host.Screen.Render());

        Do(() => Control(i => i.Text == font).Tap());
        Do(() => Control(i => i.Text == "(item) Roboto").Tap());

        Assert.AreEqual("Roboto", FontRow(), _host.Screen.Render());
        Do(() => _host.Runtime.Back());
        CloseReader();
        Do(() => fonts.CurrentFont = before);
    }

    [Test, Order(6)]
    public void BookmarkToggledInTheMenu_IsListedInTheHeadsBookmarkList_WhoseRowGoesThere()
    {
        var page = OpenBook("bookmark", ("Początek", "<p>Ala ma kota.</p>"), ("Koniec", "<p>Pies ma Alę.</p>"));
        Do(() => page.Type("right"));
        Do(() => Control(i => i.Control is WebView).Type("middle"));
        Do(() => Control(i => i.Text == "[BookmarkButton]").Tap());
        Do(() => Control(i => i.Text == "[TableOfContentButton]").Tap());
        Do(() => Control(i => i.Text == "(Początek)").Tap());
        StringAssert.Contains("Ala ma kota.", PageText());

        Do(() => Control(i => i.Text == "[TableOfContentButton]").Tap());
        Do(() => Control(i => i.Text.StartsWith("(Bookmarks", StringComparison.Ordinal)).Tap());
        Do(() => Control(i => i.Text.StartsWith("(Koniec ", StringComparison.Ordinal)).Tap());

        StringAssert.Contains("Pies ma Alę.", PageText());
        CloseReader();
    }

    [Test, Order(6)]
    public void PinchOnThePage_GrowsOrShrinksTheReadersText()
    {
        var page = OpenBook("pinch", ("Początek", "<p>Ala ma kota.</p>"));
        var settings = ((IViewerViewModel)_host.Screen.CurrentPage.BindingContext).ReaderSettings;
        var size = settings.FontSize;
        string Shown() => $"(page, text {settings.FontScale.ToString(System.Globalization.CultureInfo.InvariantCulture)}%)";

        Do(() => page.Type("pinch out"));
        Assert.AreEqual(size + 1, settings.FontSize);
        StringAssert.StartsWith(Shown(), PageText());
        Do(() => page.Type("pinch in"));
        Assert.AreEqual(size, settings.FontSize);
        StringAssert.StartsWith(Shown(), PageText());
        StringAssert.DoesNotContain("[SettingsButton]", _host.Screen.Render(), "a pinch is no tap: the menu stays shut");
        CloseReader();
    }

    [Test, Order(6)]
    public void ReaderSearch_ListsThePlaceFoundInTheHeadsList_WhoseRowGoesThere()
    {
        var page = OpenBook("search", ("Początek", "<p>Ala ma kota.</p>"), ("Koniec", "<p>Pies ma Alę.</p>"));
        Do(() => page.Type("middle"));
        Do(() => Control(i => i.Text == "[SearchButton]").Tap());
        Do(() => Control(i => i.Control is Ralmetra.Controls.MaterialEntry).Type("alę"));
        _host.Looper.RunPending(TimeSpan.FromSeconds(2));

        Do(() => Control(i => i.Text.StartsWith("(Alę · Koniec", StringComparison.Ordinal)).Tap());

        StringAssert.Contains("Pies ma Alę.", PageText());
        CloseReader();
    }

    /// <summary>A second book viewed over the reader: MainActivity, a single task, comes back with it (the first book's reader finishes) and opens it.</summary>
    [Test, Order(6)]
    public void ViewIntent_OfASecondBook_OverTheReader_OpensIt()
    {
        OpenBook("first", ("Początek", "<p>Ala ma kota.</p>"));
        StringAssert.Contains("Kot ma psa.", OpenBook("second", ("Początek", "<p>Kot ma psa.</p>")).Text);
        CloseReader();
        Assert.IsInstanceOf<Ralmetra.Droid.MainActivity>(_host.Runtime.Activity);
    }

    /// <summary>
    /// The dashboard's last-read row, drawn by the handler MauiProgram registers for it: the book
    /// read last leads it, and a tap on it opens the book in the reader again.
    /// </summary>
    [Test, Order(7)]
    public void DashboardsLastReadRow_ItsBooksTap_OpensTheBookInTheReader()
    {
        OpenBook("last-read", ("Początek", "<p>Kot czyta ostatni.</p>"));
        CloseReader();
        Do(() => IoCContainer.Instance.Resolve<Ralmetra.Navigation.IAppNavigationService>().ResetNavigationStack(Ralmetra.Constants.Views.MainView).Subscribe());
        bool LastRead(Screen.Item item) => item.Control is Ralmetra.Controls.DashboardLastReadPublicationHorizontalListView && item.Tap != null;
        Assert.IsTrue(WaitFor(() => Do(() => _host.Screen.Items.Any(LastRead))), _host.Screen.Render());

        Do(() => Control(LastRead).Tap());

        Assert.IsTrue(WaitFor(() => _host.Screen.CurrentPage is ViewerView && PageText().Contains("Kot czyta ostatni.")), _host.Screen.Render());
        CloseReader();
    }

    [Test, Order(7)]
    public void BrokenEpub_IsToldInAToast_AndTheReaderCloses()
    {
        var path = Path.Combine(Directory.CreateDirectory(Path.Combine(_folder, "broken")).FullName, "broken.epub");
        File.WriteAllText(path, "no book");

        _host.Looper.Dispatch(() => _host.Runtime.Deliver(AndroidRuntime.ViewIntent(path)));
        _host.Looper.RunPending(TimeSpan.FromSeconds(2));

        Assert.AreEqual(Mobile.Localization.StringResources.err_invalid_epub, global::Android.Widget.Toast.ShownToasts.Last().Text);
        Assert.IsNotInstanceOf<Ralmetra.Droid.ViewerActivity>(_host.Runtime.Activity);
    }

    [Test, Order(8)]
    public void WriteToSupport_WithNoEmailApp_ShowsTheAppsNoEmailDialog()
    {
        Do(() => IoCContainer.Instance.Resolve<IExternalEmailService>().WriteToSupport());

        Assert.IsNotNull(MopupService.Instance.PopupStack.LastOrDefault(), _host.Screen.Render());
        StringAssert.Contains(Mobile.Localization.StringResources.ContactSupportAction, _host.Screen.Render());
        Do(() => Control(i => i.Text == $"[{Mobile.Localization.StringResources.Ok}]").Tap());
    }
}

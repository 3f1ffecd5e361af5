using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Optional;
using Optional.Unsafe;
using Ralmetra.Epub;
using Ralmetra.Mobile.IoC;
using Ralmetra.Viewer;
using Ralmetra.Viewer.Search;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The reader's menu on its page, in ReaderTests' app (its head and set-up): an EPUB written by the
/// test is imported and read, and the menu's search is used through the page's controls.
/// </summary>
public partial class ReaderTests
{
    [Test]
    public async Task SearchInTheMenu_ListsTheWordFound_AndGoesToItsChapterWithTheResultsBar()
    {
        var (_, viewer, _) = await ImportAndRead(WriteEpub(_folder, ("Początek", "<p>Ala ma kota.</p>"), ("Koniec", "<p>Kot ma <b>Alę</b> i psa.</p>")));
        var page = new ViewerView { BindingContext = viewer };
        viewer.ToggleViewerMenuCommand.Execute(null);
        var elements = page.GetVisualTreeDescendants();
        var list = elements.OfType<ViewerSearchView>().Single().GetVisualTreeDescendants().OfType<Ralmetra.Controls.ViewerListView>().Single();

        elements.OfType<Ralmetra.Controls.ImageButton>().Single(b => b.StyleId == "SearchButton").Command.Execute(null);
        elements.OfType<Ralmetra.Controls.MaterialEntry>().Single().Text = "alę";

        Assert.That(() => list.ItemsSource.Cast<EpubTextSearchResult>().Select(r => (r.FoundPhrase, r.ChapterTitle)).ToList(),
            Is.EqualTo(new[] { ("Alę", "Koniec") }).After(5000, 20));
        Assert.IsTrue(list.IsVisible);

        list.TapItemCommand.Execute(list.ItemsSource.Cast<EpubTextSearchResult>().Single());

        Assert.That(() => viewer.CurrentChapter.ValueOrFailure().SourceChapter.Title, Is.EqualTo("Koniec").After(5000, 20));
        var bar = page.GetVisualTreeDescendants().OfType<ViewerSearchResultsView>().Single();
        Assert.IsTrue(bar.IsVisible);
        Assert.AreEqual(("Alę", "1/1"), (((ViewerSearchResultsViewModel)bar.BindingContext).FoundPhrase, ((ViewerSearchResultsViewModel)bar.BindingContext).PositionText));
        Assert.IsFalse(viewer.IsViewerMenuVisible);
        page.Dispose();
        viewer.Destroy();
    }

    [Test]
    public async Task QuoteColorPickedInTheSelectionMenu_SavesTheSelectionAsAQuoteOfThatColor()
    {
        var (_, viewer, _) = await ImportAndRead(WriteEpub(_folder, ("Początek", "<p>Ala ma kota.</p>")));
        var page = new ViewerView { BindingContext = viewer };
        var html = viewer.CurrentChapter.ValueOrFailure().SourceChapter.GetRawContent();
        var fp = System.Text.Encoding.UTF8.GetByteCount(html[..html.IndexOf("Ala", StringComparison.Ordinal)]);

        viewer.ProcessJavaScriptMessage($"{{\"selection\":true,\"selectionText\":\"Ala ma kota.\",\"selectionFp\":{fp},\"startX\":20,\"startY\":100,\"endX\":120,\"endY\":120}}");
        var menu = page.GetVisualTreeDescendants().OfType<ViewerSelectionMenuView>().Single();
        Assert.IsTrue(menu.IsVisible);
        // The popup (50 high) stands 8 above the selection's start, at its left.
        Assert.AreEqual(new Thickness(20, 42, 0, 0), menu.Margin);
        page.GetVisualTreeDescendants().OfType<QuoteColorButton>().Single(b => b.Color == Constants.Colors.RedQuoteColor).Tap();

        var quotes = IoCContainer.Instance.Resolve<Ralmetra.Viewer.Toc.IQuoteListViewModel, Guid>(viewer.LocalEbookId.ValueOrFailure());
        quotes.Init();
        var quote = quotes.Items.Single();
        Assert.AreEqual(("Ala ma kota.", Constants.Colors.RedQuoteColor.ToArgbHex()), (quote.Content, quote.Color.ToArgbHex()));
        Assert.IsFalse(((IViewerSelectionMenuViewModel)menu.BindingContext).CanSaveQuote);
        page.Dispose();
        viewer.Destroy();
    }

    /// <summary>The menu's switch to audio (a synchrobook's): the reader asks for the player of the book it reads.</summary>
    [Test]
    public async Task SwitchToAudioInTheMenu_AsksForThePlayerOfTheBookRead()
    {
        var (id, viewer, _) = await ImportAndRead(WriteEpub(_folder, ("Początek", "<p>Ala ma kota.</p>")));
        var page = new ViewerView { BindingContext = viewer };
        viewer.ToggleViewerMenuCommand.Execute(null);
        var requested = Option.None<Guid>();
        using var subscription = Core.Utils.Client.EventsHub.EventsStream<Events.Viewer.ViewerEvents.SwitchToPlayerRequest>().Subscribe(r => requested = r.EbookId.Some());

        var switchToAudio = page.GetVisualTreeDescendants().OfType<Ralmetra.Controls.ImageButton>().Single(b => b.StyleId == "SwitchToAudioButton");
        switchToAudio.Command.Execute(switchToAudio.CommandParameter);

        Assert.AreEqual(id.Some(), requested);
        page.Dispose();
        viewer.Destroy();
    }
}

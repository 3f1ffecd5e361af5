using System.Reactive.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Optional;
using Optional.Unsafe;
using Prism;
using Prism.Ioc;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Epub;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Viewer;
using Ralmetra.Viewer.Search;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The reader's menu on its page, in the app as ReaderTests starts it: an EPUB written by the test
/// is imported and read, and the menu's search is used through the page's controls.
/// </summary>
public class ReaderMenuTests
{
    private static readonly Mobile.Db.DataAccess.IRealmConfig Database = new FakeRealmConfig();
    private string _folder;
    private Realms.Realm _openDatabase;

    /// <summary>As ReaderTests' head: the files in the test's folder, the book's files copied.</summary>
    private sealed class AndroidHead : IPlatformInitializer
    {
        private readonly string _folder;

        public AndroidHead(string folder) => _folder = folder;

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            var container = IoCContainer.Instance;
            container.RegisterConstant(Mock.Of<IPlatformInfo>(p => p.IsDroid && p.DocumentsDir == _folder && p.FilesDir == _folder));
            container.RegisterConstant(Database);
            container.RegisterConstant<IPublicationFileService>(new PublicationFileService());
            var storage = new Mock<IExtendedStorageManager>();
            storage.Setup(s => s.CopyFileWithStreams(It.IsAny<string>(), It.IsAny<string>()))
                .Callback((string source, string destination) => File.Copy(source, destination));
            container.RegisterConstant(storage.Object);
            container.RegisterConstant(Mock.Of<Ralmetra.Publication.ICoverService>());
            container.RegisterConstant(Mock.Of<Core.Utils.Client.Log.ILogService>());
            container.RegisterConstant(Mock.Of<Mobile.UI.INativeNavigationService>());
            container.RegisterConstant(Mock.Of<Mobile.UI.IViewerNavigationService>());
            container.RegisterType<Mobile.Db.Font.IFontFileService>(() => new Mobile.Db.Font.FontFileService(container));
            container.RegisterConstant(Mock.Of<Ralmetra.Viewer.Font.TTF.ITtfPreviewImageGenerator>());
            container.RegisterConstant(Mock.Of<Controls.OnBoarding.IOnBoardingService>());
            container.RegisterConstant(Mock.Of<Mobile.UI.IScreenInfo>(s => s.ScaledSize == new Microsoft.Maui.Graphics.Size(400, 800)));
        }
    }

    [SetUp]
    public void SetUp()
    {
        _folder = Directory.CreateTempSubdirectory("reader-menu").FullName;
        UiThread.Install();
        ImmediateScheduleProvider.Instance.Init(true);
        ContainerIniter.Setup();
        ContainerIniter.RegisterCommonDependencies();
        _ = new Ralmetra.App(new AndroidHead(_folder));
        Mobile.Db.Settings.Models.AccountSettings.DefaultCountry = Mobile.I18n.Country.Poland;
        var realmFactory = IoCContainer.Instance.Resolve<Mobile.Db.DataAccess.IRealmFactory>();
        ConfigIniter.InitConfig(realmFactory, IoCContainer.Instance.Resolve<IPlatformInfo>());
        IoCContainer.Instance.Resolve<ISettingsWriter>().WriteSettings((Mobile.Db.Settings.Models.IAppConfig config) =>
            ((Mobile.Db.Settings.Models.IImportAppConfig)config).RestoreDefault(IoCContainer.Instance.Resolve<IPlatformInfo>()));
        // The test's database lives in memory while a realm of it is open (the app's realm holder
        // may hold one of another test's database).
        _openDatabase = realmFactory.GetInstance();
    }

    [TearDown]
    public void TearDown()
    {
        _openDatabase.Dispose();
        Directory.Delete(_folder, true);
    }

    private async Task<ViewerViewModel> ImportAndRead(string path)
    {
        var info = new ImportEpubInfo(path, new FileInfo(path).Length, new byte[16], "Book", "Author");
        var id = (await IoCContainer.Instance.Resolve<IImportEpubService>().Import(info)).ValueOrFailure();
        RealmHolder.Init();
        RealmHolder.WaitForInit();
        var viewer = (ViewerViewModel)IoCContainer.Instance.Resolve<IViewerViewModel>();
        var parameters = new Prism.Navigation.NavigationParameters { { Constants.NavigationParams.LocalEbookId, id.ToString() } };
        viewer.Initialize(parameters);
        viewer.OnNavigatedTo(parameters);
        Assert.That(() => viewer.CurrentChapter.HasValue && !viewer.IsLoading, Is.True.After(5000, 20));
        return viewer;
    }

    [Test]
    public async Task SearchInTheMenu_ListsTheWordFound_AndGoesToItsChapterWithTheResultsBar()
    {
        var viewer = await ImportAndRead(ReaderTests.WriteEpub(_folder, ("Początek", "<p>Ala ma kota.</p>"), ("Koniec", "<p>Kot ma <b>Alę</b> i psa.</p>")));
        var page = new ViewerView { BindingContext = viewer };
        viewer.ToggleViewerMenuCommand.Execute(null);
        var elements = page.GetVisualTreeDescendants();
        var list = elements.OfType<CollectionView>().Single();

        elements.OfType<Controls.ImageButton>().Single(b => b.StyleId == "SearchButton").Command.Execute(null);
        elements.OfType<Controls.MaterialEntry>().Single().Text = "alę";

        Assert.That(() => list.ItemsSource.Cast<EpubTextSearchResult>().Select(r => (r.FoundPhrase, r.ChapterTitle)).ToList(),
            Is.EqualTo(new[] { ("Alę", "Koniec") }).After(5000, 20));
        Assert.IsTrue(list.IsVisible);

        list.SelectedItem = list.ItemsSource.Cast<EpubTextSearchResult>().Single();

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
        var viewer = await ImportAndRead(ReaderTests.WriteEpub(_folder, ("Początek", "<p>Ala ma kota.</p>")));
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
}

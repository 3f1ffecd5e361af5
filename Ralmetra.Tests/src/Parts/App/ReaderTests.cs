using System.IO.Compression;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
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
using Ralmetra.Epub.ProcessedContent;
using Ralmetra.Viewer;
using Ralmetra.Viewer.Toc;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The e-book reader in the app as the Android head starts it (container, App, database): an EPUB
/// written by the test is opened and read through the app's own reader services.
/// </summary>
public partial class ReaderTests
{
    private static readonly Mobile.Db.DataAccess.IRealmConfig Database = new FakeRealmConfig();
    private string _folder;
    private Realms.Realm _openDatabase;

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
            // Ralmetra.Mobile.Sync's storage manager and Ralmetra's cover service are not in the build yet: a file copy and no cover.
            var storage = new Mock<IExtendedStorageManager>();
            storage.Setup(s => s.CopyFileWithStreams(It.IsAny<string>(), It.IsAny<string>()))
                .Callback((string source, string destination) => File.Copy(source, destination));
            container.RegisterConstant(storage.Object);
            container.RegisterConstant(Mock.Of<Ralmetra.Publication.ICoverService>());
            container.RegisterConstant(Mock.Of<Core.Utils.Client.Log.ILogService>());
            container.RegisterConstant(Mock.Of<Mobile.UI.INativeNavigationService>());
            container.RegisterConstant(Mock.Of<Mobile.UI.IViewerNavigationService>());
            // As DroidContainerIniter: the previews' files; the drawing of a font preview is Android's.
            container.RegisterType<Mobile.Db.Font.IFontFileService>(() => new Mobile.Db.Font.FontFileService(container));
            container.RegisterConstant(Mock.Of<Ralmetra.Viewer.Font.TTF.ITtfPreviewImageGenerator>());
            // The reader's page (ReaderMenuTests.cs): its onboarding and the screen's size.
            container.RegisterConstant(Mock.Of<Ralmetra.Controls.OnBoarding.IOnBoardingService>());
            container.RegisterConstant(Mock.Of<Mobile.UI.IScreenInfo>(s => s.ScaledSize == new Microsoft.Maui.Graphics.Size(400, 800)));
        }
    }

    /// <summary>
    /// A two-chapter EPUB 2 book: container, package with spine and NCX, one xhtml file a chapter.
    /// </summary>
    internal static string WriteEpub(string folder, params (string title, string text)[] chapters)
    {
        var path = Path.Combine(folder, "book.epub");
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        void Add(string name, string text)
        {
            using var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false));
            writer.Write(text);
        }

        Add("mimetype", "application/epub+zip");
        Add("META-INF/container.xml", "<?xml version=\"1.0\"?><container version=\"1.0\" xmlns=\"urn:oasis:names:tc:opendocument:xmlns:container\"><rootfiles><rootfile full-path=\"OEBPS/content.opf\" media-type=\"application/oebps-package+xml\"/></rootfiles></container>");
        var items = string.Concat(chapters.Select((_, i) => $"<item id=\"c{i}\" href=\"c{i}.xhtml\" media-type=\"application/xhtml+xml\"/>"));
        var spine = string.Concat(chapters.Select((_, i) => $"<itemref idref=\"c{i}\"/>"));
        Add("OEBPS/content.opf", "<?xml version=\"1.0\"?><package xmlns=\"http://www.idpf.org/2007/opf\" version=\"2.0\" unique-identifier=\"id\"><metadata xmlns:dc=\"http://purl.org/dc/elements/1.1/\"><dc:title>Book</dc:title><dc:creator>Author</dc:creator><dc:identifier id=\"id\">book-1</dc:identifier><dc:language>pl</dc:language></metadata>"
            + $"<manifest><item id=\"ncx\" href=\"toc.ncx\" media-type=\"application/x-dtbncx+xml\"/>{items}</manifest><spine toc=\"ncx\">{spine}</spine></package>");
        var points = string.Concat(chapters.Select((c, i) => $"<navPoint id=\"n{i}\" playOrder=\"{i + 1}\"><navLabel><text>{c.title}</text></navLabel><content src=\"c{i}.xhtml\"/></navPoint>"));
        Add("OEBPS/toc.ncx", $"<?xml version=\"1.0\"?><ncx xmlns=\"http://www.daisy.org/z3986/2005/ncx/\" version=\"2005-1\"><head><meta name=\"dtb:uid\" content=\"book-1\"/></head><docTitle><text>Book</text></docTitle><navMap>{points}</navMap></ncx>");
        for (var i = 0; i < chapters.Length; i++)
        {
            Add($"OEBPS/c{i}.xhtml", $"<?xml version=\"1.0\" encoding=\"utf-8\"?><html xmlns=\"http://www.w3.org/1999/xhtml\"><head><title>{chapters[i].title}</title></head><body><h1 id=\"h{i}\">{chapters[i].title}</h1>{chapters[i].text}</body></html>");
        }

        return path;
    }

    [SetUp]
    public void SetUp()
    {
        _folder = Directory.CreateTempSubdirectory("reader").FullName;
        UiThread.Install();
        ImmediateScheduleProvider.Instance.Init(true);
        ContainerIniter.Setup();
        ContainerIniter.RegisterCommonDependencies();
        _ = new Ralmetra.App(new AndroidHead(_folder));
        Mobile.Db.Settings.Models.AccountSettings.DefaultCountry = Mobile.I18n.Country.Poland;
        var realmFactory = IoCContainer.Instance.Resolve<Mobile.Db.DataAccess.IRealmFactory>();
        ConfigIniter.InitConfig(realmFactory, IoCContainer.Instance.Resolve<IPlatformInfo>());
        // The app's database is one per process: its config is set back to this platform's (documents in this test's folder).
        IoCContainer.Instance.Resolve<ISettingsWriter>().WriteSettings((Mobile.Db.Settings.Models.IAppConfig config) =>
            ((Mobile.Db.Settings.Models.IImportAppConfig)config).RestoreDefault(IoCContainer.Instance.Resolve<IPlatformInfo>()));
        // The test's database lives in memory while a realm of it is open (the app's realm holder
        // may hold one of another test's database).
        _openDatabase = realmFactory.GetInstance();
    }

    /// <summary>
    /// Imports the EPUB as the app does and opens the imported publication's file.
    /// </summary>
    private static async Task<(Guid id, ExtendedEpubContainer container, EpubContentService content)> ImportAndOpen(string path)
    {
        var info = new ImportEpubInfo(path, new FileInfo(path).Length, new byte[16], "Book", "Author");
        var id = (await IoCContainer.Instance.Resolve<IImportEpubService>().Import(info)).ValueOrFailure();
        var ebook = IoCContainer.Instance.Resolve<Mobile.Db.DataAccess.IRealmFactory>()
            .UseRepository<IPublicationRepository, Option<Mobile.Db.Publications.Models.IEbook>>(r => r.GetEbookById(id)).ValueOrFailure();
        var epubPath = IoCContainer.Instance.Resolve<IPublicationFileService>().GetEpubAbsolutePath(ebook).ValueOrFailure();
        var container = new ExtendedEpubContainer(new EpubFileBookData(epubPath, Option.None<Core.Utils.Encryption.EncryptionKey>()));
        var content = new EpubContentService(container, IoCContainer.Instance.Resolve<IExtendedStorageManager>(),
            IoCContainer.Instance.Resolve<IPublicationFileService>(), IoCContainer.Instance.Resolve<IContentLoader>());
        return (id, container, content);
    }

    [TearDown]
    public void TearDown()
    {
        _openDatabase.Dispose();
        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// Imports the EPUB and opens it in the reader's view model as the viewer screen does.
    /// </summary>
    private async Task<(Guid id, ViewerViewModel viewer, List<string> scripts)> ImportAndRead(string path)
    {
        var info = new ImportEpubInfo(path, new FileInfo(path).Length, new byte[16], "Book", "Author");
        var id = (await IoCContainer.Instance.Resolve<IImportEpubService>().Import(info)).ValueOrFailure();
        var viewer = Read(id);
        return (id, viewer, Scripts(viewer));
    }

    private static ViewerViewModel Read(Guid id)
    {
        RealmHolder.Init();
        RealmHolder.WaitForInit();
        var viewer = (ViewerViewModel)IoCContainer.Instance.Resolve<IViewerViewModel>();
        var parameters = new Prism.Navigation.NavigationParameters { { Constants.NavigationParams.LocalEbookId, id.ToString() } };
        viewer.Initialize(parameters);
        viewer.OnNavigatedTo(parameters);
        Assert.That(() => viewer.CurrentChapter.HasValue && !viewer.IsLoading, Is.True.After(5000, 20));
        return viewer;
    }

    private static List<string> Scripts(IViewerViewModel viewer)
    {
        var scripts = new List<string>();
        viewer.JavaScriptProxy.EvalStream.Subscribe(scripts.Add);
        return scripts;
    }

    private static string ChapterTitle(IViewerViewModel viewer) => viewer.CurrentChapter.ValueOrFailure().SourceChapter.Title;

    [Test]
    public async Task ImportedEpub_OpensInTheReader_AtItsFirstChapter_WithItsChaptersInTheContents()
    {
        var (id, viewer, _) = await ImportAndRead(WriteEpub(_folder, ("Początek", "<p>Ala ma kota.</p>"), ("Koniec", "<p>Kot ma Alę.</p>")));

        Assert.AreEqual(id, IoCContainer.Instance.Resolve<IViewerStateService>().CurrentEbookId.ValueOrFailure());
        Assert.AreEqual("Początek", ChapterTitle(viewer));
        StringAssert.Contains(">kota.</w>", viewer.CurrentChapter.ValueOrFailure().CurrentChunkHtml);
        CollectionAssert.AreEqual(new[] { "Początek", "Koniec" }, viewer.Toc.ValueOrFailure().TocListViewModel.Items.Select(i => i.Title));
        viewer.Destroy();
    }

    [Test]
    public async Task FontSizeIncreased_RestylesThePageShown()
    {
        var (_, viewer, scripts) = await ImportAndRead(WriteEpub(_folder, ("Początek", "<p>Ala ma kota.</p>")));
        var before = viewer.ReaderSettings.FontScale;
        var settings = IoCContainer.Instance.Resolve<Ralmetra.ReaderSettings.IReaderSettingsViewModel>();

        settings.MainReaderSettingsViewModel.IncreaseFontSizeCommand.Execute();

        Assert.Greater(viewer.ReaderSettings.FontScale, before);
        Assert.AreEqual($"document.body.style.fontSize='{viewer.ReaderSettings.FontScale.ToString(System.Globalization.CultureInfo.InvariantCulture)}%';", scripts.Last());
        viewer.ReaderSettings.DecreaseFontSize();
        viewer.Destroy();
    }

    [Test]
    public async Task PageSettings_StyleThePage_WhenChanged_AndOnTheNextPageLoaded()
    {
        var (_, viewer, scripts) = await ImportAndRead(WriteEpub(_folder, ("Początek", "<p>Ala ma kota.</p>"), ("Koniec", "<p>Kot ma Alę.</p>")));
        var settings = viewer.ReaderSettings;
        var (margins, mode, spacing) = (settings.Margins, settings.Mode, settings.LineSpacing);
        var sepia = Constants.Colors.SepiaLight.ToRgbaHex();

        settings.UpdateMargins(8);
        StringAssert.Contains("s.padding='0 8%'", scripts.Last());
        settings.UpdateLineSpacing(Option.None<double>());
        StringAssert.Contains("s.lineHeight=''", scripts.Last());
        settings.UpdateViewerMode(Mobile.Common.Data.ViewerMode.Sepia);
        StringAssert.Contains($"s.backgroundColor='{sepia}'", scripts.Last());
        viewer.RequestNextPageCommand.Execute(null);
        Assert.That(() => ChapterTitle(viewer), Is.EqualTo("Koniec").After(5000, 20));

        var afterLoad = scripts.Skip(scripts.FindLastIndex(script => script.StartsWith("document.open()", StringComparison.Ordinal))).ToList();
        Assert.IsTrue(afterLoad.Any(script => script.Contains("s.padding='0 8%'") && script.Contains($"s.backgroundColor='{sepia}'")), string.Join("\n", afterLoad));
        settings.UpdateMargins(margins);
        settings.UpdateViewerMode(mode);
        settings.UpdateLineSpacing(spacing);
        viewer.Destroy();
    }

    [Test]
    public async Task TheSameFileImportedTwice_IsTheStoredPublication()
    {
        var path = WriteEpub(_folder, ("Początek", "<p>Ala ma kota.</p>"));
        var hash = System.Security.Cryptography.MD5.HashData(File.ReadAllBytes(path));
        var info = new ImportEpubInfo(path, new FileInfo(path).Length, hash, "Book", "Author");
        var import = IoCContainer.Instance.Resolve<IImportEpubService>();

        var first = await import.Import(info);
        var second = await import.Import(info);

        Assert.AreEqual(first, second);
        Assert.AreEqual(1, IoCContainer.Instance.Resolve<Mobile.Db.DataAccess.IRealmFactory>()
            .UseRepository<IPublicationRepository, int>(r => r.GetPublicationContentsByHash(hash).Count()));
    }

    [Test]
    public void MarginChosenInTheReaderSettingsList_IsStored()
    {
        RealmHolder.Init();
        RealmHolder.WaitForInit();
        var settings = IoCContainer.Instance.Resolve<Ralmetra.ReaderSettings.IReaderSettingsViewModel>();
        var before = settings.Settings.Margins;
        var chosen = before == 7 ? 3d : 7d;

        settings.MainReaderSettingsViewModel.NavigateToMarginListCommand.Execute(null);
        Assert.That(() => settings.SettingsView, Is.EqualTo(Ralmetra.ReaderSettings.SettingsViewType.Margin).After(2000, 20));
        var margins = (Ralmetra.ReaderSettings.ISettingsListViewModel<double>)settings.SettingsListViewModel;
        ((Ralmetra.ReaderSettings.SettingsListViewModel<double>)margins).SelectedItem = margins.Items.Single(i => i.Value == chosen);

        Assert.AreEqual(chosen, settings.Settings.Margins);
        Assert.AreEqual(new[] { chosen }, margins.Items.Where(i => i.IsSelected).Select(i => i.Value));
        settings.Settings.UpdateMargins(before);
    }

    [Test]
    public async Task ChapterChosenInTheContents_IsWhereTheBookReopens()
    {
        var (id, viewer, _) = await ImportAndRead(WriteEpub(_folder, ("Początek", "<p>Ala ma kota.</p>"), ("Koniec", "<p>Kot ma Alę.</p>")));
        var toc = viewer.Toc.ValueOrFailure().TocListViewModel;

        toc.ItemSelectedCommand.Execute(toc.Items.Last());
        Assert.That(() => ChapterTitle(viewer), Is.EqualTo("Koniec").After(5000, 20));
        viewer.GoBackCommand.Execute(null);
        viewer.Destroy();
        var reopened = Read(id);

        Assert.AreEqual("Koniec", ChapterTitle(reopened));
        reopened.Destroy();
    }

    [Test]
    public async Task ChaptersSecondPage_IsWhereTheBookReopens()
    {
        var text = string.Concat(Enumerable.Repeat("<p>Ala ma kota, a kot ma psa.</p>", 1500));
        var (id, viewer, _) = await ImportAndRead(WriteEpub(_folder, ("Początek", text)));

        viewer.RequestNextPageCommand.Execute(null);
        Assert.That(() => viewer.CurrentChapter.ValueOrFailure().CurrentChunkIndex, Is.EqualTo(1).After(5000, 20));
        viewer.GoBackCommand.Execute(null);
        viewer.Destroy();
        var reopened = Read(id);

        Assert.AreEqual(1, reopened.CurrentChapter.ValueOrFailure().CurrentChunkIndex);
        reopened.Destroy();
    }

    [Test]
    public async Task BookmarkToggledOnThePage_AndQuoteAdded_AreListedInTheReadersContents()
    {
        var (id, viewer, _) = await ImportAndRead(WriteEpub(_folder, ("Początek", "<p>Ala ma kota.</p>")));

        viewer.ToggleBookmark();
        IoCContainer.Instance.Resolve<Ralmetra.TextFragment.ITextFragmentService>()
            .AddQuote(new Ralmetra.TextFragment.QuoteDescription(id, 0, 40, "Ala ma kota."));
        var toc = viewer.Toc.ValueOrFailure();
        toc.BookmarkListViewModel.Init();
        toc.QuoteListViewModel.Init();

        Assert.IsTrue(viewer.IsBookmarkOnPage);
        Assert.AreEqual("Początek", toc.BookmarkListViewModel.Items.Single().Title);
        Assert.AreEqual("Ala ma kota.", toc.QuoteListViewModel.Items.Single().Content);
        viewer.Destroy();
    }

    [Test]
    public async Task ImportedEpub_Opens_LoadsItsFirstChapterChunks_AndListsItsChapters()
    {
        var path = WriteEpub(_folder, ("Początek", "<p>Ala ma kota.</p>"), ("Koniec", "<p>Kot ma Alę.</p>"));
        var (_, container, content) = await ImportAndOpen(path);

        var toc = container.GetToc();
        var loaded = (await content.LoadChunkContent(new ChapterLoadParameters(toc[0], ViewerChapterLoadSource.LoadEpub), Option.None<ProcessedChapter>())).ValueOrFailure();

        CollectionAssert.AreEqual(new[] { "Początek", "Koniec" }, toc.Select(c => c.Title));
        Assert.AreEqual(ContentLoadAction.LoadHtml, loaded.LoadAction);
        Assert.AreEqual(0, loaded.RequestedChapter.CurrentChunkIndex);
        StringAssert.Contains("<w fp=", loaded.Html);
        StringAssert.Contains(">kota.</w>", loaded.Html);
        Assert.IsTrue(loaded.RequestedChapter.HasAnchor("h0"));
        Assert.AreEqual(4, loaded.RequestedChapter.TotalWordsCount);
        await content.Clear();
    }

    [Test]
    public async Task InBookSearch_FindsAWordInTheSecondChapter()
    {
        var path = WriteEpub(_folder, ("Początek", "<p>Ala ma kota.</p>"), ("Koniec", "<p>Kot ma <b>Alę</b> i psa.</p>"));
        var (_, container, content) = await ImportAndOpen(path);
        var search = new EpubSearchEngine(content, (chapter, offset) => container.GetPercentForPosition(chapter, offset),
            () => new Core.Epub.Reader.HTMLParserFactory().Create());
        var results = new List<EpubSearchResult>();

        await search.SearchInEbook(container.GetToc(), "ALĘ I", Observer.Create<EpubSearchResult>(results.Add), CancellationToken.None);

        Assert.AreEqual(1, results.Count);
        Assert.AreEqual("Koniec", results[0].ChapterTitle);
        Assert.AreEqual("Alę i", results[0].FoundPhrase);
        var chapterHtml = container.GetToc()[1].GetRawContent();
        Assert.AreEqual(Encoding.UTF8.GetByteCount(chapterHtml[..chapterHtml.IndexOf("Alę", StringComparison.Ordinal)]), results[0].FilePosition);
        await content.Clear();
    }

    [Test]
    public async Task BookmarkAndQuoteAddedToTheImportedBook_AreListedInTheirTabs()
    {
        var (id, _, content) = await ImportAndOpen(WriteEpub(_folder, ("Początek", "<p>Ala ma kota.</p>")));
        var realmFactory = IoCContainer.Instance.Resolve<Mobile.Db.DataAccess.IRealmFactory>();
        realmFactory.WithRealm(realm =>
        {
            var ebook = realmFactory.UseRepository<IPublicationRepository, Option<Mobile.Db.Publications.Models.IEbook>>(realm, r => r.GetEbookById(id)).ValueOrFailure();
            realmFactory.UseRepository<Mobile.Db.TextFragments.ITextFragmentWriteRepository>(realm, r =>
            {
                r.AddBookmark(ebook, 12, "Początek 3");
                r.AddQuote(ebook, 40, "Ala ma kota.", "#FFFF00");
            });
        });
        var bookmarks = IoCContainer.Instance.Resolve<IBookmarkListViewModel, Guid>(id);
        var quotes = IoCContainer.Instance.Resolve<IQuoteListViewModel, Guid>(id);

        bookmarks.Init();
        quotes.Init();

        var bookmark = bookmarks.Items.Single();
        Assert.AreEqual(("Początek", "S.3 - ", 12L), (bookmark.Title, bookmark.LocationInPublication, bookmark.Position));
        Assert.AreEqual("Ala ma kota.", quotes.Items.Single().Content);
        await content.Clear();
    }
}

using System.IO.Compression;
using System.Reactive.Linq;
using System.Text;
using Optional;
using Optional.Unsafe;
using Prism;
using Prism.Ioc;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Epub;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Epub.ProcessedContent;
using Ralmetra.Viewer;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The e-book reader in the app as the Android head starts it (container, App, database): an EPUB
/// written by the test is opened and read through the app's own reader services.
/// </summary>
public class ReaderTests
{
    private static readonly Mobile.Db.DataAccess.IRealmConfig Database = new FakeRealmConfig();
    private string _folder;

    private sealed class AndroidHead : IPlatformInitializer
    {
        private readonly string _folder;

        public AndroidHead(string folder) => _folder = folder;

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            var container = IoCContainer.Instance;
            container.RegisterConstant(Mock.Of<IPlatformInfo>(p => p.IsDroid && p.DocumentsDir == _folder));
            container.RegisterConstant(Database);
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
    }

    [TearDown]
    public void TearDown() => Directory.Delete(_folder, true);

    [Test]
    public async Task OpenedEpub_LoadsItsFirstChapterChunks_AndListsItsChapters()
    {
        var path = WriteEpub(_folder, ("Początek", "<p>Ala ma kota.</p>"), ("Koniec", "<p>Kot ma Alę.</p>"));
        var container = new ExtendedEpubContainer(new EpubFileBookData(path, Option.None<Core.Utils.Encryption.EncryptionKey>()));
        var content = new EpubContentService(container, Mock.Of<IExtendedStorageManager>(), Mock.Of<IPublicationFileService>(),
            IoCContainer.Instance.Resolve<IContentLoader>());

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
}

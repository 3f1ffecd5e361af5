using Optional.Unsafe;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Tests.Parts.Books;

namespace Ralmetra.Tests.Parts.App;

public partial class BookshelfTests
{
    /// <summary>
    /// The stand-in's books folder gains an audiobook and a synchrobook (an audiobook that names the
    /// first EPUB): after the next sync, with the domain's own synchrobook service, the shelf holds
    /// the audiobook with its playing time, and the first book as a synchrobook whose halves name each other.
    /// </summary>
    [Test]
    public void AfterSync_AnAudiobookAndASynchrobook_ReachTheShelf()
    {
        var books = Path.GetDirectoryName(_server.State.Path);
        TestAudiobook.Write(books, 100, "{ \"Title\": \"Heard\", \"Author\": \"Ann Reader\" }", 20, 15);
        TestAudiobook.Write(books, 200, "{ \"Ebook\": \"first.epub\" }", 10);
        _server.Library.Scan();
        _container.RegisterConstant<ISynchrobookService>(new SynchrobookService(_container));

        Sync();
        var bookshelf = OpenBookshelf();

        var first = _server.Library.Books.Single(book => book.File == "first.epub").Id;
        CollectionAssert.AreEquivalent(new[] { first, ServerBookIds.Single(id => id != first && id < 100), 100 }, RemoteIds(bookshelf));
        var heard = (IAudiobook)StoredBook(100);
        Assert.AreEqual(("Heard", 35), (heard.Title, (int)Math.Round(heard.AudioDuration.TotalSeconds)));
        var ebook = (IEbook)StoredBook(first);
        Assert.IsTrue(ebook.HasLinkedAudio);
        Assert.AreEqual(200, ebook.LinkedAudiobook.ValueOrFailure().RemoteId);
        Assert.AreEqual(first, ((IAudiobook)StoredBook(200)).LinkedEbook.ValueOrFailure().RemoteId);
    }
}

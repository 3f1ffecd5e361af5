using Optional.Unsafe;
using Ralmetra.Core.Audio;
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Epub;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Tests.Parts.Books;
using Ralmetra.TextFragment;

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

    /// <summary>
    /// An audiobook's text fragment sync sends the bookmark its player's description made here
    /// ("title, h:mm:ss") and brings the one another install made; the bookmark toggled off at its
    /// place here reaches that install as removed after the next sync.
    /// </summary>
    [Test]
    public void AudiobookBookmarks_ReachTheOtherInstall_BothWays_AsDoesARemovalHere()
    {
        TestAudiobook.Write(Path.GetDirectoryName(_server.State.Path), 100, "{ \"Title\": \"Heard\" }", 20, 15);
        _server.Library.Scan();
        Sync();
        var audiobook = StoredBook(100);
        var fragments = TextFragmentService.Create(_container);
        var place = new AudioBookmarkDescription(audiobook.LocalId, new AudioPosition(1, 5), audiobook.Title);
        fragments.ToggleBookmark(place);
        var other = AnotherInstall(_server.Port);
        other.Export(new List<AbstractSyncItem> { new BookmarkSyncItem(Guid.NewGuid().ToString())
            { BookId = 100, BookVersion = audiobook.Version, PositionInText = EpubPosition.encodeLastPos(0, 12), BookmarkName = "Heard, 0:00:12", ModificationTimestamp = 1 } });

        Sync(SyncRequest.SyncTextFragmentsRequest(audiobook.LocalId, Guid.NewGuid()));

        var bookmarks = StoredBook(100).Bookmarks.ToList();
        CollectionAssert.AreEquivalent(new[] { "Heard, 0:00:05", "Heard, 0:00:12" }, bookmarks.Select(b => b.Name.ValueOrFailure()));
        var here = bookmarks.Single(b => b.Name.ValueOrFailure() == "Heard, 0:00:05").RemoteId.ToString();
        Assert.IsFalse(OfferedBookmark(other, 100, here).Removed);

        Assert.IsFalse(fragments.ToggleBookmark(place));
        Sync(SyncRequest.SyncTextFragmentsRequest(audiobook.LocalId, Guid.NewGuid()));

        CollectionAssert.AreEqual(new[] { "Heard, 0:00:12" }, StoredBook(100).Bookmarks.Select(b => b.Name.ValueOrFailure()));
        Assert.IsTrue(OfferedBookmark(other, 100, here).Removed);
    }

    /// <summary>The bookmark that the book's text fragment sync list offers the install, as it imports it.</summary>
    private static BookmarkSyncItem OfferedBookmark(CoreWrapper install, long bookId, string uniqueName)
    {
        var request = new ImportRequest();
        foreach (var id in install.GetSyncList(new[] { new BookSync(bookId).SynchronizationId }, CustomSyncType.TextFragments).GetEncodedImportBookmarks())
        {
            request.add(new BookmarkSyncItem(id).UniqueName, CustomSyncType.Bookmark);
        }

        return install.Import(request).OfType<BookmarkSyncItem>().Single(item => item.UniqueName == uniqueName);
    }
}

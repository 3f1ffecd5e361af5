using System.Reactive.Linq;
using Optional;
using Optional.Unsafe;
using Ralmetra.Core.Epub;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.Mobile.Sync.Publications.Audio;
using Ralmetra.Tests.Parts.Books;
using Ralmetra.Tests.Parts.Sync;

namespace Ralmetra.Tests.Parts.App
{
    /// <summary>
    /// The chapter lists the app's audio client (Ralmetra.Mobile.Sync AudioWebClient) stores from the book service
    /// stand-in: an audiobook's from the catalogue's audio-toc call (over TLS on the service's port, on
    /// the catalogue connection the Android head builds), a synchrobook's from the mapping its core
    /// call links.
    /// </summary>
    [TestFixture]
    public class AudiobookChaptersTests
    {
        private ServerAccount _account;

        [SetUp]
        public void SetUp()
        {
            _account = new ServerAccount("audiobook-chapters");
            TestAudiobook.Write(_account.Books, 100, "{ \"Title\": \"Heard\", \"Chapters\": [\"Morning\", \"Evening\"] }", 20, 15);
            TestAudiobook.Write(_account.Books, 200, "{ \"Ebook\": \"book.epub\", \"Lector\": \"Ann Reader\" }", 30, 30);
            _account.Server.Library.Scan();
            var settings = new ConnectionSettings(_account.Container.Resolve<Ralmetra.Mobile.Db.Settings.ISettingsReader>());
            _account.Container.RegisterConstant<IConnectionSettings>(settings);
            Mock.Get(_account.Container.Resolve<IConnectionFactory>()).Setup(f => f.CreateCatalogue())
                .Returns(() => new ExtendedCatalogueConnection(_account.Server.Address, _account.Server.Port, 30000));
            _account.RealmFactory.UseRepository((Ralmetra.Mobile.Db.Settings.ISettingsRepository s) => s.AppConfig.SaveServerConfig(
                new Ralmetra.Mobile.Common.ServerConfig(_account.Server.Address, _account.Server.Address, DateTimeOffset.UtcNow.AddDays(1))));
        }

        [TearDown]
        public void TearDown() => _account.Dispose();

        private Ralmetra.Mobile.Db.Publications.Models.Publication Store(long remoteId, ContentType type)
        {
            var publication = new Ralmetra.Mobile.Db.Publications.Models.Publication { RemoteId = remoteId, Version = _account.Server.Library.Find(remoteId).Version, ContentTypeValue = (int)type, FileName = remoteId.ToString() };
            _account.RealmFactory.WithRealm(realm => realm.Write(() => realm.Add(publication)));
            return publication;
        }

        private (string Title, int Seconds)[] Chapters(Guid audiobook) => _account.RealmFactory.WithRealm(realm =>
            ((IAudiobook)_account.RealmFactory.GetById<IPublication>(realm, audiobook).ValueOrFailure()).Chapters
                .OrderBy(chapter => chapter.FileIndex).Select(chapter => (chapter.Title, chapter.TotalSeconds)).ToArray());

        [Test]
        public void AnAudiobooksChapters_ComeFromTheCatalogue_WithTheirTitlesAndPlayingTimes()
        {
            var audiobook = Store(100, ContentType.Audio).LocalId;

            new AudioWebClient(_account.Container).RetrieveAndStoreAudioToc(audiobook, Option.None<Guid>()).Wait();

            Assert.That(Chapters(audiobook), Is.EqualTo(new[] { ("Morning", 20), ("Evening", 15) }));
        }

        [Test]
        public void ASynchrobooksChapters_ComeFromItsMapping_WhichLeadsFromTheTextToTheAudio()
        {
            var ebook = Store(_account.Server.Library.Books.Single(book => book.File == "book.epub").Id, ContentType.Ebook);
            var audiobook = Store(200, ContentType.Audio);
            new Ralmetra.Mobile.Domain.Publications.SynchrobookService(_account.Container).UpdateSynchrobookConnection(ebook.RemoteId, 200);

            new AudioWebClient(_account.Container).RetrieveAndStoreAudioToc(audiobook.LocalId, ebook.LocalId.Some()).Wait();

            Assert.That(Chapters(audiobook.LocalId), Is.EqualTo(new[] { ("1", 30), ("2", 30) }));
            using var mapping = _account.RealmFactory.WithRealm(realm => _account.Container.Resolve<IPublicationFileService>()
                .OpenAudioMapping((IAudiobook)_account.RealmFactory.GetById<IPublication>(realm, audiobook.LocalId).ValueOrFailure())).ValueOrFailure();
            // Three chapters of about even length over a minute: the last starts at about 0:40, in the second file.
            var last = mapping.MapEpubPosition(new EpubPosition { chapterIndex = 2 });
            Assert.AreEqual((1, 10), (last.Mp3FileIndex, (int)Math.Round(last.SecondsOffset / 5.0) * 5));
        }
    }
}

using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Download.Cover;
using Optional.Unsafe;

namespace Ralmetra.Tests.Parts.Sync
{
    /// <summary>
    /// A publication's cover fetched by CoverDownloadService through CoversDownloadManager, converted
    /// and moved into the publication's folder.
    /// </summary>
    [TestFixture]
    public class CoverDownloadTests
    {
        private ServerAccount _account;

        [SetUp]
        public void SetUp() => _account = new ServerAccount("cover-download");

        [TearDown]
        public void TearDown() => _account.Dispose();

        [Test]
        public async Task Miniature_IsConvertedAndPutInThePublicationsFolder()
        {
            using var web = new LocalHttpServer(_ => (200, "cover image"));
            var converter = new Mock<ICoverConverter>();
            converter.Setup(c => c.Convert(It.IsAny<string>())).Returns(async (string path) =>
            {
                await File.WriteAllTextAsync(path + ".png", (await File.ReadAllTextAsync(path)).ToUpperInvariant());
                return path + ".png";
            });
            var id = StoreWithCoverManager(new Publication { RemoteId = 9, Version = 1, Title = "Covered", FileName = "pub9", CoverUrlValue = web.BaseUrl + "covers/9.jpg" }, converter.Object);
            var container = _account.Container;
            var service = CoverDownloadService.Instance;
            var done = service.CoverDownloadedStream.FirstAsync().ToTask();

            _account.RealmFactory.WithRealm(realm => service.EnqueueMiniature(_account.RealmFactory.GetById<IPublication>(realm, id).ValueOrFailure()));

            Assert.That(await Task.WhenAny(done, Task.Delay(20_000)), Is.SameAs(done));
            var path = _account.RealmFactory.WithRealm(realm => container.Resolve<IPublicationFileService>()
                .GetCoverAbsolutePath(_account.RealmFactory.GetById<IPublication>(realm, id).ValueOrFailure()));
            Assert.That(File.ReadAllText(path), Is.EqualTo("COVER IMAGE"));
            Assert.That(web.Requests.Single().Path, Is.EqualTo("/covers/9.jpg"));
        }

        /// <summary>Waiting for a playback cover that the server does not have (404) ends.</summary>
        [Test]
        public async Task PlaybackCover_NotFoundOnTheServer_TheWaitForItEnds()
        {
            using var web = new LocalHttpServer(_ => (404, "not found"));
            var id = StoreWithCoverManager(new Publication { RemoteId = 10, Version = 1, Title = "Heard", FileName = "pub10", PlaybackCoverUrlValue = web.BaseUrl + "covers/10.jpg" }, new Mock<ICoverConverter>().Object);
            // A service of this account's container (Instance keeps the first one made).
            var service = (ICoverDownloadService)typeof(CoverDownloadService)
                .GetConstructors(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Single().Invoke(new object[] { _account.Container });

            var wait = service.DownloadPlaybackCover(id);

            Assert.That(await Task.WhenAny(wait, Task.Delay(20_000)), Is.SameAs(wait));
            Assert.That(web.Requests.Single().Path, Is.EqualTo("/covers/10.jpg"));
        }

        /// <summary>Stores the publication and puts the cover manager, on the real storage and this converter, in the account's container.</summary>
        private Guid StoreWithCoverManager(Publication publication, ICoverConverter converter)
        {
            var id = publication.LocalId;
            _account.RealmFactory.WithRealm(realm => realm.Write(() => realm.Add(publication)));
            _account.Container.RegisterConstant<IExtendedStorageManager>(new ExtendedStorageManager());
            _account.Container.RegisterConstant(converter);
            _account.Container.RegisterConstant<ICoversDownloadManager>(new CoversDownloadManager(_account.Container));
            return id;
        }
    }
}

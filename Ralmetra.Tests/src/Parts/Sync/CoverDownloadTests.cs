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
            var publication = new Publication { RemoteId = 9, Version = 1, Title = "Covered", FileName = "pub9", CoverUrlValue = web.BaseUrl + "covers/9.jpg" };
            var id = publication.LocalId;
            _account.RealmFactory.WithRealm(realm => realm.Write(() => realm.Add(publication)));
            var container = _account.Container;
            container.RegisterConstant<IExtendedStorageManager>(new ExtendedStorageManager());
            var converter = new Mock<ICoverConverter>();
            converter.Setup(c => c.Convert(It.IsAny<string>())).Returns(async (string path) =>
            {
                await File.WriteAllTextAsync(path + ".png", (await File.ReadAllTextAsync(path)).ToUpperInvariant());
                return path + ".png";
            });
            container.RegisterConstant(converter.Object);
            container.RegisterConstant<ICoversDownloadManager>(new CoversDownloadManager(container));
            var service = CoverDownloadService.Instance;
            var done = service.CoverDownloadedStream.FirstAsync().ToTask();

            _account.RealmFactory.WithRealm(realm => service.EnqueueMiniature(_account.RealmFactory.GetById<IPublication>(realm, id).ValueOrFailure()));

            Assert.That(await Task.WhenAny(done, Task.Delay(20_000)), Is.SameAs(done));
            var path = _account.RealmFactory.WithRealm(realm => container.Resolve<IPublicationFileService>()
                .GetCoverAbsolutePath(_account.RealmFactory.GetById<IPublication>(realm, id).ValueOrFailure()));
            Assert.That(File.ReadAllText(path), Is.EqualTo("COVER IMAGE"));
            Assert.That(web.Requests.Single().Path, Is.EqualTo("/covers/9.jpg"));
        }
    }
}

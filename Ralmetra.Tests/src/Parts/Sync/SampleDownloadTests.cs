using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Daltevan.DownloadManager;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Samples;
using Ralmetra.Mobile.Db.Samples.Models;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Download;
using Ralmetra.Mobile.Sync.Download.Sample;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Tests.Parts.Sync
{
    /// <summary>
    /// A book sample fetched by SampleDownloadManager through SampleStreamReceiver into the sample
    /// file's place.
    /// </summary>
    [TestFixture]
    public class SampleDownloadTests
    {
        private ServerAccount _account;

        [SetUp]
        public void SetUp() => _account = new ServerAccount("sample-download");

        [TearDown]
        public void TearDown() => _account.Dispose();

        [Test]
        public async Task Sample_IsWrittenToItsFileAndFinishes()
        {
            var book = _account.Server.Library.Books.Single();
            var url = $"{_account.BaseUrl}/kindle/content/{book.Id}";
            var sample = new Sample { RemoteId = 500, Title = "Taste", FileName = "sample-500.epub",
                RemoteUrl = url, ContentTypeValue = (int)ContentType.Ebook };
            var id = sample.LocalId;
            _account.RealmFactory.WithRealm(realm => realm.Write(() => realm.Add(sample)));

            var container = _account.Container;
            container.RegisterConstant<IExtendedStorageManager>(new ExtendedStorageManager());
            container.RegisterConstant<IDownloadStreamReceiver<SampleDownloadItem>>(new SampleStreamReceiver());
            var manager = new SampleDownloadManager(container);
            var done = manager.DownloadEventsStream
                .FirstAsync(e => e.EventType is DownloadManagerEventType.DownloadFinished or DownloadManagerEventType.DownloadError).ToTask();
            var path = _account.RealmFactory.WithRealm(realm => container.Resolve<ISampleFileService>()
                .GetSampleAbsolutePath(_account.RealmFactory.GetById<ISample>(realm, id).ValueOrFailure()).ValueOrFailure());

            manager.Enqueue(_account.RealmFactory.WithRealm(realm =>
                new SampleDownloadItem(_account.RealmFactory.GetById<ISample>(realm, id).ValueOrFailure(), path, url)));
            manager.Start();

            Assert.That(await Task.WhenAny(done, Task.Delay(20_000)), Is.SameAs(done));
            Assert.That(done.Result.EventType, Is.EqualTo(DownloadManagerEventType.DownloadFinished));
            Assert.That(File.ReadAllBytes(path), Is.EqualTo(File.ReadAllBytes(_account.Server.Library.PathOf(book))));
        }
    }
}

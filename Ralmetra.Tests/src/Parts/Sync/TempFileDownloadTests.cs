using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Sync.Download.Temp;

namespace Ralmetra.Tests.Parts.Sync
{
    /// <summary>
    /// A temp file (a sample's cover) fetched by TempFileDownloadService into the temp folder.
    /// </summary>
    [TestFixture]
    public class TempFileDownloadTests
    {
        private ServerAccount _account;

        [SetUp]
        public void SetUp() => _account = new ServerAccount("temp-download");

        [TearDown]
        public void TearDown() => _account.Dispose();

        [Test]
        public async Task SampleCover_IsWrittenToTheTempFolderAndAnnounced()
        {
            using var web = new LocalHttpServer(_ => (200, "sample cover"));
            var service = new TempFileDownloadService(_account.Container);
            var done = service.DownloadedStream.FirstAsync().ToTask();

            service.Enqueue(TempFileRequest.AudioSampleCoverRequest(web.BaseUrl + "covers/s1.jpg", "s1.jpg"));

            Assert.That(await Task.WhenAny(done, Task.Delay(20_000)), Is.SameAs(done));
            Assert.That(done.Result.FileName, Is.EqualTo("s1.jpg"));
            var path = _account.Container.Resolve<IPublicationFileService>().GetPathToTempFile("s1.jpg");
            Assert.That(File.ReadAllText(path), Is.EqualTo("sample cover"));
        }
    }
}

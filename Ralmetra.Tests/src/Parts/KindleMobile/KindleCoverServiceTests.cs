using Optional;
using Ralmetra.Kindle.Common.Platform;
using Ralmetra.Kindle.Db.Publications;
using Ralmetra.Kindle.Db.Publications.Model;
using Ralmetra.Kindle.Publication;
using Ralmetra.Kindle.Sync.Download.Cover;
using Ralmetra.Mobile.IoC.DryIoc;

namespace Ralmetra.Tests.Parts.KindleMobile;

[TestFixture]
public class KindleCoverServiceTests
{
    [Test]
    public void RetrieveCover_GivesStoredCoverOrQueuesItsDownload()
    {
        var publication = Mock.Of<IKindlePublication>(p => p.CoverUrl == Option.Some("http://127.0.0.1/cover.jpg"));
        var files = new Mock<IKindlePublicationFileService>();
        files.Setup(f => f.GetCoverAbsolutePath(publication)).Returns("/books/4711/cover.jpg");
        var downloads = new Mock<IKindleCoverDownloadService>();
        var container = new DryIocAdapter();
        container.RegisterType(() => files.Object);
        container.RegisterType(() => downloads.Object);
        container.RegisterType(() => Mock.Of<IKindlePlatformInfo>(p => p.IsDroid));
        var sut = new KindleCoverService(container);

        var missing = sut.RetrieveCover(publication);
        files.Setup(f => f.CoverFileExists(publication)).Returns(true);
        var stored = sut.RetrieveCover(publication);

        Assert.That(missing, Is.EqualTo(KindlePublicationCover.PlaceHolder));
        downloads.Verify(d => d.EnqueueMiniature(publication), Times.Once);
        Assert.That(stored, Is.EqualTo(KindlePublicationCover.Local("books/4711/cover.jpg")));
    }
}

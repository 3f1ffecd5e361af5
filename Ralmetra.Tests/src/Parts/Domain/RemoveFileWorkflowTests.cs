using Optional;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Realms;

namespace Ralmetra.Tests.Parts.Domain;

/// <summary>
/// The removal of a publication's files over a Realm database, the content service (which deletes
/// the files) mocked.
/// </summary>
[TestFixture]
public class RemoveFileWorkflowTests
{
    private RealmConfiguration _config;
    private IRealmFactory _realms;
    private Mock<IPublicationContentService> _content;
    private RemoveFileWorkflow _workflow;

    [SetUp]
    public void SetUp()
    {
        _config = new RealmConfiguration(Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.realm"));
        IoCContainer.ConfigureContainer(new DryIocAdapter());
        MobileDbModuleConfiguration.ConfigureContainer(IoCContainer.Instance);
        _realms = RealmFactory.Create(Mock.Of<IRealmConfig>(c => c.RealmConfiguration == _config));
        IoCContainer.Instance.RegisterConstant(_realms);
        // The app's file service (the publication repository's factory takes it once per process).
        IoCContainer.Instance.RegisterConstant<IPublicationFileService>(new PublicationFileService());
        _content = new Mock<IPublicationContentService>();
        _content.Setup(c => c.DeletePublicationContent(It.IsAny<IPublication>()))
            .Returns<IPublication>(p => new[] { p.LocalId.Some<Guid, Exception>() });
        IoCContainer.Instance.RegisterConstant(_content.Object);
        _workflow = new RemoveFileWorkflow(IoCContainer.Instance);
    }

    [TearDown]
    public void TearDown() => Realm.DeleteRealm(_config);

    /// <summary>An ebook (remote id 10) and its audiobook (remote id 11) linked as a synchrobook.</summary>
    private (Guid Ebook, Guid Audiobook) StoreSynchrobook() =>
        _realms.WithRealm(realm =>
        {
            var ebook = new Publication { Title = "Dune", RemoteId = 10, ContentTypeValue = (int)ContentType.EBook };
            var audiobook = new Publication { Title = "Dune", RemoteId = 11, ContentTypeValue = (int)ContentType.Audio };
            realm.Write(() =>
            {
                realm.Add(ebook);
                realm.Add(audiobook);
            });
            ((IEbook)ebook).UpdateLinkedAudiobook(audiobook);
            ((IAudiobook)audiobook).UpdateLinkedEbook(ebook);
            return (ebook.LocalId, audiobook.LocalId);
        });

    [Test]
    public void RemoveByRemoteIds_RemovesBothHalvesOfASynchrobook_AndNamesThem_UnknownIdsSkipped()
    {
        var (ebook, audiobook) = StoreSynchrobook();

        var removed = _workflow.RemovePublicationContent(new long[] { 10, 99 }).ToList();

        Assert.That(removed, Is.EquivalentTo(new[] { ebook, audiobook }));
        _content.Verify(c => c.DeletePublicationContent(It.IsAny<IPublication>()), Times.Exactly(2));
    }

    [Test]
    public void RemoveByRemoteIds_OneHalfOnlyWhenAsked_AndAFailedDeleteIsNotNamed()
    {
        var (ebook, _) = StoreSynchrobook();
        _content.Setup(c => c.DeletePublicationContent(It.Is<IPublication>(p => p.LocalId == ebook)))
            .Returns(new[] { Option.None<Guid, Exception>(new IOException("busy")) });

        var removed = _workflow.RemovePublicationContent(new long[] { 10 }, false).ToList();

        Assert.That(removed, Is.Empty);
        _content.Verify(c => c.DeletePublicationContent(It.IsAny<IPublication>()), Times.Once);
    }

    [Test]
    public void MarkedAsFileRemoved_StaysRemovingUntilTheRemovalRunsOrIsReverted()
    {
        var (ebook, audiobook) = StoreSynchrobook();
        _workflow.MarkAsFileRemoved(ebook);
        _workflow.MarkAsFileRemoved(audiobook);

        _workflow.RevertRemovingFiles(audiobook);
        Assert.That(_workflow.CurrentlyRemoving, Is.EquivalentTo(new[] { ebook }));
        _workflow.RemovePublicationContent(ebook);

        Assert.That(_workflow.CurrentlyRemoving, Is.Empty);
        _content.Verify(c => c.DeletePublicationContent(It.Is<IPublication>(p => p.LocalId == audiobook)));
    }

    /// <summary>
    /// An audiobook's files are its chapters: through the app's content and file services their
    /// files go, and the chapters and the audiobook count as not downloaded.
    /// </summary>
    [Test]
    public void RemoveAnAudiobooksFiles_DeletesItsChapterFiles()
    {
        IoCContainer.Instance.RegisterConstant<IPublicationContentService>(new PublicationContentService(IoCContainer.Instance));
        var path = Path.GetTempFileName();
        var audiobook = new Publication { Title = "Dune", RemoteId = 12, ContentTypeValue = (int)ContentType.Audio, DownloadProgress = 100 };
        var chapter = new Ralmetra.Mobile.Db.Audio.Models.AudioChapter { PublicationValue = audiobook, LocalFilePath = path, IsDownloaded = true, DownloadProgress = 100 };
        _realms.WithRealm(realm => realm.Write(() => { realm.Add(audiobook); realm.Add(chapter); }));

        new RemoveFileWorkflow(IoCContainer.Instance).RemovePublicationContent(audiobook.LocalId);

        Assert.IsFalse(File.Exists(path), "the chapter's file stays");
        Assert.IsFalse(_realms.WithRealm(realm => realm.All<Ralmetra.Mobile.Db.Audio.Models.AudioChapter>().Single().IsDownloaded));
        Assert.AreEqual(0, _realms.WithRealm(realm => realm.Find<Publication>(audiobook.LocalIdValue).DownloadProgress));
    }
}

using System.Reactive;
using System.Reactive.Linq;
using Daltevan.DownloadManager;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Mobile.AudioPlayer;
using Ralmetra.Mobile.AudioPlayer.AudioContent;
using Ralmetra.Mobile.AudioPlayer.Download;
using Ralmetra.Mobile.AudioPlayer.Exceptions;
using Ralmetra.Mobile.AudioPlayer.Notification;
using Ralmetra.Mobile.AudioPlayer.TableOfContent;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Shared;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Tests.Parts.Engine;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The older player's audio content service on the older app's own stores: the engine's versions,
/// the audio database (sqlite) and its chapters; the catalogue's voice list and mapping download
/// are the web client's (a mock: no catalogue server here).
/// </summary>
[TestFixture]
public class OlderAppAudioContentTests
{
    private readonly Mock<IAudioWebClient> _web = new Mock<IAudioWebClient>();
    private DryIocAdapter _container;
    private IVersionInfoRepository _versions;

    [SetUp]
    public void SetUp()
    {
        string dir = EngineHost.Start();
        _web.Reset();
        _web.Setup(w => w.DownloadMappingFile(It.IsAny<IVersionInfo>())).Returns(Observable.Return(Unit.Default));
        _container = new DryIocAdapter();
        IoCContainer.ConfigureContainer(_container);
        _container.RegisterConstant(Mock.Of<ILogService>());
        _container.RegisterConstant(Mock.Of<IDatabasePathProvider>(p => p.GetDatabasePath() == Path.Combine(dir, "audio.db")));
        _container.RegisterAsSingleton<ISqliteRepository, SqliteRepository>();
        _container.RegisterAsSingleton<IAudioTocRepository, AudioTocRepository>();
        _container.RegisterAsSingleton<IAudioContentRepository, AudioContentRepository>();
        _container.RegisterType<IAudioContentInfo, AudioContentInfo>();
        _container.RegisterType<IAudioListModel, AudioListModel>();
        _container.RegisterType<IAudioDecoderService, AudioDecoderService>();
        _container.RegisterAsSingleton<IVersionInfoRepository, VersionInfoRepository>();
        _container.RegisterAsSingleton<IAudioFileProvider, AudioFileProvider>();
        _container.RegisterConstant(Mock.Of<IAudioFileDownloadService>());
        _container.RegisterAsSingleton<IStorageManager, StorageManager>();
        _container.RegisterConstant<IFileNotificationController>(new FileNotificationService(new AudioFileNotificationService()));
        _container.RegisterAsSingleton<IAudioTocService, AudioTocService>();
        _container.RegisterConstant(_web.Object);
        _versions = _container.Resolve<IVersionInfoRepository>();
    }

    private IVersionInfo Store(long documentId, ContentType type)
    {
        DocumentInfo doc = DocObjectsFactory.CreateDocumentInfo(documentId);
        doc.Name = "Book " + documentId;
        doc.Category = CategoryInfo.Book;
        VersionInfo ver = DocObjectsFactory.CreateVersionInfo();
        ver.Version = 1;
        ver.DownloadDate = ver.PublishDate = new DateTime(2020, 1, 2);
        ver.FileName = "doc" + documentId;
        ver.ContentType = type;
        doc.addVersion(ver);
        doc.save();
        return _versions.GetByDocumentId(documentId);
    }

    [Test]
    public async Task GetAudioContentThenCreateAudioList_EbookWithVoicesOnTheWeb_TheNarratorIsDefaultAndItsChaptersAreListed()
    {
        var ebook = Store(5301, ContentType.EPUB);
        Store(5303, ContentType.AUDIO);
        _web.Setup(w => w.ListAllAvailableAudio(5301)).Returns(new[]
        {
            new AudioContentDto { AudioId = 5302, EbookId = 5301, IsArtificial = true },
            new AudioContentDto { AudioId = 5303, EbookId = 5301, LectorName = "Ewa" }
        });
        _container.Resolve<IAudioTocRepository>().InsertToc(new AudioTocDto { DocumentId = 5301, AudioBookId = 5303, FileIndex = 0, Title = "Rozdział 1", TotalSeconds = 60 });
        var service = new AudioContentService(_container);

        var content = await service.GetAudioContent(ebook);
        var list = await service.CreateAudioList(ebook, content.Audio).FirstAsync();

        Assert.That(content.HasAvailableAudioContent, Is.True);
        Assert.That(content.AudioContentDto.LectorName, Is.EqualTo("Ewa"));
        Assert.That(content.Audio.DocumentId, Is.EqualTo(5303));
        Assert.That(_container.Resolve<IAudioContentRepository>().GetAllAudioForEbook(5301).Select(a => (a.AudioId, a.IsDefault)),
            Is.EquivalentTo(new[] { (5302L, false), (5303L, true) }));
        Assert.That((list.Id, list.AudioId), Is.EqualTo((ebook.Id, 5303L)));
        Assert.That(list.AudioFiles.Select(f => f.Title), Is.EqualTo(new[] { "Rozdział 1" }));
        _web.Verify(w => w.DownloadMappingFile(It.Is<IVersionInfo>(a => a.DocumentId == 5303)), Times.Once);
    }

    [Test]
    public void CreateAudioContentFromVersion_AudioWithAnOlderRow_GivesTheRowJustInserted()
    {
        var ebook = Store(5321, ContentType.EPUB);
        var audio = Store(5322, ContentType.AUDIO);
        var repository = _container.Resolve<IAudioContentRepository>();
        repository.InsertAudioContent(new AudioContentDto { AudioId = 5322 });

        var created = repository.CreateAudioContentFromVersion(audio, ebook);

        Assert.That(created.EbookId, Is.EqualTo(5321L));
    }

    [Test]
    public void CreateAudioList_AudiobookAloneWithoutChapters_FetchesNoMappingAndReportsTheEmptyToc()
    {
        var audio = Store(5311, ContentType.AUDIO);

        Assert.ThrowsAsync<EmptyAudioTocException>(async () => await new AudioContentService(_container).CreateAudioList(null, audio).FirstAsync());
        _web.Verify(w => w.DownloadMappingFile(It.IsAny<IVersionInfo>()), Times.Never);
    }

    /// <summary>A chapter of unknown size, 200 kB on the server, downloaded onto a disk with room for 1000 bytes is not marked downloaded.</summary>
    [Test]
    public void AudioFileDownload_ChunkThatCannotBeWritten_LeavesTheChapterNotDownloaded()
    {
        var chapter = new AudioTocDto { DocumentId = 5331, AudioBookId = 5331, FileIndex = 0, Title = "Rozdział 1", LocalFilePath = "5331/0.mp3" };

        DownloadOntoADiskWithRoomFor(chapter, 1000);

        Assert.That((chapter.IsDownloaded, chapter.DownloadProgress), Is.EqualTo((false, 0)));
    }

    /// <summary>A chapter of 200 kB, on a disk with room for 1000 bytes, is taken out of the download queue.</summary>
    [Test]
    public void AudioFileDownload_NoRoomForTheChapter_TakesItOutOfTheQueue()
    {
        var chapter = new AudioTocDto { DocumentId = 5341, AudioBookId = 5341, FileIndex = 0, Title = "Rozdział 1", LocalFilePath = "5341/0.mp3", Size = 200_000 };

        Assert.That(DownloadOntoADiskWithRoomFor(chapter, 1000).IsInDownloadQueue, Is.False);
    }

    /// <summary>
    /// Downloads the chapter, offline, with the older player's manager onto a disk with room for
    /// this many bytes (the server sends 200 kB), and gives its queue item once the queue is empty.
    /// </summary>
    private AudioFileDownloadItem DownloadOntoADiskWithRoomFor(AudioTocDto chapter, int room)
    {
        _container.RegisterConstant(Mock.Of<Ralmetra.Mobile.Common.Settings.Network.INetworkStateService>(n =>
            n.ConnectivityChangesStream == Observable.Never<Ralmetra.Mobile.Common.Settings.Network.ConnectivityStateChangeNotification>()));
        _container.RegisterConstant(Mock.Of<IStorageManager>(s => s.DirectoryExists(It.IsAny<string>())
            && s.GetFreeSpace(It.IsAny<string>()) == room && s.OpenFileWrite(It.IsAny<string>()) == new MemoryStream(new byte[room])));
        _container.RegisterConstant(Mock.Of<IDownloadStreamReceiver<AudioFileDownloadItem>>(r =>
            r.ReceiveStream(It.IsAny<AudioFileDownloadItem>()) == Task.FromResult<Stream>(new MemoryStream(new byte[200_000]))));
        var manager = new AudioFilesDownloadManager(_container);
        var item = manager.CreateDownloadItem(chapter, AudioDownloadPriority.Immediate);

        manager.Enqueue(item);
        manager.Start();

        Assert.That(Task.Run(manager.WaitForEmptyQueue).Wait(20_000), Is.True);
        return item;
    }
}

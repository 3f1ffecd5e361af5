using System.Reactive.Linq;
using System.Reactive.Subjects;
using Optional;
using Ralmetra.Car;
using Ralmetra.Core.Epub;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.Db.Unlimited.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Download;
using Ralmetra.Mobile.Sync.Download.Publication.Audio;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Player;
using Ralmetra.Tests.Car;
using Realms;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// A chapter the playback asks for that is not on the device: its download starts, or the car is
/// told why it cannot.
/// </summary>
public class CarTests
{
    private readonly Guid _audiobookId = Guid.NewGuid();
    private readonly Subject<AudioNotReadyNotification> _notReady = new();
    private Mock<IAudioDownloadService> _downloads;
    private Mock<IConnectivity> _connectivity;
    private string _told;
    private TestAudioNotReadyService _service;

    [SetUp]
    public void SetUp()
    {
        _told = null;
        var playback = new Mock<IRalmetraPlaybackService>();
        playback.Setup(p => p.RequestForNotReadyFileStream).Returns(_notReady);
        playback.Setup(p => p.PlayingAudioId).Returns(_audiobookId.Some());
        _downloads = new Mock<IAudioDownloadService>();
        _downloads.Setup(d => d.DownloadEventStream).Returns(Observable.Never<DownloadInfo<AudioDownloadError, AudioFileDownloadItem>>());
        _connectivity = new Mock<IConnectivity>();
        var container = new DryIocAdapter();
        container.RegisterConstant(playback.Object);
        container.RegisterConstant(_downloads.Object);
        container.RegisterConstant(_connectivity.Object);
        container.RegisterConstant(Mock.Of<IGsmPermissionService>());
        _service = new TestAudioNotReadyService(container, () => _told = "network", () => _told = "gsm",
            () => _told = "licence", () => _told = "downloading", () => _told = "finished");
        _service.InitSubscription();
    }

    [TearDown]
    public void TearDown() => _service.Dispose();

    private void AskForChapter(int number) =>
        _notReady.OnNext(new AudioNotReadyNotification(new AudioFileModel { Number = number }, 7, true));

    [Test]
    public void ChapterNotOnTheDevice_Online_ItsDownloadStarts()
    {
        _connectivity.Setup(c => c.IsConnected).Returns(true);

        AskForChapter(3);

        _downloads.Verify(d => d.DownloadAudiobook(_audiobookId, 3));
        Assert.IsNull(_told);
    }

    [Test]
    public void ChapterNotOnTheDevice_OverTheMobileNetworkWithoutPermission_TellsSoAndDownloadsNothing()
    {
        _connectivity.Setup(c => c.IsConnected).Returns(true);
        _connectivity.Setup(c => c.IsGsmConnection()).Returns(true);

        AskForChapter(3);

        Assert.AreEqual("gsm", _told);
        _downloads.Verify(d => d.DownloadAudiobook(It.IsAny<Guid>(), It.IsAny<int>()), Times.Never);
    }

    [Test]
    public void ChapterNotOnTheDevice_Offline_TellsOfTheNetwork()
    {
        AskForChapter(3);

        Assert.AreEqual("network", _told);
    }

    /// <summary>The car's open handler over the app's unlimited state (a mocked subscription).</summary>
    private static TestMediaPublicationOpenHandler CarHandler(IUnlimitedInfo unlimited)
    {
        ImmediateScheduleProvider.Instance.Init(true);
        var realms = new Mock<IRealmFactory>();
        realms.Setup(r => r.GetInstance()).Returns(() => Realm.GetInstance(new InMemoryConfiguration($"car-{Guid.NewGuid()}")));
        realms.Setup(r => r.GetRealmRepository<IUnlimitedInfoRepository>(It.IsAny<Realm>())).Returns(Mock.Of<IUnlimitedInfoRepository>(u => u.GetCurrent() == unlimited));
        var container = new DryIocAdapter();
        container.RegisterConstant(realms.Object);
        IoCContainer.ConfigureContainer(container);
        RealmHolder.Init();
        RealmHolder.WaitForInit();
        return new TestMediaPublicationOpenHandler(container);
    }

    [Test]
    public void CarPicksAnUnlimitedAudiobook_SubscriptionWithoutAudiobooks_CannotPlayIt()
    {
        var audiobook = Mock.Of<IAudiobook>(a => a.IsAudio && a.IsUnlimited && a.CheckLicenseState() == PublicationLicenseState.Valid);

        var status = CarHandler(Mock.Of<IUnlimitedInfo>(u => u.CanReadUnlimited())).GetPublicationStatus(audiobook);

        Assert.AreEqual(CarPublicationStatus.UnlimitedCannotPlay, status);
    }

    [Test]
    public void CarPicksAnAudiobook_TheChapterItOpensAtIsNotOnTheDevice_AudioNotDownloaded()
    {
        var audiobook = Mock.Of<IAudiobook>(a => a.IsAudio && a.CheckLicenseState() == PublicationLicenseState.Valid
            && a.OpenPosition == Option.Some(EpubPosition.encodeLastPos(1, 5))
            && a.Chapters == new[] { Mock.Of<IAudioChapter>(c => c.FileIndex == 0 && c.IsDownloaded), Mock.Of<IAudioChapter>(c => c.FileIndex == 1) });

        var status = CarHandler(Mock.Of<IUnlimitedInfo>()).GetPublicationStatus(audiobook);

        Assert.AreEqual(CarPublicationStatus.AudioContentNotDownloaded, status);
    }
}

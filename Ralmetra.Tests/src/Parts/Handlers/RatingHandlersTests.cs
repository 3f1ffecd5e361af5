using System.Reactive;
using System.Reactive.Linq;
using Optional;
using Ralmetra.Car;
using Ralmetra.Controls.OnBoarding;
using Ralmetra.Core.AudioPlayer.Events;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dialogs;
using Ralmetra.Events.Player;
using Ralmetra.Handlers;
using Ralmetra.Handlers.ViewEvent.Player;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Mobile.UI;
using Ralmetra.Publication;

namespace Ralmetra.Tests.Parts.Handlers;

/// <summary>
/// The player's rating request: an audiobook played to its end (AudioEndedHandler) and the player
/// coming back after the book ended meanwhile (PlayerResumeHandler), over a database of one
/// synchrobook (its ebook is the publication that is rated).
/// </summary>
public class RatingHandlersTests
{
    private const long EbookRemoteId = 11;
    private const long AudiobookRemoteId = 12;
    private readonly Guid _ebookId = Guid.NewGuid();
    private readonly Guid _audiobookId = Guid.NewGuid();
    private FakeRealmConfig _database;
    private Mock<IPublicationMetaService> _meta;
    private Mock<INativeDialogService> _dialogs;
    private Mock<INativeNavigationService> _navigation;
    private Mock<ICarAvailabilityService> _car;
    private Mock<IEbook> _ebook;
    private bool _ratingAsked;
    private IContainer _container;

    [SetUp]
    public void SetUp()
    {
        ImmediateScheduleProvider.Instance.Init(true);
        _database = new FakeRealmConfig();
        _ratingAsked = false;
        _ebook = new Mock<IEbook>();
        _ebook.Setup(e => e.LocalId).Returns(_ebookId);
        _ebook.Setup(e => e.CanBeAutoRated()).Returns(() => !_ratingAsked);
        _ebook.Setup(e => e.SetRatingWasShown()).Callback(() => _ratingAsked = true);
        var audiobook = Mock.Of<IAudiobook>(a => a.LocalId == _audiobookId);
        var publications = new Mock<IPublicationRepository>();
        publications.Setup(r => r.GetAudiobookByRemoteId(AudiobookRemoteId)).Returns(audiobook.Some());
        publications.Setup(r => r.GetPublicationByRemoteId(EbookRemoteId)).Returns(Option.Some<IPublication>(_ebook.Object));
        publications.Setup(r => r.GetPublicationById(_ebookId)).Returns(Option.Some<IPublication>(_ebook.Object));
        _meta = new Mock<IPublicationMetaService>();
        _dialogs = new Mock<INativeDialogService>();
        _dialogs.Setup(d => d.ShowPublicationRatingView(It.IsAny<Guid>(), It.IsAny<string>())).Returns(Observable.Return(Unit.Default));
        _navigation = new Mock<INativeNavigationService>();
        _navigation.Setup(n => n.IsPlayerVisible()).Returns(true);
        _car = new Mock<ICarAvailabilityService>();

        _container = new DryIocAdapter();
        _container.RegisterConstant(RealmFactory.Create(_database));
        _container.RegisterType(() => publications.Object);
        _container.RegisterConstant(_meta.Object);
        _container.RegisterConstant(_dialogs.Object);
        _container.RegisterConstant(_navigation.Object);
        _container.RegisterConstant(_car.Object);
        _container.RegisterConstant(Mock.Of<IOnBoardingService>());
        IoCContainer.ConfigureContainer(_container);
    }

    [TearDown]
    public void TearDown() => _database.Dispose();

    private void VerifyRatingAsked(Times times) =>
        _dialogs.Verify(d => d.ShowPublicationRatingView(_ebookId, Constants.Views.PlayerView), times);

    [Test]
    public void AudiobookPlayedToItsEnd_WhileThePlayerIsShown_IsMarkedRead_AndItsRatingIsAskedOnce()
    {
        using var handler = new AudioEndedHandler(_container);

        AudioPositionEvents.AudioEnded.Publish(EbookRemoteId, AudiobookRemoteId);
        AudioPositionEvents.AudioEnded.Publish(EbookRemoteId, AudiobookRemoteId);

        _meta.Verify(m => m.MarkAsRead(_audiobookId));
        VerifyRatingAsked(Times.Once());
    }

    [Test]
    public void AudiobookEnded_WhileThePlayerIsNotShown_IsMarkedRead_AndTheRatingIsAskedWhenThePlayerComesBack()
    {
        _navigation.Setup(n => n.IsPlayerVisible()).Returns(false);
        using var ended = new AudioEndedHandler(_container);
        using var resumed = new PlayerResumeHandler(_container);

        AudioPositionEvents.AudioEnded.Publish(EbookRemoteId, AudiobookRemoteId);
        _meta.Verify(m => m.MarkAsRead(_audiobookId));
        VerifyRatingAsked(Times.Never());
        _ebook.Setup(e => e.EndDate).Returns(DateTimeOffset.Now.Some());
        PlayerViewEvents.PlayerResume.Publish(_ebookId);

        VerifyRatingAsked(Times.Once());
    }

    [Test]
    public void PlayerComesBack_BeforeTheBookEnded_NoRatingIsAsked()
    {
        using var handler = new PlayerResumeHandler(_container);

        PlayerViewEvents.PlayerResume.Publish(_ebookId);

        VerifyRatingAsked(Times.Never());
    }

    [Test]
    public void AudiobookEnded_WhileACarInterfaceIsConnected_NoRatingIsAsked_NorMarkedAsAsked()
    {
        _car.Setup(c => c.IsCarInterfaceConnected).Returns(true);
        using var handler = new AudioEndedHandler(_container);

        AudioPositionEvents.AudioEnded.Publish(EbookRemoteId, AudiobookRemoteId);

        VerifyRatingAsked(Times.Never());
        Assert.IsFalse(_ratingAsked);
    }
}

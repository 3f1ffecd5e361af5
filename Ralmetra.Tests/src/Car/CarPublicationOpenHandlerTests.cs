/*
 * Unit tests that fix how a car-facing open handler maps a publication to a single
 * CarPublicationStatus. Each test builds Moq mocks of a publication (ebook, audiobook, or
 * synchrobook with a linked counterpart) and sets subscription answers on the shared
 * _unlimitedInfo mock. It then constructs a TestMediaPublicationOpenHandler from _container, calls
 * GetPublicationStatus once and asserts the returned status. Per-test state lives in the instance
 * fields, and TearDown disposes the realm and its fake config after every test.
 */
using Ralmetra.Car;
using Moq;
using NUnit.Framework;
using Optional;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.Db.Unlimited.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Tests.Utils;
using Realms;
using System;
using System.Collections.Generic;
using Ralmetra.Core.Utils.Client;
using PublicationLicenseState = Ralmetra.Mobile.Db.Publications.PublicationLicenseState;

namespace Ralmetra.Tests.Car;

[TestFixture]
public class CarPublicationOpenHandlerTests
{
    /// <summary>
    /// Readonly and set to the shared Instance, so every test in the fixture holds the same
    /// schedule provider object.
    /// </summary>
    private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;

    private Mock<IRealmFactory> _realmFactory;
    /// <summary>
    /// Each test sets up CanReadUnlimited, GetUnlimitedAccess, CanAccessAudio,
    /// CanAccessSingleAudiobook and IsLibrary on this mock to steer the subscription branch of the
    /// status decision.
    /// </summary>
    private Mock<IUnlimitedInfo> _unlimitedInfo;
    private Mock<IUnlimitedInfoRepository> _unlimitedInfoRepository;
    /// <summary>
    /// Every test passes this container to the TestMediaPublicationOpenHandler constructor; it is
    /// the handler's only constructor argument.
    /// </summary>
    private IContainer _container;
    /// <summary>
    /// Disposed in TearDown after the realm.
    /// </summary>
    private FakeRealmConfig _fakeRealmConfig;
    /// <summary>
    /// Disposed in TearDown before the fake config.
    /// </summary>
    private Realm _realm;

    /// <summary>
    /// Runs after each test. The realm is disposed first, then the fake config, so the config is
    /// still alive while the realm instance is being closed.
    /// </summary>
    [TearDown]
    public void TearDown()
    {
        _realm.Dispose();
        _fakeRealmConfig.Dispose();
    }

    /// <summary>
    /// A synchrobook in audio presentation mode whose own audio is not downloaded is expected to
    /// report AudioContentNotDownloaded. No linked audiobook or chapters are set up, so the
    /// expectation rests on HasAudioContentDownloaded being false.
    /// </summary>
    [Test]
    public void GetPublicationStatus_WhenSynchrobookAudioContentNotDownloaded_ReturnsAudioContentNotDownloaded()
    {
        // given
        _unlimitedInfo.SetupGet(x => x.IsLibrary).Returns(false);
        var synchroBook = new Mock<IPublication>();
        synchroBook.SetupGet(x => x.HasAudioContentDownloaded).Returns(false);
        synchroBook.SetupGet(x => x.IsUnlimited).Returns(false);
        synchroBook.SetupGet(x => x.IsSynchrobook).Returns(true);
        synchroBook.SetupGet(x => x.IsEbook).Returns(true);
        // PresentationMode is an Option, so Audio.Some() is a present value, distinct from an
        // empty option meaning no mode.
        synchroBook.SetupGet(x => x.PresentationMode).Returns(PresentationMode.Audio.Some());
        synchroBook.SetupGet(x => x.IsAudio).Returns(false);
        synchroBook.Setup(x => x.CheckLicenseState()).Returns(PublicationLicenseState.Valid);
        var sut = new TestMediaPublicationOpenHandler(_container);

        // when
        var result = sut.GetPublicationStatus(synchroBook.Object);

        // then
        Assert.AreEqual(CarPublicationStatus.AudioContentNotDownloaded, result);
    }

    /// <summary>
    /// A synchrobook whose linked audiobook has one downloaded chapter is expected to report
    /// CanBeOpened, even though the chapter and audio data sit on the linked audiobook rather than
    /// on the ebook.
    /// </summary>
    [Test]
    public void GetPublicationStatus_WhenSynchrobookChapterDownloaded_ReturnsCanBeOpened()
    {
        // given
        _unlimitedInfo.SetupGet(x => x.IsLibrary).Returns(false);
        // One chapter at FileIndex 0 marked downloaded is the smallest chapter list that still
        // contains playable audio.
        var audiobookChapter = new Mock<IAudioChapter>();
        audiobookChapter.SetupGet(x => x.FileIndex).Returns(0);
        audiobookChapter.SetupGet(x => x.IsDownloaded).Returns(true);
        var chapters = new List<IAudioChapter> { audiobookChapter.Object };

        var audiobook = new Mock<IAudiobook>();
        // OpenPosition is empty, so there is no saved position to resume from.
        audiobook.SetupGet(x => x.OpenPosition).Returns(Option.None<long>());
        audiobook.SetupGet(x => x.Chapters).Returns(chapters);
        audiobook.SetupGet(x => x.IsSynchrobook).Returns(false);
        audiobook.SetupGet(x => x.IsUnlimited).Returns(false);
        audiobook.SetupGet(x => x.IsEbook).Returns(false);
        audiobook.SetupGet(x => x.IsAudio).Returns(true);
        // Passing the method group Option.None<IEbook> picks Moq's function overload, so each read
        // of LinkedEbook calls it and gets an empty option.
        audiobook.SetupGet(x => x.LinkedEbook).Returns(Option.None<IEbook>);
        audiobook.Setup(x => x.CheckLicenseState()).Returns(PublicationLicenseState.Valid);

        var synchroBook = new Mock<IEbook>();
        synchroBook.SetupGet(x => x.HasAudioContentDownloaded).Returns(true);
        synchroBook.SetupGet(x => x.OpenPosition).Returns(Option.None<long>());
        synchroBook.SetupGet(x => x.IsSynchrobook).Returns(true);
        synchroBook.SetupGet(x => x.IsUnlimited).Returns(false);
        synchroBook.SetupGet(x => x.IsEbook).Returns(true);
        synchroBook.SetupGet(x => x.IsAudio).Returns(false);
        synchroBook.SetupGet(x => x.PresentationMode).Returns(PresentationMode.Audio.Some());
        // Links the ebook to the audiobook mock above, which carries the downloaded chapter list.
        synchroBook.SetupGet(x => x.LinkedAudiobook).Returns(audiobook.Object.Some());
        synchroBook.Setup(x => x.CheckLicenseState()).Returns(PublicationLicenseState.Valid);
        var sut = new TestMediaPublicationOpenHandler(_container);

        // when
        var result = sut.GetPublicationStatus(synchroBook.Object);

        // then
        Assert.AreEqual(CarPublicationStatus.CanBeOpened, result);
    }

    /// <summary>
    /// A plain retail audiobook with no linked ebook and one downloaded chapter is expected to
    /// report CanBeOpened.
    /// </summary>
    [Test]
    public void GetPublicationStatus_WhenAudiobookChapterDownloaded_ReturnsCanBeOpened()
    {
        // given
        _unlimitedInfo.SetupGet(x => x.IsLibrary).Returns(false);
        var audiobookChapter = new Mock<IAudioChapter>();
        audiobookChapter.SetupGet(x => x.FileIndex).Returns(0);
        audiobookChapter.SetupGet(x => x.IsDownloaded).Returns(true);
        var chapters = new List<IAudioChapter> { audiobookChapter.Object };

        var audiobook = new Mock<IAudiobook>();
        audiobook.SetupGet(x => x.OpenPosition).Returns(Option.None<long>());
        audiobook.SetupGet(x => x.HasAudioContentDownloaded).Returns(true);
        audiobook.SetupGet(x => x.Chapters).Returns(chapters);
        audiobook.SetupGet(x => x.IsSynchrobook).Returns(false);
        audiobook.SetupGet(x => x.IsUnlimited).Returns(false);
        audiobook.SetupGet(x => x.IsEbook).Returns(false);
        audiobook.SetupGet(x => x.IsAudio).Returns(true);
        audiobook.SetupGet(x => x.LinkedEbook).Returns(Option.None<IEbook>);
        audiobook.Setup(x => x.CheckLicenseState()).Returns(PublicationLicenseState.Valid);
        var sut = new TestMediaPublicationOpenHandler(_container);

        // when
        var result = sut.GetPublicationStatus(audiobook.Object);

        // then
        Assert.AreEqual(CarPublicationStatus.CanBeOpened, result);
    }

    /// <summary>
    /// An unlimited title that cannot be read, with access state NeedsSync, is expected to report
    /// UnlimitedNeedsSync rather than UnlimitedCannotRead.
    /// </summary>
    [Test]
    public void GetPublicationStatus_GivenUnlimitedAudiobookAndUnlimitedAccessNeedSync_ReturnsUnlimitedNeedSync()
    {
        // given
        _unlimitedInfo.Setup(x => x.CanReadUnlimited()).Returns(false);
        _unlimitedInfo.Setup(x => x.GetUnlimitedAccess()).Returns(UnlimitedAccess.NeedsSync);
        var audiobook = new Mock<IAudiobook>();
        audiobook.SetupGet(x => x.IsSynchrobook).Returns(true);
        audiobook.SetupGet(x => x.IsEbook).Returns(false);
        audiobook.SetupGet(x => x.IsUnlimited).Returns(true);
        audiobook.Setup(x => x.CheckLicenseState()).Returns(PublicationLicenseState.Valid);
        var sut = new TestMediaPublicationOpenHandler(_container);

        // when
        var result = sut.GetPublicationStatus(audiobook.Object);

        // then
        Assert.AreEqual(CarPublicationStatus.UnlimitedNeedsSync, result);
    }

    /// <summary>
    /// Runs once per listed access value; each of the three is expected to give
    /// UnlimitedCannotRead. With the test above, NeedsSync is the one denied state that maps to a
    /// different status.
    /// </summary>
    [TestCase(UnlimitedAccess.NoUnlimitedAccess)]
    [TestCase(UnlimitedAccess.ExpiredUnlimitedAccess)]
    [TestCase(UnlimitedAccess.RevokedUnlimitedAccess)]
    public void GetPublicationStatus_GivenUnlimitedAudiobookAndUnlimitedAccessDoesNotAllowRead_ReturnsUnlimitedCannotRead(
        UnlimitedAccess unlimitedAccess)
    {
        // given
        _unlimitedInfo.Setup(x => x.CanReadUnlimited()).Returns(false);
        _unlimitedInfo.Setup(x => x.GetUnlimitedAccess()).Returns(unlimitedAccess);
        var audiobook = new Mock<IAudiobook>();
        audiobook.SetupGet(x => x.IsSynchrobook).Returns(true);
        audiobook.SetupGet(x => x.IsEbook).Returns(false);
        audiobook.SetupGet(x => x.IsUnlimited).Returns(true);
        audiobook.Setup(x => x.CheckLicenseState()).Returns(PublicationLicenseState.Valid);
        var sut = new TestMediaPublicationOpenHandler(_container);

        // when
        var result = sut.GetPublicationStatus(audiobook.Object);

        // then
        Assert.AreEqual(CarPublicationStatus.UnlimitedCannotRead, result);
    }

    /// <summary>
    /// The ebook is unlimited and CanReadUnlimited is false, but its linked audiobook is retail
    /// (IsUnlimited false) with a downloaded chapter. The expected CanBeOpened means the retail
    /// link is expected to be playable despite the missing unlimited read rights.
    /// </summary>
    [Test]
    public void
        GetPublicationStatus_GivenUnlimitedEbookWithLinkedRetailAudiobookAndUnlimitedAccessDoesNotAllowRead_ReturnsCanBeOpened()
    {
        // given
        _unlimitedInfo.Setup(x => x.CanReadUnlimited()).Returns(false);
        _unlimitedInfo.SetupGet(x => x.IsLibrary).Returns(false);
        var audiobookChapter = new Mock<IAudioChapter>();
        audiobookChapter.SetupGet(x => x.FileIndex).Returns(0);
        audiobookChapter.SetupGet(x => x.IsDownloaded).Returns(true);
        var chapters = new List<IAudioChapter> { audiobookChapter.Object };

        var audiobook = new Mock<IAudiobook>();
        audiobook.SetupGet(x => x.OpenPosition).Returns(Option.None<long>());
        audiobook.SetupGet(x => x.HasAudioContentDownloaded).Returns(true);
        audiobook.SetupGet(x => x.Chapters).Returns(chapters);
        audiobook.SetupGet(x => x.IsEbook).Returns(false);
        audiobook.SetupGet(x => x.IsAudio).Returns(true);
        // This false is what makes the linked audiobook retail; the unlimited flag is only on the
        // ebook.
        audiobook.SetupGet(x => x.IsUnlimited).Returns(false);
        audiobook.Setup(x => x.CheckLicenseState()).Returns(PublicationLicenseState.Valid);

        var synchroBook = new Mock<IEbook>();
        synchroBook.SetupGet(x => x.IsUnlimited).Returns(true);
        synchroBook.SetupGet(x => x.IsEbook).Returns(true);
        synchroBook.SetupGet(x => x.IsAudio).Returns(false);
        synchroBook.SetupGet(x => x.LinkedAudiobook).Returns(audiobook.Object.Some());
        synchroBook.Setup(x => x.CheckLicenseState()).Returns(PublicationLicenseState.Valid);
        var sut = new TestMediaPublicationOpenHandler(_container);

        // when
        var result = sut.GetPublicationStatus(synchroBook.Object);

        // then
        Assert.AreEqual(CarPublicationStatus.CanBeOpened, result);
    }

    /// <summary>
    /// The Values attribute runs this test twice, with CanReadUnlimited false and true. A retail
    /// ebook with no linked audiobook and no downloaded audio is expected to give
    /// AudioContentNotDownloaded both times, so the subscription answer does not change the result.
    /// </summary>
    [Test]
    public void GetPublicationStatus_GivenRetailEbookWithoutLinkedAudiobook_ReturnsAudioContentNotDownloaded(
        [Values(false, true)] bool canReadUnlimited)
    {
        // given
        _unlimitedInfo.Setup(x => x.CanReadUnlimited()).Returns(canReadUnlimited);
        _unlimitedInfo.SetupGet(x => x.IsLibrary).Returns(false);
        var synchroBook = new Mock<IEbook>();
        synchroBook.SetupGet(x => x.IsUnlimited).Returns(false);
        synchroBook.SetupGet(x => x.IsEbook).Returns(true);
        synchroBook.SetupGet(x => x.IsAudio).Returns(false);
        synchroBook.SetupGet(x => x.HasAudioContentDownloaded).Returns(false);
        // An empty LinkedAudiobook leaves the ebook's own HasAudioContentDownloaded as the only
        // audio source.
        synchroBook.SetupGet(x => x.LinkedAudiobook).Returns(Option.None<IAudiobook>());
        synchroBook.Setup(x => x.CheckLicenseState()).Returns(PublicationLicenseState.Valid);
        var sut = new TestMediaPublicationOpenHandler(_container);

        // when
        var result = sut.GetPublicationStatus(synchroBook.Object);

        // then
        Assert.AreEqual(CarPublicationStatus.AudioContentNotDownloaded, result);
    }

    /// <summary>
    /// An unlimited ebook in Audio presentation mode, readable but with CanAccessAudio and
    /// CanAccessSingleAudiobook both false, is expected to report UnlimitedCannotPlay.
    /// </summary>
    [Test]
    public void GetPublicationStatus_GivenUnlimitedEbookWithAudioPresentationModeAndNoAudioUnlimitedAccess_ReturnsUnlimitedCannotPlay()
    {
        // given
        _unlimitedInfo.Setup(x => x.CanReadUnlimited()).Returns(true);
        _unlimitedInfo.SetupGet(x => x.CanAccessAudio).Returns(false);
        _unlimitedInfo.SetupGet(x => x.CanAccessSingleAudiobook).Returns(false);
        var synchroBook = new Mock<IEbook>();
        synchroBook.SetupGet(x => x.IsUnlimited).Returns(true);
        synchroBook.SetupGet(x => x.IsEbook).Returns(true);
        synchroBook.SetupGet(x => x.IsAudio).Returns(false);
        synchroBook.SetupGet(x => x.PresentationMode).Returns(PresentationMode.Audio.Some());
        synchroBook.Setup(x => x.CheckLicenseState()).Returns(PublicationLicenseState.Valid);
        var sut = new TestMediaPublicationOpenHandler(_container);

        // when
        var result = sut.GetPublicationStatus(synchroBook.Object);

        // then
        Assert.AreEqual(CarPublicationStatus.UnlimitedCannotPlay, result);
    }

    /// <summary>
    /// Same access answers as the test above, but with Epub presentation mode. The expected
    /// AudioContentNotDownloaded shows the missing audio rights are expected to matter only in
    /// Audio mode; in Epub mode the check falls through to the download state.
    /// </summary>
    [Test]
    public void GetPublicationStatus_GivenUnlimitedEbookWithEpubPresentationMode_ReturnsAudioContentNotDownloaded()
    {
        // given
        _unlimitedInfo.Setup(x => x.CanReadUnlimited()).Returns(true);
        _unlimitedInfo.SetupGet(x => x.CanAccessAudio).Returns(false);
        _unlimitedInfo.SetupGet(x => x.CanAccessSingleAudiobook).Returns(false);
        _unlimitedInfo.SetupGet(x => x.IsLibrary).Returns(false);
        var synchroBook = new Mock<IEbook>();
        synchroBook.SetupGet(x => x.IsUnlimited).Returns(true);
        synchroBook.SetupGet(x => x.IsEbook).Returns(true);
        synchroBook.SetupGet(x => x.IsAudio).Returns(false);
        synchroBook.SetupGet(x => x.PresentationMode).Returns(PresentationMode.Epub.Some());
        synchroBook.SetupGet(x => x.HasAudioContentDownloaded).Returns(false);
        synchroBook.SetupGet(x => x.LinkedAudiobook).Returns(Option.None<IAudiobook>());
        synchroBook.Setup(x => x.CheckLicenseState()).Returns(PublicationLicenseState.Valid);
        var sut = new TestMediaPublicationOpenHandler(_container);

        // when
        var result = sut.GetPublicationStatus(synchroBook.Object);

        // then
        Assert.AreEqual(CarPublicationStatus.AudioContentNotDownloaded, result);
    }

    /// <summary>
    /// An unlimited audiobook with both audio access flags false is expected to report
    /// UnlimitedCannotPlay.
    /// </summary>
    [Test]
    public void GetPublicationStatus_GivenUnlimitedAudiobookAndNoAudioUnlimitedAccess_ReturnsUnlimitedCannotPlay()
    {
        // given
        _unlimitedInfo.Setup(x => x.CanReadUnlimited()).Returns(true);
        _unlimitedInfo.SetupGet(x => x.CanAccessAudio).Returns(false);
        _unlimitedInfo.SetupGet(x => x.CanAccessSingleAudiobook).Returns(false);
        var synchroBook = new Mock<IAudiobook>();
        synchroBook.SetupGet(x => x.IsEbook).Returns(false);
        synchroBook.SetupGet(x => x.IsAudio).Returns(true);
        synchroBook.SetupGet(x => x.IsUnlimited).Returns(true);
        synchroBook.SetupGet(x => x.LinkedEbook).Returns(Option.None<IEbook>());
        synchroBook.Setup(x => x.CheckLicenseState()).Returns(PublicationLicenseState.Valid);
        var sut = new TestMediaPublicationOpenHandler(_container);

        // when
        var result = sut.GetPublicationStatus(synchroBook.Object);

        // then
        Assert.AreEqual(CarPublicationStatus.UnlimitedCannotPlay, result);
    }

    /// <summary>
    /// CanAccessAudio is true here but CanAccessSingleAudiobook is false, and the result is still
    /// UnlimitedCannotPlay, so one audio flag alone is not expected to be enough.
    /// </summary>
    [Test]
    public void GetPublicationStatus_GivenUnlimitedAudiobookAndNoSingleAudioUnlimitedAccess_ReturnsUnlimitedCannotPlay()
    {
        // given
        _unlimitedInfo.Setup(x => x.CanReadUnlimited()).Returns(true);
        _unlimitedInfo.SetupGet(x => x.CanAccessAudio).Returns(true);
        _unlimitedInfo.SetupGet(x => x.CanAccessSingleAudiobook).Returns(false);
        var synchroBook = new Mock<IAudiobook>();
        synchroBook.SetupGet(x => x.IsEbook).Returns(false);
        synchroBook.SetupGet(x => x.IsAudio).Returns(true);
        synchroBook.SetupGet(x => x.IsUnlimited).Returns(true);
        synchroBook.SetupGet(x => x.LinkedEbook).Returns(Option.None<IEbook>());
        synchroBook.Setup(x => x.CheckLicenseState()).Returns(PublicationLicenseState.Valid);
        var sut = new TestMediaPublicationOpenHandler(_container);

        // when
        var result = sut.GetPublicationStatus(synchroBook.Object);

        // then
        Assert.AreEqual(CarPublicationStatus.UnlimitedCannotPlay, result);
    }

    /// <summary>
    /// An unlimited audiobook with a linked ebook and CanAccessAudio false is still expected to
    /// report UnlimitedCannotPlay. Having a linked ebook is not expected to grant playback.
    /// </summary>
    [Test]
    public void GetPublicationStatus_GivenUnlimitedAudiobookWithLinkedEbookAndNoAudioUnlimitedAccess_ReturnsUnlimitedCannotPlay()
    {
        // given
        _unlimitedInfo.Setup(x => x.CanReadUnlimited()).Returns(true);
        _unlimitedInfo.SetupGet(x => x.CanAccessAudio).Returns(false);
        // The linked ebook mock has no setups; the test needs only that LinkedEbook holds a value.
        var linkedEbook = new Mock<IEbook>();
        var synchroBook = new Mock<IAudiobook>();
        synchroBook.SetupGet(x => x.IsEbook).Returns(false);
        synchroBook.SetupGet(x => x.IsAudio).Returns(true);
        synchroBook.SetupGet(x => x.IsUnlimited).Returns(true);
        // Some is bound as a method group on the ebook object, so Moq calls it on each read and
        // wraps the same ebook in a present option.
        synchroBook.SetupGet(x => x.LinkedEbook).Returns(linkedEbook.Object.Some);
        synchroBook.Setup(x => x.CheckLicenseState()).Returns(PublicationLicenseState.Valid);
        var sut = new TestMediaPublicationOpenHandler(_container);

        // when
        var result = sut.GetPublicationStatus(synchroBook.Object);

        // then
        Assert.AreEqual(CarPublicationStatus.UnlimitedCannotPlay, result);
    }

    /// <summary>
    /// Both audio access flags are true, IsLibrary is false and one chapter is downloaded, so the
    /// expected CanBeOpened is the positive counterpart of the unlimited audiobook tests above.
    /// Compared with the test at 304, only CanAccessSingleAudiobook differs among the access flags.
    /// </summary>
    [Test]
    public void GetPublicationStatus_GivenUnlimitedAudiobookAndAudioUnlimitedAccess_ReturnsCanBeOpened()
    {
        // given
        _unlimitedInfo.Setup(x => x.CanReadUnlimited()).Returns(true);
        _unlimitedInfo.SetupGet(x => x.CanAccessAudio).Returns(true);
        _unlimitedInfo.SetupGet(x => x.CanAccessSingleAudiobook).Returns(true);
        _unlimitedInfo.SetupGet(x => x.IsLibrary).Returns(false);
        var audiobookChapter = new Mock<IAudioChapter>();
        audiobookChapter.SetupGet(x => x.FileIndex).Returns(0);
        audiobookChapter.SetupGet(x => x.IsDownloaded).Returns(true);
        var chapters = new List<IAudioChapter> { audiobookChapter.Object };
        var synchroBook = new Mock<IAudiobook>();
        synchroBook.SetupGet(x => x.OpenPosition).Returns(Option.None<long>());
        synchroBook.SetupGet(x => x.Chapters).Returns(chapters);
        synchroBook.SetupGet(x => x.IsEbook).Returns(false);
        synchroBook.SetupGet(x => x.IsAudio).Returns(true);
        synchroBook.SetupGet(x => x.IsUnlimited).Returns(true);
        synchroBook.SetupGet(x => x.LinkedEbook).Returns(Option.None<IEbook>);
        synchroBook.SetupGet(x => x.HasAudioContentDownloaded).Returns(true);
        synchroBook.Setup(x => x.CheckLicenseState()).Returns(PublicationLicenseState.Valid);
        var sut = new TestMediaPublicationOpenHandler(_container);

        // when
        var result = sut.GetPublicationStatus(synchroBook.Object);

        // then
        Assert.AreEqual(CarPublicationStatus.CanBeOpened, result);
    }

    /// <summary>
    /// A null publication is expected to throw ArgumentNullException. No mocks are set up because
    /// the argument check comes before any publication or subscription data is read.
    /// </summary>
    [Test]
    public void GetPublicationStatus_GivenNullPublication_ThrowsArgumentNullException()
    {
        // given
        var sut = new TestMediaPublicationOpenHandler(_container);

        // when
        Assert.Throws<ArgumentNullException>(() => sut.GetPublicationStatus(null));
    }

    /// <summary>
    /// Under a library subscription (IsLibrary true), an audiobook marked as not library-unlimited
    /// is expected to report UnlimitedCannotPlay. This holds even though reading and
    /// single-audiobook access are allowed and the audio is downloaded.
    /// </summary>
    [Test]
    public void GetPublicationStatus_WhenUnlimitedAudiobookIsNotAvailableInLibrarySubscription_ReturnsUnlimitedCannotPlay()
    {
        // given
        _unlimitedInfo.Setup(x => x.CanReadUnlimited()).Returns(true);
        // NotAvailable is the access state paired with the library case.
        _unlimitedInfo.Setup(x => x.GetUnlimitedAccess()).Returns(UnlimitedAccess.NotAvailable);
        _unlimitedInfo.SetupGet(x => x.IsLibrary).Returns(true);
        _unlimitedInfo.SetupGet(x => x.CanAccessSingleAudiobook).Returns(true);
        var synchroBook = new Mock<IAudiobook>();
        synchroBook.SetupGet(x => x.OpenPosition).Returns(Option.None<long>());
        synchroBook.SetupGet(x => x.HasAudioContentDownloaded).Returns(true);
        synchroBook.SetupGet(x => x.IsEbook).Returns(false);
        synchroBook.SetupGet(x => x.IsAudio).Returns(true);
        synchroBook.SetupGet(x => x.IsUnlimited).Returns(true);
        // IsLibraryUnlimited is an Option<bool>; Some(false) is an explicit no, which differs from
        // an empty option.
        synchroBook.SetupGet(x => x.IsLibraryUnlimited).Returns(false.Some());
        synchroBook.SetupGet(x => x.LinkedEbook).Returns(Option.None<IEbook>);
        synchroBook.Setup(x => x.CheckLicenseState()).Returns(PublicationLicenseState.Valid);
        var sut = new TestMediaPublicationOpenHandler(_container);

        // when
        var result = sut.GetPublicationStatus(synchroBook.Object);

        // then
        Assert.AreEqual(CarPublicationStatus.UnlimitedCannotPlay, result);
    }

    /// <summary>
    /// With only CheckLicenseState set to Expired and nothing configured on _unlimitedInfo, the
    /// expected BookLicenseIsExpired shows that an expired license alone decides the status.
    /// </summary>
    [Test]
    public void GetPublicationStatus_BookLicenseIsExpired_ReturnsBookLicenseIsExpired()
    {
        // given
        var synchroBook = new Mock<IAudiobook>();
        // On this loose mock, every other member keeps Moq's default, so none of those defaults
        // may change the outcome.
        synchroBook.Setup(x => x.CheckLicenseState()).Returns(PublicationLicenseState.Expired);
        var sut = new TestMediaPublicationOpenHandler(_container);

        // when
        var result = sut.GetPublicationStatus(synchroBook.Object);

        // then
        Assert.AreEqual(CarPublicationStatus.BookLicenseIsExpired, result);
    }

    /// <summary>
    /// Every subscription flag allows playback, yet a NotAvailableForDownload license is expected
    /// to yield BookLicenseNotAvailableForDownload, so the license state is expected to override
    /// the access answers.
    /// </summary>
    [Test]
    public void GetPublicationStatus_BookLicenseNotAvailableForDownload_ReturnsBookLicenseNotAvailableForDownload()
    {
        // given
        _unlimitedInfo.Setup(x => x.CanReadUnlimited()).Returns(true);
        _unlimitedInfo.SetupGet(x => x.CanAccessAudio).Returns(true);
        _unlimitedInfo.SetupGet(x => x.CanAccessSingleAudiobook).Returns(true);
        _unlimitedInfo.SetupGet(x => x.IsLibrary).Returns(false);
        var synchroBook = new Mock<IAudiobook>();
        synchroBook.SetupGet(x => x.HasAudioContentDownloaded).Returns(false);
        synchroBook.SetupGet(x => x.IsEbook).Returns(false);
        synchroBook.SetupGet(x => x.IsAudio).Returns(true);
        synchroBook.SetupGet(x => x.IsUnlimited).Returns(true);
        synchroBook.SetupGet(x => x.IsLibraryUnlimited).Returns(false.Some());
        synchroBook.SetupGet(x => x.LinkedEbook).Returns(Option.None<IEbook>);
        // This setup is the only difference that turns an otherwise openable unlimited audiobook
        // into the license-specific status.
        synchroBook.Setup(x => x.CheckLicenseState()).Returns(PublicationLicenseState.NotAvailableForDownload);
        var sut = new TestMediaPublicationOpenHandler(_container);

        // when
        var result = sut.GetPublicationStatus(synchroBook.Object);

        // then
        Assert.AreEqual(CarPublicationStatus.BookLicenseNotAvailableForDownload, result);
    }

    /// <summary>
    /// Returns the IUnlimitedInfoRepository instance that Moq generates for
    /// _unlimitedInfoRepository, so any setups made on that mock apply to the returned object.
    /// </summary>
    private IUnlimitedInfoRepository GivenUnlimitedInfoRepository()
    {
        return _unlimitedInfoRepository.Object;
    }
}

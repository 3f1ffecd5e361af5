/*
 * Tests for PlaybackCoverLoader, which is built from a dependency container and asked for the
 * square cover info of a playback service. SetUp creates a DryIoc container, a realm factory over
 * a fake realm config, and strict mocks for playback, covers and publication repositories. It
 * registers them all as constants and then makes the container the global one through
 * IoCContainer.ConfigureContainer. Each test builds the loader from that container, and TearDown
 * disposes the realm opened in SetUp.
 */
using System;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Player;
using Ralmetra.Publication;
using Moq;
using NUnit.Framework;
using Optional;
using Realms;

namespace Ralmetra.Tests.Player;

[TestFixture]
public class PlaybackCoverLoaderTests
{
    private IContainer _container = null!;
    private IRealmFactory _realmFactory = null!;
    private FakeRealmConfig _fakeRealmConfig = null!;
    private Realm _realm = null!;
    private Mock<IRalmetraPlaybackService> _playbackService = null!;
    private Mock<ICoverService> _coverService = null!;
    private Mock<IPublicationRepository> _publicationRepository = null!;
    private Mock<IReadRepository<IPublication>> _publicationReadRepository = null!;

    [SetUp]
    public void SetUp()
    {
        // A new container per test, so registrations from one test never reach the next.
        _container = new DryIocAdapter();
        _fakeRealmConfig = new FakeRealmConfig();
        // A real realm factory over the fake config, so realm access works without mocking the
        // database layer.
        _realmFactory = RealmFactory.Create(_fakeRealmConfig);

        // Strict mocks throw on any member that has no setup, so a test fails if the loader reads
        // playback state it was not given.
        _playbackService = new Mock<IRalmetraPlaybackService>(MockBehavior.Strict);
        _coverService = new Mock<ICoverService>(MockBehavior.Strict);
        // SetupAllProperties lets properties be stored and read back on the strict mock, while its
        // methods still throw unless set up.
        _coverService.SetupAllProperties();

        _publicationRepository = new Mock<IPublicationRepository>(MockBehavior.Strict);
        _publicationRepository.SetupAllProperties();

        _publicationReadRepository = new Mock<IReadRepository<IPublication>>(MockBehavior.Strict);
        _publicationReadRepository.SetupAllProperties();

        // Each registration hands out the same instance on every resolve, so the loader sees
        // exactly these mocks.
        _container.RegisterConstant<IRealmFactory>(_realmFactory);
        _container.RegisterConstant<IRalmetraPlaybackService>(_playbackService.Object);
        _container.RegisterConstant<ICoverService>(_coverService.Object);
        _container.RegisterConstant<IPublicationRepository>(_publicationRepository.Object);
        _container.RegisterConstant<IReadRepository<IPublication>>(_publicationReadRepository.Object);

        // Opened here and kept in a field so TearDown can dispose it after each test.
        _realm = _realmFactory.GetInstance();

        // Makes this container the global one, so code that resolves through IoCContainer gets the
        // same registrations as the container passed to the loader.
        IoCContainer.ConfigureContainer(_container);
    }

    [TearDown]
    public void TearDown()
    {
        // The realm is disposed before the fake config it was opened with.
        _realm.Dispose();
        _fakeRealmConfig.Dispose();
    }

    [Test]
    public void LoadSquareCoverInfo_ArgumentIsNull_ThrowsException()
    {
        var sut = new PlaybackCoverLoader(_container);
        // The null check happens before any member of the container's services is touched.
        Assert.Throws<ArgumentNullException>(() => sut.LoadSquareCoverInfo(null!));
    }

    [Test]
    public void LoadSquareCoverInfo_NothingIsPlayed_NoCoverInfo()
    {
        // Both the playing document id and the current sample are None; these are the only two
        // playback members set up, so reading any other one throws.
        _playbackService.SetupGet(x => x.PlayingDocumentId)
                        .Returns(Option.None<Guid>());

        _playbackService.SetupGet(x => x.CurrentSample)
                        .Returns(Option.None<IAudioSampleModel>());

        var sut = new PlaybackCoverLoader(_container);

        var result = sut.LoadSquareCoverInfo(_playbackService.Object);

        // With nothing playing, both the small and the large cover come back as None rather than a
        // default cover.
        Assert.AreEqual(Option.None<PublicationCover>(), result.SmallCover);
        Assert.AreEqual(Option.None<PublicationCover>(), result.LargeCover);
    }
}

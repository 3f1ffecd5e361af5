/*
 * Drives ViewerReadingSessionManager against a fake Realm and mocked repositories and progress
 * tracker, checking when UpdateWordCount reports progress and what the session counters hold.
 * SetUp builds a fresh DryIoc container, makes it global, registers the realm factory and the
 * repository mocks in it and opens a realm; TearDown disposes that realm and its fake config. The
 * tests call StartMeasuringTime, then EnteredChapter, then UpdateWordCount; leaving out either of
 * the first two steps makes UpdateWordCount return false and count no words.
 */
using System;
using System.Threading.Tasks;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Publications.Stats;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Domain.Extensions;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Viewer;
using Moq;
using NUnit.Framework;
using Optional;

namespace Ralmetra.Tests.Viewer;

[TestFixture]
public class ViewerReadingSessionManagerTests
{
    private Mock<ILogService> _logService = new Mock<ILogService>();
    private Mock<IReadRepository<IPublication>> _readRepository = null!;
    private Mock<ISettingsRepository> _settingsRepository = null!;
    private Mock<ITimeStatsRepository> _timeStatsRepository = null!;
    private Mock<IViewerBookProgressTracker> _viewerBookProgressTracker = null!;
    /// <summary>
    /// The same factory is registered in the container and passed directly to each manager.
    /// </summary>
    private IRealmFactory _realmFactory = null!;

    private Realms.Realm _realm = null!;
    private FakeRealmConfig _fakeRealmConfig = null!;

    [SetUp]
    public void SetUp()
    {
        _logService = new Mock<ILogService>();
        _logService.SetupAllProperties();

        _readRepository = new Mock<IReadRepository<IPublication>>(MockBehavior.Default);
        _settingsRepository = new Mock<ISettingsRepository>(MockBehavior.Default);
        _timeStatsRepository = new Mock<ITimeStatsRepository>(MockBehavior.Default);
        _viewerBookProgressTracker = new Mock<IViewerBookProgressTracker>(MockBehavior.Default);

        DryIocAdapter container = new DryIocAdapter();

        _fakeRealmConfig = new FakeRealmConfig();
        _realmFactory = RealmFactory.Create(_fakeRealmConfig);

        // The container is made global before it is filled; because the same instance then
        // receives the registrations, lookups through the global container see the constants added
        // below.
        Ralmetra.Mobile.IoC.IoCContainer.ConfigureContainer(container);

        container.RegisterConstant(_realmFactory);
        container.RegisterConstant(_readRepository.Object);
        container.RegisterConstant(_settingsRepository.Object);
        container.RegisterConstant(_timeStatsRepository.Object);

        // The realm opened here is kept for the whole test so that TearDown can dispose it.
        _realm = _realmFactory.GetInstance();
        // The session's start time is read from the domain's clock, the app's real one here.
        DateTimeOffsetProvider.Setup(() => DateTimeOffsetService.Instance);
    }

    [TearDown]
    public void TearDown()
    {
        // The realm is disposed before the fake config it was opened from.
        _realm.Dispose();
        _fakeRealmConfig.Dispose();
    }

    private void SetupReadRepository(IPublication ebook)
    {
        // Only this ebook's LocalId is set up; any other id gets the loose mock's default value.
        _readRepository.Setup(rr => rr.GetById(ebook.LocalId)).Returns(Option.Some(ebook));
    }

    private static IEbook CreateEbook() => PublicationMockFactory.CreateEbookMock().Object;

    private void SetupSettingsRepository() => _settingsRepository.SetupAllProperties();

    /// <summary>
    /// The tracker lets progress be reported, so only the manager's own rules decide.
    /// </summary>
    private void SetupBookProgressTracker() => _viewerBookProgressTracker
        .Setup(x => x.CheckProgress(It.IsAny<int>(), It.IsAny<int>(), It.IsAny<int>(), It.IsAny<TimeSpan>()))
        .Returns(true);
    
    private IViewerReadingSessionManager ReadingSessionManagerFactory(Guid ebookLocalId)
    {
        // Each manager is bound to one ebook id and shares the log mock, the realm factory and the
        // tracker mock.
        return new ViewerReadingSessionManager(ebookLocalId, _logService.Object, _realmFactory!, _viewerBookProgressTracker.Object);
    }

    [Test]
    public async Task StartMeasuringTime_CheckIsStarted_ReturnsTrue()
    {
        //Arrange
        SetupBookProgressTracker();

        //Act
        IViewerReadingSessionManager viewerReadingSessionManager = ReadingSessionManagerFactory(Guid.NewGuid());
        await viewerReadingSessionManager.StartMeasuringTime();

        //Assert
        Assert.IsTrue(viewerReadingSessionManager.IsStarted);
    }

    [Test]
    public async Task UpdateWordCount_NoEnteredChapter_ReturnsFalse()
    {
        //Arrange
        //Act
        IViewerReadingSessionManager viewerReadingSessionManager = ReadingSessionManagerFactory(Guid.NewGuid());
        
        //Assert
        Assert.IsFalse(await viewerReadingSessionManager.UpdateWordCount(0, 1, TimeSpan.Zero, rawValues: true));
        Assert.AreEqual(0, viewerReadingSessionManager.CurrentSessionWordsRead);
    }

    [Test]
    public async Task UpdateWordCount_NotStartedMeasuring_ReturnsFalse()
    {
        //Arrange
        IEbook ebook = CreateEbook();

        SetupReadRepository(ebook);

        IViewerReadingSessionManager viewerReadingSessionManager = ReadingSessionManagerFactory(ebook.LocalId);

        // The chapter is entered without a prior StartMeasuringTime, and UpdateWordCount is
        // expected to refuse and leave the word count at 0.
        viewerReadingSessionManager.EnteredChapter(0, 5);

        //Assert
        Assert.IsFalse(await viewerReadingSessionManager.UpdateWordCount(0, 4, TimeSpan.Zero, rawValues: true));
        Assert.AreEqual(0, viewerReadingSessionManager.CurrentSessionWordsRead);
    }

    [Test]
    public async Task UpdateWordCount_TooShortReading_ReturnsFalse()
    {
        //Arrange
        IEbook ebook = CreateEbook();

        // With every other step done, 60 seconds of reading still makes UpdateWordCount return
        // false.
        TimeSpan readingTime = TimeSpan.FromSeconds(60);

        SetupReadRepository(ebook);
        SetupSettingsRepository();
        SetupBookProgressTracker();

        IViewerReadingSessionManager viewerReadingSessionManager = ReadingSessionManagerFactory(ebook.LocalId);

        await viewerReadingSessionManager.StartMeasuringTime();

        viewerReadingSessionManager.EnteredChapter(0, 5);

        //Assert
        Assert.IsFalse(await viewerReadingSessionManager.UpdateWordCount(0, 4, readingTime, rawValues: true));
        // The session still records the 5 words and the 60 seconds, even though false was
        // returned.
        Assert.AreEqual(5, viewerReadingSessionManager.CurrentSessionWordsRead);
        Assert.AreEqual(readingTime, viewerReadingSessionManager.CurrentSessionTimeSpent);
    }

    [Test]
    public async Task UpdateWordCount_AllConditionsMet_ReturnsTrue()
    {
        //Arrange
        IEbook ebook = CreateEbook();
        // One second more than the 60-second case is enough for UpdateWordCount to return true,
        // with the same 5 words and the time passed in.
        TimeSpan readingTime = TimeSpan.FromSeconds(61);

        SetupReadRepository(ebook);
        SetupSettingsRepository();
        SetupBookProgressTracker();

        IViewerReadingSessionManager viewerReadingSessionManager = ReadingSessionManagerFactory(ebook.LocalId);

        await viewerReadingSessionManager.StartMeasuringTime();

        viewerReadingSessionManager.EnteredChapter(0, 5);

        //Assert
        Assert.IsTrue(await viewerReadingSessionManager.UpdateWordCount(0, 4, readingTime, rawValues: true));
        Assert.AreEqual(readingTime, viewerReadingSessionManager.CurrentSessionTimeSpent);
        Assert.AreEqual(5, viewerReadingSessionManager.CurrentSessionWordsRead);
    }


    [Test]
    public async Task UpdateReadingSession_ZeroSecondsReading_SessionNotCreated()
    {
        //Arrange
        IEbook ebook = CreateEbook();
        SetupReadRepository(ebook);
        SetupBookProgressTracker();

        //Act
        IViewerReadingSessionManager viewerReadingSessionManager = ReadingSessionManagerFactory(ebook.LocalId);
        await viewerReadingSessionManager.StartMeasuringTime();
        // UpdateReadingSession follows StartMeasuringTime at once, so almost no time passes and no
        // chapter was entered; both of the ebook's time counters must stay at 0.
        await viewerReadingSessionManager.UpdateReadingSession(5);

        //Assert
        Assert.AreEqual(0, ebook.TotalTimeSpentSeconds);
        Assert.AreEqual(0, ebook.TimeSpentSeconds);
    }
}

using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Ralmetra.Dashboard;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Tests.Utils;
using Moq;
using NUnit.Framework;
using Realms;

namespace Ralmetra.Tests.Dashboard;

[TestFixture]
public class HeaderStatsServiceTests
{
    /// <summary>
    /// Moq mocks are rebuilt in Setup before every test, so setups and recorded calls never carry
    /// over between tests.
    /// </summary>
    private Mock<ITimeStatsService> _timeStatsService;
    private Mock<IPublicationRepository> _publicationRepository;
    private IContainer _container;
    private Mock<ISettingsRepository> _settingsRepository;
    /// <summary>
    /// Not registered in the container; it reaches the service only through the AppConfig property
    /// of the settings repository mock.
    /// </summary>
    private Mock<IAppConfig> _appConfig;
    private IRealmFactory _realmFactory;
    private Realms.Realm _realm;
    private FakeRealmConfig _fakeRealmConfig;

    [SetUp]
    public void Setup()
    {
        // SetupAllProperties makes plain properties keep assigned values; unset methods on these
        // loose mocks return defaults such as 0 or false.
        _publicationRepository = new Mock<IPublicationRepository>().SetupAllProperties();
        _timeStatsService = new Mock<ITimeStatsService>().SetupAllProperties();
        _settingsRepository = new Mock<ISettingsRepository>().SetupAllProperties();
        _appConfig = new Mock<IAppConfig>().SetupAllProperties();

        _fakeRealmConfig = new FakeRealmConfig();
        // The factory must exist before ConfigureContainer, because it is registered there as a
        // constant.
        _realmFactory = RealmFactory.Create(_fakeRealmConfig);

        ConfigureContainer();

        // A realm instance is opened for the test and released in TearDown.
        _realm = _realmFactory.GetInstance();
    }

    private void ConfigureContainer()
    {
        _container = new DryIocAdapter();
        // The app's own registrations are applied first, then the test's realm factory and mock
        // objects are registered on top of them.
        IoCContainer.ConfigureContainer(_container);


        _container.RegisterConstant(_realmFactory);
        _container.RegisterConstant(_timeStatsService.Object);
        _container.RegisterConstant(_publicationRepository.Object);
        _container.RegisterConstant(_settingsRepository.Object);
    }

    [TearDown]
    public void TearDown()
    {
        // The realm is disposed before the fake config that it was created from.
        _realm.Dispose();
        _fakeRealmConfig.Dispose();
    }

    [Test]
    public void ShouldOpenCatalogOnValueTapped_SomePublications_ReturnsFalse()
    {
        // Arrange
        _publicationRepository.Setup(x => x.AreThereAnyPublications()).Returns(true);
        var sut = new HeaderStatsService(_container);
        
        // Act
        var result = sut.ShouldOpenCatalogOnValueTapped();
        
        // Assert
        Assert.IsFalse(result);
        // Answering takes exactly one publication query; a cached or repeated lookup would break
        // this count.
        _publicationRepository.Verify(x => x.AreThereAnyPublications(), Times.Once);
    }
    [Test]
    public void ShouldOpenCatalogOnValueTapped_NoPublication_ReturnsTrue()
    {
        // Arrange
        _publicationRepository.Setup(x => x.AreThereAnyPublications()).Returns(false);
        // With no publications, the service should send the user to the catalog, the reverse of
        // the previous test.
        var sut = new HeaderStatsService(_container);
        
        // Act
        var result = sut.ShouldOpenCatalogOnValueTapped();
        
        // Assert
        Assert.IsTrue(result);
        _publicationRepository.Verify(x => x.AreThereAnyPublications(), Times.Once);
    }

    [Test]
    public async Task LoadInfo_SessionForToday_ReturnsTodayReading()
    {
        // Arrange
        var expectedTime = 100;
        // Today returns 100, so the first line is TodayReading and the second row contains "100".
        // The week method is not set up and would return 0, but it is not verified because today's
        // value already decides the result.
        _timeStatsService.Setup(x => x.TodaySessionsLengthInMinutes()).Returns(expectedTime);
        var sut = new HeaderStatsService(_container);
        
        // Act
        var (result, secondRow) = await sut.LoadInfo();
        
        // Assert
        Assert.AreEqual(StringResources.TodayReading, result);
        Assert.IsTrue(secondRow.Contains(expectedTime.ToString()));
        _timeStatsService.Verify(x => x.TodaySessionsLengthInMinutes(), Times.Once);
    }
    
    [Test]
    public async Task LoadInfo_SessionForWeek_ReturnsWeeklyReading()
    {
        // Arrange
        var expectedTime = 0;
        _timeStatsService.Setup(x => x.TodaySessionsLengthInMinutes()).Returns(expectedTime);
        // Returns copies the value at setup time, so today still yields 0 while the week yields
        // 200. Today's 0 makes the service fall back to the week, and the second row must contain
        // "200".
        expectedTime = 200;
        _timeStatsService.Setup(x => x.WeekSessionsLengthInMinutes()).Returns(expectedTime);
        var sut = new HeaderStatsService(_container);
        
        // Act
        var (result, secondRow) = await sut.LoadInfo();
        
        // Assert
        Assert.AreEqual(StringResources.WeeklyReading, result);
        Assert.IsTrue(secondRow.Contains(expectedTime.ToString()));
        _timeStatsService.Verify(x => x.TodaySessionsLengthInMinutes(), Times.Once);
        _timeStatsService.Verify(x => x.WeekSessionsLengthInMinutes(), Times.Once);
    }

    [Test]
    public async Task LoadInfo_NoSessionForWeekAndSomePublications_ReturnsDustOnShelves()
    {
        // Arrange
        var expectedTime = 0;
        _timeStatsService.Setup(x => x.TodaySessionsLengthInMinutes()).Returns(expectedTime);
        expectedTime = 0;
        _timeStatsService.Setup(x => x.WeekSessionsLengthInMinutes()).Returns(expectedTime);
        _publicationRepository.Setup(x => x.AreThereAnyPublications()).Returns(true);
        // Both minute counts are 0, so the login flag becomes the next branch; a logged-in user
        // with publications gets DustOnShelves and FindTimeToRead.
        _appConfig.Setup(x => x.IsUserLoggedIn).Returns(true);
        _settingsRepository.Setup(x => x.AppConfig).Returns(_appConfig.Object);
        
        var sut = new HeaderStatsService(_container);
        
        // Act
        var (result, secondRow) = await sut.LoadInfo();
        
        // Assert
        Assert.AreEqual(StringResources.DustOnShelves, result);
        Assert.AreEqual(StringResources.FindTimeToRead, secondRow);
        _timeStatsService.Verify(x => x.TodaySessionsLengthInMinutes(), Times.Once);
        _timeStatsService.Verify(x => x.WeekSessionsLengthInMinutes(), Times.Once);
        _publicationRepository.Verify(x => x.AreThereAnyPublications(), Times.Once);
        // The login flag is expected to be read exactly once per LoadInfo call.
        _appConfig.Verify(x => x.IsUserLoggedIn, Times.Once);
    }
    
     [Test]
    public async Task LoadInfo_NoSessionForWeekAndNoPublications_ReturnsShelfIsEmpty()
    {
        // Arrange
        var expectedTime = 0;
        _timeStatsService.Setup(x => x.TodaySessionsLengthInMinutes()).Returns(expectedTime);
        expectedTime = 0;
        _timeStatsService.Setup(x => x.WeekSessionsLengthInMinutes()).Returns(expectedTime);
        _publicationRepository.Setup(x => x.AreThereAnyPublications()).Returns(false);
        // With no publications at all, HasAnyLocal is consulted next; false on both leads to
        // ShelfIsEmpty and ChooseBooks.
        _publicationRepository.Setup(x => x.HasAnyLocal()).Returns(false);
        _appConfig.Setup(x => x.IsUserLoggedIn).Returns(true);
        _settingsRepository.Setup(x => x.AppConfig).Returns(_appConfig.Object);
        
        var sut = new HeaderStatsService(_container);
        
        // Act
        var (result, secondRow) = await sut.LoadInfo();
        
        // Assert
        Assert.AreEqual(StringResources.ShelfIsEmpty, result);
        Assert.AreEqual(StringResources.ChooseBooks, secondRow);
        _timeStatsService.Verify(x => x.TodaySessionsLengthInMinutes(), Times.Once);
        _timeStatsService.Verify(x => x.WeekSessionsLengthInMinutes(), Times.Once);
        _publicationRepository.Verify(x => x.AreThereAnyPublications(), Times.Once);
        // For a logged-in user, the local check still runs once after AreThereAnyPublications
        // returns false.
        _publicationRepository.Verify(x => x.HasAnyLocal(), Times.Once);
        _appConfig.Verify(x => x.IsUserLoggedIn, Times.Once);
    }
     
     [Test]
     public void LoadInfo_ErrorOccur_ThrowsException()
     {
         // Arrange
         _timeStatsService.Setup(x => x.TodaySessionsLengthInMinutes()).Throws<Exception>();
         // The exception is thrown from the first step of the decision chain, before any other
         // collaborator is needed.
         var sut = new HeaderStatsService(_container);
         
         // Act 
         
         // Assert
         Assert.Throws<Exception>(() =>
         {
             // Subscribe with no error handler rethrows the error, and the assertion expects that
             // to happen inside this call rather than later on another thread.
             sut.LoadInfo().Subscribe();
         });
     }
     
     
    [Test]
    public async Task LoadInfo_IsUserNotLoggedInAndHasLocalOnly_ReturnsDustOnShelves()
    {
        // Arrange
        var expectedTime = 0;
        _timeStatsService.Setup(x => x.TodaySessionsLengthInMinutes()).Returns(expectedTime);
        expectedTime = 0;
        _timeStatsService.Setup(x => x.WeekSessionsLengthInMinutes()).Returns(expectedTime);
        // For a user who is not logged in, AreThereAnyPublications must not be called at all. Only
        // HasAnyLocal decides, and true here gives DustOnShelves.
        _publicationRepository.Setup(x => x.AreThereAnyPublications()).Returns(false);
        _publicationRepository.Setup(x => x.HasAnyLocal()).Returns(true);
        _appConfig.Setup(x => x.IsUserLoggedIn).Returns(false);
        _settingsRepository.Setup(x => x.AppConfig).Returns(_appConfig.Object);
        
        var sut = new HeaderStatsService(_container);
        
        // Act
        var (result, secondRow) = await sut.LoadInfo();
        
        // Assert
        Assert.AreEqual(StringResources.DustOnShelves, result);
        Assert.AreEqual(StringResources.FindTimeToRead, secondRow);
        _timeStatsService.Verify(x => x.TodaySessionsLengthInMinutes(), Times.Once);
        _timeStatsService.Verify(x => x.WeekSessionsLengthInMinutes(), Times.Once);
        // Times.Never proves the logged-out path skips the general publication query.
        _publicationRepository.Verify(x => x.AreThereAnyPublications(), Times.Never);
        _publicationRepository.Verify(x => x.HasAnyLocal(), Times.Once);
        _appConfig.Verify(x => x.IsUserLoggedIn, Times.Once);
    }
    
     [Test]
    public async Task LoadInfo_IsUserNotLoggedInAndHasNoLocalOnly_ReturnsShelfIsEmpty()
    {
        // Arrange
        var expectedTime = 0;
        _timeStatsService.Setup(x => x.TodaySessionsLengthInMinutes()).Returns(expectedTime);
        expectedTime = 0;
        _timeStatsService.Setup(x => x.WeekSessionsLengthInMinutes()).Returns(expectedTime);
        _publicationRepository.Setup(x => x.AreThereAnyPublications()).Returns(false);
        // Logged out with no local publications, the same fallback yields ShelfIsEmpty and
        // ChooseBooks.
        _publicationRepository.Setup(x => x.HasAnyLocal()).Returns(false);
        _appConfig.Setup(x => x.IsUserLoggedIn).Returns(false);
        _settingsRepository.Setup(x => x.AppConfig).Returns(_appConfig.Object);
        
        var sut = new HeaderStatsService(_container);
        
        // Act
        var (result, secondRow) = await sut.LoadInfo();
        
        // Assert
        Assert.AreEqual(StringResources.ShelfIsEmpty, result);
        Assert.AreEqual(StringResources.ChooseBooks, secondRow);
        _timeStatsService.Verify(x => x.TodaySessionsLengthInMinutes(), Times.Once);
        _timeStatsService.Verify(x => x.WeekSessionsLengthInMinutes(), Times.Once);
        // As in the previous test, the logged-out branch must leave AreThereAnyPublications
        // uncalled even when the shelf turns out empty.
        _publicationRepository.Verify(x => x.AreThereAnyPublications(), Times.Never);
        _publicationRepository.Verify(x => x.HasAnyLocal(), Times.Once);
        _appConfig.Verify(x => x.IsUserLoggedIn, Times.Once);
    }
    
}

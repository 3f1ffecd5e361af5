/*
 * Tests how ViewerBookProgressTracker produces a reading-time estimate and saves progress for one
 * publication. SetUp builds a fake Realm configuration and factory and registers the factory, a
 * log mock and two strict repository mocks in a fresh DryIoc-backed container. It also opens a
 * Realm instance, which TearDown disposes. Each test configures a mocked publication, makes the
 * read repository return it by LocalId, and builds the tracker from that id and the container's
 * factory. It then inspects the publication's state.
 */
using System;
using System.IO;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Viewer;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Tests.Utils;
using Moq;
using NUnit.Framework;
using Optional;
using Realms;


namespace Ralmetra.Tests.Viewer;

[TestFixture]
public partial class ViewerBookProgressTrackerTests
{
    private readonly Mock<ILogService> _logService = new();
    /// <summary>
    /// Strict mocks throw on any call that has no matching Setup, so each test sets up exactly the
    /// repository calls it allows.
    /// </summary>
    private readonly Mock<IReadRepository<IPublication>> _readRepository = new(MockBehavior.Strict);

    private readonly Mock<IPublicationWriteRepository> _publicationWriteRepository =
        new(MockBehavior.Strict);

    private IContainer _container;

    private IRealmFactory _realmFactory;

    private Realm _realm;
    private FakeRealmConfig _fakeRealmConfig;

    [SetUp]
    public void SetUp()
    {
        _logService.SetupAllProperties();
        _fakeRealmConfig = new FakeRealmConfig();
        _realmFactory = RealmFactory.Create(_fakeRealmConfig);
        // Must run after the factory is created, because ConfigureContainer registers
        // _realmFactory as a constant and would otherwise register null.
        ConfigureContainer();
        _realm = _realmFactory.GetInstance();
    }

    private void ConfigureContainer()
    {
        _container = new DryIocAdapter();

        IoCContainer.ConfigureContainer(_container);

        _container.RegisterConstant(_realmFactory);
        _container.RegisterConstant(_logService.Object);
        _container.RegisterConstant(_readRepository.Object);
        _container.RegisterConstant(_publicationWriteRepository.Object);
    }

    [TearDown]
    public void TearDown()
    {
        // Closes the Realm instance before disposing the fake configuration it was opened from.
        _realm.Dispose();
        _fakeRealmConfig.Dispose();
    }

    [Test]
    public void EstimatedMinTimeToReadWholeBook_Is_Calculated_For_Local_Books_With_Positive_TotalRalmetraPages()
    {
        const int totalRalmetraPages = 666;
        var ebookMock = CreateEbookMock();

        ebookMock.SetupGet(x => x.TotalRalmetraPages)
            .Returns(totalRalmetraPages);

        var ebook = ebookMock.Object;

        // The tracker is given only the LocalId, and the strict read repository answers GetById
        // for that id alone.
        _readRepository.Setup(rr => rr.GetById(ebook.LocalId))
            .Returns(Option.Some<IPublication>(ebook));

        var sut = new ViewerBookProgressTracker(ebook.LocalId, _container.Resolve<IRealmFactory>());

        Assert.AreEqual(true, sut.EstimatedMinTimeToReadWholeBook.HasValue);
    }

    [Test]
    public void SaveProgress_Updates_EndDate_When_New_Progress_Is_GT_Current_And_GE_95_And_Total_Time_Spent_Is_GT_EstimatedMinTimeToReadWholeBook()
    {
        const int totalRalmetraPages = 666;
        var ebookMock = CreateEbookMock();

        ebookMock.SetupGet(x => x.TotalRalmetraPages)
            .Returns(totalRalmetraPages);

        var ebook = ebookMock.Object;
        
        ebook.UpdateEndDate(Option.None<DateTimeOffset>());

        _readRepository.Setup(rr => rr.GetById(ebook.LocalId))
            .Returns(Option.Some<IPublication>(ebook));

        _publicationWriteRepository.Setup(wr => wr.MarkAsRead(ebook))
            .Returns(true)
            .Callback<IPublication>(p => p.UpdateEndDate(Option.Some(DateTimeOffset.Now)));

        var sut = new ViewerBookProgressTracker(ebook.LocalId, _container.Resolve<IRealmFactory>());

        // Sets time spent equal to the estimate, or to 0 if there is none. At the save at 95, the
        // time is therefore not yet strictly greater than the estimate.
        ebook.UpdateTotalTimeSpentSeconds((long)sut.EstimatedMinTimeToReadWholeBook
            .ValueOr(TimeSpan.Zero)
            .TotalSeconds);

        sut.SaveProgress(95);

        // One extra second puts the time past the estimate. 96 is above the saved 95 and at least
        // 95, so the next save meets every condition in the test name.
        ebook.UpdateTotalTimeSpentSeconds(ebook.TotalTimeSpentSeconds + 1);

        sut.SaveProgress(96);

        Assert.AreEqual(true, ebook.EndDate.HasValue);
    }

    [Test]
    public void
        SaveProgress_Do_Not_Update_Progress_To_Less_Than_Current_Percent_Value()
    {
        const int newProgress = 50;
        var ebook = CreateEbookMock().Object;

        ebook.UpdateProgress(newProgress);

        _readRepository.Setup(rr => rr.GetById(ebook.LocalId))
            .Returns(Option.Some<IPublication>(ebook));

        var sut = new ViewerBookProgressTracker(ebook.LocalId, _container.Resolve<IRealmFactory>());

        // 49 is below the stored 50, so Progress must stay at 50.
        sut.SaveProgress(newProgress - 1);

        Assert.AreEqual(newProgress, ebook.Progress);
    }
}

/*
 * Unit tests pin down when an update onboarding is offered, using mocks for the stored last-run
 * version and the installed version code. Each test fixes the stored version, the current version
 * code and an inclusive from/to range. It then builds the service under test through ProvideSut
 * and checks either the show decision or the returned screens. Across the cases, screens are
 * expected only when a stored version exists, it lies below from, and the current code lies within
 * from..to. ProvideUpdateInfo is also expected to store the current version on every tested path,
 * first run included.
 */
using System;
using Ralmetra.Mobile.Common.App;
using Ralmetra.ViewModels.OnBoarding;
using Moq;
using NUnit.Framework;
using Optional;

namespace Ralmetra.Tests.ViewModels.OnBoarding;

[TestFixture]
public class UpdateInfoServiceTests
{
    /// <summary>
    /// Both mocks are recreated in Setup before each test, so expectations set in one test never
    /// carry into the next.
    /// </summary>
    private Mock<IAppInfoStorage> _appInfoStorage;
    private Mock<IAppInfoService> _appInfoService;

    [SetUp]
    public void Setup()
    {
        // SetupAllProperties lets property values set on the mock be stored and read back, and
        // unconfigured members return defaults under Moq's default loose behaviour.
        _appInfoStorage = new Mock<IAppInfoStorage>().SetupAllProperties();
        _appInfoService = new Mock<IAppInfoService>().SetupAllProperties();
    }

    [Test]
    public void ShouldShowVersionOnBoarding_Throws_When_From_Is_Grater_Than_to()
    {
        // ProvideSut runs outside Assert.Throws, so building the service with an inverted range
        // (from 100, to 0) must succeed, and the ArgumentException must come from the decision
        // call.
        _appInfoStorage.Setup(x => x.AppLastVersion())
            .Returns(Option.None<int>());
        var from = 100;
        var to = 0;
        var sut = ProvideSut(from, to);

        Assert.Throws<ArgumentException>(() => { sut.ShouldShowVersionOnBoarding(); });
    }

    [Test]
    public void ShouldShowVersionOnBoarding_Returns_False_On_First_Installation()
    {
        // An empty Option means no version was stored, which these tests treat as a first
        // installation, so the result is false even with a valid 0..100 range.
        _appInfoStorage.Setup(x => x.AppLastVersion())
            .Returns(Option.None<int>());
        var from = 0;
        var to = 100;
        var sut = ProvideSut(from, to);

        Assert.IsFalse(sut.ShouldShowVersionOnBoarding());
    }

    [Test]
    [TestCase(3050000, 3050000)]
    [TestCase(3050000, 3050001)]
    public void
        ShouldShowVersionOnBoarding_Returns_False_When_LastVersion_Is_GoE_CurrentVersion(int current, int last)
    {
        _appInfoStorage.Setup(x => x.AppLastVersion())
            .Returns(Option.Some(last));
        // With to set to last, last sits at the top of the range, and the expected false comes
        // from last being equal to or above current, e.g. 3050001 against 3050000.
        _appInfoService.SetupGet(x => x.VersionCode)
            .Returns(current);
        int from = 0;
        int to = last;
        var sut = ProvideSut(from, to);

        Assert.IsFalse(sut.ShouldShowVersionOnBoarding());
    }

    [Test]
    [TestCase(3050000, 3040301)]
    [TestCase(3050000, 3040201)]
    public void ShouldShowVersionOnBoarding_Returns_False_When_OnBoardingWasShownBefore(int current, int last)
    {
        _appInfoStorage.Setup(x => x.AppLastVersion())
            .Returns(Option.Some(last));
        _appInfoService.SetupGet(x => x.VersionCode)
            .Returns(current);
        // Here last (3040301 or 3040201) already falls inside 3040101..last while current 3050000
        // is newer, and no onboarding is expected.
        int from = 3040101;
        int to = last;

        var sut = ProvideSut(from, to);

        Assert.IsFalse(sut.ShouldShowVersionOnBoarding());
    }

    [Test]
    [TestCase(100, 97)]
    [TestCase(111, 97)]
    public void
        ShouldShowVersionOnBoarding_Returns_False_When_ShouldShowVersionOnBoarding_Returns_False(int current,
            int last)
    {
        // Here last 97 is below from 101, but current 100 is below the range and 111 above it, so
        // neither falls in 101..110.
        _appInfoStorage.Setup(x => x.AppLastVersion())
            .Returns(Option.Some(last));
        _appInfoService.SetupGet(x => x.VersionCode)
            .Returns(current);
        int from = 101;
        int to = 110;

        var sut = ProvideSut(from, to);

        Assert.IsFalse(sut.ShouldShowVersionOnBoarding());
    }

    [Test]
    [TestCase(101, 100)]
    [TestCase(110, 100)]
    public void ShouldShowVersionOnBoarding_Returns_True_When_ShouldShowVersionOnBoarding(int current, int last)
    {
        // Here last 100 is below from 101 and current sits on either edge, 101 or 110, which shows
        // both bounds are inclusive.
        _appInfoStorage.Setup(x => x.AppLastVersion())
            .Returns(Option.Some(last));
        _appInfoService.SetupGet(x => x.VersionCode)
            .Returns(current);
        int from = 101;
        int to = 110;

        var sut = ProvideSut(from, to);

        Assert.IsTrue(sut.ShouldShowVersionOnBoarding());
    }

    [Test]
    public void ProvideUpdateInfo_Returns_No_Screens_On_First_Run()
    {
        _appInfoStorage.Setup(x => x.AppLastVersion())
            .Returns(Option.None<int>());
        // Verify below without a Times argument passes if StoreCurrentAppVersion was called at
        // least once.
        _appInfoStorage.Setup(x => x.StoreCurrentAppVersion());

        Assert.IsEmpty(ProvideSut(0, 100).ProvideUpdateInfo());
    }

    [Test]
    public void ProvideUpdateInfo_StoreCurrentAppVersion_On_First_Run()
    {
        _appInfoStorage.Setup(x => x.AppLastVersion())
            .Returns(Option.None<int>());
        _appInfoStorage.Setup(x => x.StoreCurrentAppVersion());

        ProvideSut(0, 100).ProvideUpdateInfo();

        // The current version must be stored even on the first run, when the screens list is
        // empty.
        _appInfoStorage.Verify(x => x.StoreCurrentAppVersion());
    }

    [Test]
    [TestCase(100, 100)]
    [TestCase(100, 101)]
    public void
        ProvideUpdateInfo_Returns_No_Screens_When_LastVersion_Is_GoE_CurrentVersion(int current, int last)
    {
        _appInfoStorage.Setup(x => x.AppLastVersion())
            .Returns(Option.Some(last));
        _appInfoService.SetupGet(x => x.VersionCode)
            .Returns(current);
        _appInfoStorage.Setup(x => x.StoreCurrentAppVersion());
        int from = 0;
        int to = last;

        Assert.IsEmpty(ProvideSut(from, to).ProvideUpdateInfo());
        // Even when no screens are returned, the current version is still expected to be stored.
        _appInfoStorage.Verify(x => x.StoreCurrentAppVersion());
    }

    [Test]
    [TestCase(100, 99)]
    [TestCase(100, 98)]
    public void ProvideUpdateInfo_Returns_No_Screens_When_OnBoardingWasShownBefore(int current, int last)
    {
        _appInfoStorage.Setup(x => x.AppLastVersion())
            .Returns(Option.Some(last));
        _appInfoService.SetupGet(x => x.VersionCode)
            .Returns(current);
        _appInfoStorage.Setup(x => x.StoreCurrentAppVersion());
        int from = 98;
        int to = last;

        Assert.IsEmpty(ProvideSut(from, to).ProvideUpdateInfo());
        _appInfoStorage.Verify(x => x.StoreCurrentAppVersion());
    }

    [Test]
    [TestCase(100, 97)]
    [TestCase(111, 97)]
    public void
        ProvideUpdateInfo_Returns_No_Screens_When_ShouldShowVersionOnBoarding_Returns_False(int current,
            int last)
    {
        _appInfoStorage.Setup(x => x.AppLastVersion())
            .Returns(Option.Some(last));
        _appInfoService.SetupGet(x => x.VersionCode)
            .Returns(current);
        _appInfoStorage.Setup(x => x.StoreCurrentAppVersion());
        int from = 101;
        int to = 110;

        Assert.IsEmpty(ProvideSut(from, to).ProvideUpdateInfo());
        _appInfoStorage.Verify(x => x.StoreCurrentAppVersion());
    }

    [Test]
    [TestCase(101, 100)]
    [TestCase(110, 100)]
    public void ProvideUpdateInfo_Returns_Screens_When_ShouldShowVersionOnBoarding(int current, int last)
    {
        _appInfoStorage.Setup(x => x.AppLastVersion())
            .Returns(Option.Some(last));
        _appInfoService.SetupGet(x => x.VersionCode)
            .Returns(current);
        _appInfoStorage.Setup(x => x.StoreCurrentAppVersion());
        int from = 101;
        int to = 110;

        Assert.IsNotEmpty(ProvideSut(from, to).ProvideUpdateInfo());
        // Storing happens on the path that returns screens as well as on the empty paths above.
        _appInfoStorage.Verify(x => x.StoreCurrentAppVersion());
    }


    /// <summary>
    /// Each test gets a new UpdateInfoServiceStub over its fresh mock objects, with the range
    /// bounds passed straight through.
    /// </summary>
    private IUpdateInfoService ProvideSut(int from, int to) =>
        new UpdateInfoServiceStub(from, to, _appInfoStorage.Object, _appInfoService.Object);
}

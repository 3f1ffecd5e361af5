using System.Reactive.Linq;
using Optional;
using Ralmetra.Controls;
using Ralmetra.Controls.OnBoarding;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Viewer;

namespace Ralmetra.Tests.Parts.Viewer;

/// <summary>
/// The reader's onboarding: which hint comes a while after the reader shows, and what back does.
/// </summary>
public class ViewerOnBoardingServiceTests
{
    private static readonly TimeSpan Delay = TimeSpan.FromMilliseconds(50);
    private Mock<IOnBoardingService> _onBoarding;
    private Mock<IViewerOnBoardingTarget> _target;

    private sealed class ShownView : ISwitchToAudioView
    {
        public bool IsVisible { get; init; } = true;
        public bool IsTts { get; init; }
    }

    [SetUp]
    public void SetUp()
    {
        ImmediateScheduleProvider.Instance.Init(true);
        _onBoarding = new Mock<IOnBoardingService>();
        _onBoarding.Setup(s => s.CanShowOnBoarding(It.IsAny<OnBoardingKind>())).Returns(true);
        _target = new Mock<IViewerOnBoardingTarget>();
        _target.Setup(t => t.SwitchToAudioView).Returns(Option.None<ISwitchToAudioView>());
        _target.Setup(t => t.SettingsView).Returns(Option.Some<IViewWrapper>(new ShownView()));
        _target.Setup(t => t.BookPositionView).Returns(Option.Some<IViewWrapper>(new ShownView()));
        _target.Setup(t => t.ChapterLeftView).Returns(Option.Some<IViewWrapper>(new ShownView()));
    }

    private ViewerOnBoardingService Start()
    {
        var settings = new Mock<ISettingsReader>();
        settings.Setup(s => s.GetSettings(It.IsAny<Func<IReaderSettings, ViewerMode>>())).Returns(ViewerMode.Sepia);
        var container = new Mock<Ralmetra.Mobile.IoC.IContainer>();
        container.Setup(c => c.Resolve<IOnBoardingService>(It.IsAny<Ralmetra.Mobile.IoC.Parameter[]>())).Returns(_onBoarding.Object);
        container.Setup(c => c.Resolve<ISettingsReader>(It.IsAny<Ralmetra.Mobile.IoC.Parameter[]>())).Returns(settings.Object);
        return new ViewerOnBoardingService(container.Object, _target.Object, Delay);
    }

    private bool Called(System.Linq.Expressions.Expression<Action<IOnBoardingService>> call)
    {
        try
        {
            _onBoarding.Verify(call, Times.Once);
            return true;
        }
        catch (MockException)
        {
            return false;
        }
    }

    /// <summary>The hints take the light and the dark colours: the reader's Sepia gets the light ones.</summary>
    [Test]
    public void AfterAWhile_PointsAtTheSettingsOnScreen_InTheReadersSepiaAsLight()
    {
        using var service = Start();

        Assert.That(() => Called(s => s.ShowOnBoardingViewerSettings(It.IsAny<IViewWrapper>(), ViewerMode.Light)), Is.True.After(30000, 10));
        _onBoarding.Verify(s => s.ShowOnBoardingViewerBottomMenu(It.IsAny<IViewWrapper>(), It.IsAny<IViewWrapper>(), It.IsAny<ViewerMode>()), Times.Never);
    }

    [Test]
    public void WithTheSettingsHintShownBefore_PointsAtTheBottomBar()
    {
        _onBoarding.Setup(s => s.CanShowOnBoarding(OnBoardingKind.ViewerSettings)).Returns(false);
        using var service = Start();

        Assert.That(() => Called(s => s.ShowOnBoardingViewerBottomMenu(It.IsAny<IViewWrapper>(), It.IsAny<IViewWrapper>(), ViewerMode.Light)), Is.True.After(30000, 10));
    }

    [Test]
    public void WithASwitchToSpeechOnScreen_PointsAtIt()
    {
        _target.Setup(t => t.SwitchToAudioView).Returns(Option.Some<ISwitchToAudioView>(new ShownView { IsTts = true }));
        using var service = Start();

        Assert.That(() => Called(s => s.ShowOnBoardingSwitchToTts(It.IsAny<IViewWrapper>(), ViewerMode.Light)), Is.True.After(30000, 10));
        _onBoarding.Verify(s => s.ShowOnBoardingViewerSettings(It.IsAny<IViewWrapper>(), It.IsAny<ViewerMode>()), Times.Never);
    }

    [Test]
    public void Back_WhileAHintShows_HidesIt_AndIsTakenByTheHint()
    {
        _onBoarding.Setup(s => s.IsVisible()).Returns(true);
        using var service = Start();

        Assert.IsFalse(service.TryDisableHandlingEvent());
        _onBoarding.Verify(s => s.HideCurrent(), Times.Once);
    }

    [Test]
    public void Back_BeforeAnyHint_IsLeftToTheReader_AndNoHintFollows()
    {
        // The hint comes on the UI thread, as back does: here the test's scheduler, run only after back.
        TestScheduleProvider.Instance.Init();
        using var service = Start();

        Assert.IsTrue(service.TryDisableHandlingEvent());
        System.Threading.Thread.Sleep(Delay * 4);
        TestScheduleProvider.Instance.Schedule.AdvanceBy(1);

        _onBoarding.Verify(s => s.ShowOnBoardingViewerSettings(It.IsAny<IViewWrapper>(), It.IsAny<ViewerMode>()), Times.Never);
    }
}

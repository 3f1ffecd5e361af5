using System.ComponentModel;
using System.Reactive.Linq;
using Optional;
using Ralmetra.Controls;
using Ralmetra.Controls.OnBoarding;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.IoC;
using Ralmetra.Viewer;

namespace Ralmetra.Tests.Parts.Viewer;

/// <summary>
/// The reader's onboarding: which hint the opening of the menu brings, and what back does to it.
/// </summary>
public class ViewerOnBoardingServiceTests
{
    private Mock<IOnBoardingService> _onBoarding;
    private Mock<IViewerViewModel> _viewModel;
    private Mock<IViewerOnBoardingTarget> _target;
    private bool _menuVisible;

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
        _viewModel = new Mock<IViewerViewModel>();
        _viewModel.Setup(vm => vm.IsViewerMenuVisible).Returns(() => _menuVisible);
        _viewModel.Setup(vm => vm.ReaderSettings.Mode).Returns(ViewerMode.Sepia);
        _target = new Mock<IViewerOnBoardingTarget>();
        _target.Setup(t => t.SwitchToAudioView).Returns(Option.None<ISwitchToAudioView>());
        _target.Setup(t => t.SettingsView).Returns(Option.Some<IViewWrapper>(new ShownView()));
        _target.Setup(t => t.BookPositionView).Returns(Option.Some<IViewWrapper>(new ShownView()));
        _target.Setup(t => t.ChapterLeftView).Returns(Option.Some<IViewWrapper>(new ShownView()));
    }

    private ViewerOnBoardingService Start()
    {
        var container = new Mock<Ralmetra.Mobile.IoC.IContainer>();
        container.Setup(c => c.Resolve<IOnBoardingService>(It.IsAny<Ralmetra.Mobile.IoC.Parameter[]>())).Returns(_onBoarding.Object);
        return new ViewerOnBoardingService(container.Object, _target.Object, _viewModel.Object);
    }

    private void OpenMenu()
    {
        _menuVisible = true;
        _viewModel.Raise(vm => vm.PropertyChanged += null, new PropertyChangedEventArgs(nameof(IViewerViewModel.IsViewerMenuVisible)));
    }

    [Test]
    public void MenuOpened_PointsAtTheSettings_InTheReadersMode()
    {
        using var service = Start();

        OpenMenu();

        _onBoarding.Verify(s => s.ShowOnBoardingViewerSettings(It.IsAny<IViewWrapper>(), ViewerMode.Sepia), Times.Once);
        _onBoarding.Verify(s => s.ShowOnBoardingViewerBottomMenu(It.IsAny<IViewWrapper>(), It.IsAny<IViewWrapper>(), It.IsAny<ViewerMode>()), Times.Never);
    }

    [Test]
    public void MenuOpened_WithTheSettingsHintShownBefore_PointsAtTheBottomBar()
    {
        _onBoarding.Setup(s => s.CanShowOnBoarding(OnBoardingKind.ViewerSettings)).Returns(false);
        using var service = Start();

        OpenMenu();

        _onBoarding.Verify(s => s.ShowOnBoardingViewerBottomMenu(It.IsAny<IViewWrapper>(), It.IsAny<IViewWrapper>(), ViewerMode.Sepia), Times.Once);
    }

    [Test]
    public void MenuOpened_WithASwitchToSpeechOnScreen_PointsAtIt()
    {
        _target.Setup(t => t.SwitchToAudioView).Returns(Option.Some<ISwitchToAudioView>(new ShownView { IsTts = true }));
        using var service = Start();

        OpenMenu();

        _onBoarding.Verify(s => s.ShowOnBoardingSwitchToTts(It.IsAny<IViewWrapper>(), ViewerMode.Sepia), Times.Once);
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
    public void Back_WithNoHintShown_IsLeftToTheReader_AndNoHintFollows()
    {
        using var service = Start();

        Assert.IsTrue(service.TryDisableHandlingEvent());
        OpenMenu();

        _onBoarding.Verify(s => s.ShowOnBoardingViewerSettings(It.IsAny<IViewWrapper>(), It.IsAny<ViewerMode>()), Times.Never);
    }
}

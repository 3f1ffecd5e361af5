using System.Reactive.Linq;
using Ralmetra.Controls;
using Ralmetra.Controls.OnBoarding;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.IoC;
using Optional;

namespace Ralmetra.Viewer
{
    /// <summary>
    /// Each time the reader's menu opens, points the user at one menu item not pointed at before
    /// (as the platform's onboarding service keeps them): the switch to audio (audiobook or
    /// text-to-speech), then the reader settings, then the bottom bar (book position and what is
    /// left of the chapter). Only items on screen are pointed at, in the colours of the reader's mode.
    /// </summary>
    public class ViewerOnBoardingService : ViewOnBoardingService, IViewerOnBoardingService
    {
        private readonly IViewerOnBoardingTarget _onBoardingTarget;
        private readonly IViewerViewModel _viewModel;

        public ViewerOnBoardingService(IContainer container, IViewerOnBoardingTarget onBoardingTarget, IViewerViewModel viewModel)
            : base(container)
        {
            _onBoardingTarget = onBoardingTarget ?? throw new ArgumentNullException(nameof(onBoardingTarget));
            _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            Pending.Disposable = viewModel.ObserveForChange(vm => vm.IsViewerMenuVisible, false)
                .Where(_ => viewModel.IsViewerMenuVisible)
                .ObserveOnUI()
                .Subscribe(_ => ShowNext());
        }

        private void ShowNext()
        {
            if (OnBoardingService.IsVisible())
            {
                return;
            }

            var mode = _viewModel.ReaderSettings.Mode;
            var switchToAudio = _onBoardingTarget.SwitchToAudioView.Filter(view => view.IsVisible
                && OnBoardingService.CanShowOnBoarding(view.IsTts ? OnBoardingKind.SwitchToTts : OnBoardingKind.SwitchToAudiobook));
            if (switchToAudio.HasValue)
            {
                switchToAudio.MatchSome(view =>
                {
                    if (view.IsTts)
                    {
                        OnBoardingService.ShowOnBoardingSwitchToTts(view, mode);
                    }
                    else
                    {
                        OnBoardingService.ShowOnBoardingSwitchToAudiobook(view, mode);
                    }
                });
                return;
            }

            var settings = _onBoardingTarget.SettingsView.Filter(view => view.IsVisible
                && OnBoardingService.CanShowOnBoarding(OnBoardingKind.ViewerSettings));
            if (settings.HasValue)
            {
                settings.MatchSome(view => OnBoardingService.ShowOnBoardingViewerSettings(view, mode));
                return;
            }

            _onBoardingTarget.BookPositionView.Filter(view => view.IsVisible)
                .FlatMap(bookPosition => _onBoardingTarget.ChapterLeftView.Filter(view => view.IsVisible).Map(chapterLeft => (bookPosition, chapterLeft)))
                .Filter(_ => OnBoardingService.CanShowOnBoarding(OnBoardingKind.BookPosition) || OnBoardingService.CanShowOnBoarding(OnBoardingKind.LeftText))
                .MatchSome(views => OnBoardingService.ShowOnBoardingViewerBottomMenu(views.bookPosition, views.chapterLeft, mode));
        }
    }
}

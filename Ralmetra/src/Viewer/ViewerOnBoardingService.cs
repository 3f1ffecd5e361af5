using System.Reactive.Linq;
using Ralmetra.Controls.OnBoarding;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;
using Optional;

namespace Ralmetra.Viewer
{
    /// <summary>
    /// A while after the reader shows, points the user once at one of its items not pointed at
    /// before (as the platform's onboarding service keeps them) whose view is on screen: the switch
    /// to audio (audiobook or text-to-speech), else the reader settings, else the bottom bar (book
    /// position and what is left of the chapter); in the colours of the reader's mode (Sepia's are
    /// the light ones).
    /// </summary>
    public class ViewerOnBoardingService : ViewOnBoardingService, IViewerOnBoardingService
    {
        private readonly IViewerOnBoardingTarget _onBoardingTarget;
        private readonly ISettingsReader _settingsReader;

        public ViewerOnBoardingService(IContainer container, IViewerOnBoardingTarget onBoardingTarget, TimeSpan delay)
            : base(container)
        {
            _onBoardingTarget = onBoardingTarget ?? throw new ArgumentNullException(nameof(onBoardingTarget));
            _settingsReader = container.Resolve<ISettingsReader>();
            Pending.Disposable = Observable.Timer(delay)
                .ObserveOnUI()
                .Where(_ => !OnBoardingService.IsVisible())
                .Subscribe(_ => ShowNext());
        }

        private void ShowNext()
        {
            var mode = _settingsReader.GetSettings(settings => settings.Mode);
            // The hints come in the light or the dark colours: Sepia's page is a light one.
            mode = mode == ViewerMode.Sepia ? ViewerMode.Light : mode;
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

/*
 * Exposes the optional views that onboarding can point at: the audio switch, book position,
 * chapter left and settings.
 */
using Ralmetra.Controls;
using Ralmetra.Controls.OnBoarding;
using Optional;

namespace Ralmetra.Viewer
{
    public interface IViewerOnBoardingTarget
    {
        Option<ISwitchToAudioView> SwitchToAudioView { get; }
        Option<IViewWrapper> BookPositionView { get; }
        Option<IViewWrapper> ChapterLeftView { get; }
        Option<IViewWrapper> SettingsView { get; }
    }
}

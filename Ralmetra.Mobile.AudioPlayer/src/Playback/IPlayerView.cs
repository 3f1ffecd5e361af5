/*
 * View callbacks for the player: show or hide the jump-back button and navigate to the parent.
 */
using Ralmetra.Mobile.UI.View;

namespace Ralmetra.Mobile.AudioPlayer.Playback
{
    public interface IPlayerView : IView
    {
        void ShowJumpBackButton();

        void HideJumpBack();

        void NavigateToParent();
    }
}

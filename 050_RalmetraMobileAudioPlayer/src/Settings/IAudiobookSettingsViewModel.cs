using Ralmetra.Mobile.UI.ViewModel;

namespace Ralmetra.Mobile.AudioPlayer.Settings
{
    /// <summary>
    /// View model of the audiobook settings screen. The screen reads and writes the audio
    /// settings itself and tells the player through IAudiobookSettingsNotificationController.
    /// </summary>
    public interface IAudiobookSettingsViewModel : IRxViewModel
    {
    }
}

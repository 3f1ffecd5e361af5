using Android.Content;
using Ralmetra.Mobile.AudioPlayer.Settings;
using Ralmetra.Mobile.UI.ViewModel;

namespace Ralmetra.Model.Settings
{
    /// <summary>
    /// Audiobook settings view model, registered with the application context as the book
    /// settings one is; its fragment works on the audio settings directly.
    /// </summary>
    public class AudiobookSettingsViewModel : RxViewModel, IAudiobookSettingsViewModel
    {
        public AudiobookSettingsViewModel(Context context)
        {
        }
    }
}

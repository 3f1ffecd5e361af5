using Android.Content;
using Ralmetra.Mobile.UI.ViewModel;

namespace Ralmetra.Mobile.AudioPlayer.Settings
{
    /// <summary>
    /// View model of the audiobook settings page (AudiobookSettingsFragment): the page reads and
    /// writes the audio settings itself, its model carries the view link of every Rx view model.
    /// </summary>
    public interface IAudiobookSettingsViewModel : IRxViewModel
    {
    }

    public class AudiobookSettingsViewModel : RxViewModel, IAudiobookSettingsViewModel
    {
        /// <summary>Registered with the application context, as the book settings view model is.</summary>
        public AudiobookSettingsViewModel(Context context)
        {
        }
    }
}

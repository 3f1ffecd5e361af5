/*
 * Gives access to the current IAudioConfigWrapper through one read-only property.
 */
namespace Ralmetra.Mobile.AudioPlayer.Settings
{
    public interface IAudioSettingsProvider
    {
        IAudioConfigWrapper ActualAudioSettings { get; }
    }
}

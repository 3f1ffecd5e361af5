/*
 * Lists three audio focus states, from no focus without ducking to fully focused.
 */
namespace Ralmetra.Android.AudioPlayer
{
    public enum AudioFocusState
    {
        AudioNoFocusNoDuck,
        AudioNoFocusCanDuck,
        AudioFocused,
    }
}

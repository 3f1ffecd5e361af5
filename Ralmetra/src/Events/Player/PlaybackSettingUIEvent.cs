/*
 * Taps the playback settings UI reports: background, back, speed, forward and backward jumps, and
 * sleep mode.
 */
namespace Ralmetra.Events.Player
{
    public enum PlaybackSettingUiEvent
    {
       BackgroundTapped,
       PlaybackSpeedTapped,
       BackButtonTapped,
       JumpForwardTapped,
       JumpBackwardTapped,
       SleepModeValueTapped
    }
}

/*
 * Names the four audio settings sub-menus: playback speed, the forward and backward jump
 * intervals, and sleep mode.
 */
namespace Ralmetra.Player.Settings
{
    public enum AudioSubMenuKind
    {
        PlaybackSpeed,
        JumpForwardInterval,
        JumpBackwardInterval,
        SleepMode
    }
}

/*
 * Pins InProgress to 0 and Stopped to 1, so reordering the members does not change their numeric
 * values.
 */
namespace Ralmetra.Player
{
    public enum SleepModeStatus
    {
        InProgress = 0,
        Stopped = 1,
    }
}

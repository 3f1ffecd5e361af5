namespace Ralmetra.Services
{
    /// <summary>
    /// The service that switches the sleep-timer setting off when the timer finishes; it works
    /// from its constructor on, so the container only keeps the one instance alive.
    /// </summary>
    public interface IAndoidSleepModeSettingService
    {
    }
}

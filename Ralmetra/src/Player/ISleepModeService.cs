/*
 * Publishes sleep-mode notifications as an observable stream and is disposable, so its owner is
 * expected to dispose it.
 */
namespace Ralmetra.Player
{
    public interface ISleepModeService : IDisposable
    {
        IObservable<SleepModeNotification> SleepModeNotificationStream { get; }
    }
}

using Ralmetra.Events;

namespace Ralmetra
{
    /// <summary>
    /// The app's foreground state as the platform reports it: the platform's lifecycle hooks call
    /// the protected methods, which keep the state and publish the matching AppEvents.
    /// </summary>
    public abstract class NativeAppStateService : INativeAppStateService
    {
        private volatile bool _isAppInForeground;

        public bool IsAppInForeground() => _isAppInForeground;

        protected void AppEntersForeground()
        {
            _isAppInForeground = true;
            AppEvents.AppEntersForeground.Publish();
        }

        protected void AppEntersBackground()
        {
            _isAppInForeground = false;
            AppEvents.AppEntersBackground.Publish();
        }

        protected void AppResumed() => AppEvents.AppResumed.Publish();
    }
}

/*
 * Takes foreground and background changes through OnAppStateChanges and the end of initialization
 * through OnAppInitialized.
 */
namespace Ralmetra
{
    public interface IAppStateNotificationController
    {
        void OnAppStateChanges(AppState state);

        void OnAppInitialized();
    }
}

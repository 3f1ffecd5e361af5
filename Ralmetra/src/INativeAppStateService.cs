/*
 * Reports whether the app is in the foreground at the moment of the call.
 */
namespace Ralmetra
{
    public interface INativeAppStateService
    {
        bool IsAppInForeground();
    }
}

/*
 * Two states the app can be in: Foreground and Background, with Foreground as the default value 0.
 */
namespace Ralmetra
{
    public enum AppState
    {
        Foreground,
        Background
    }
}

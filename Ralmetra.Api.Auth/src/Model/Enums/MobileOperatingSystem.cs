/*
 * Lists device platforms; Android is first, so it is the default value.
 */
namespace Ralmetra.Api.Auth.Model.Enums
{
    public enum MobileOperatingSystem
    {
        Android,
        Ios,
        AndroidGooglePlay,
        AndroidEink
    }
}

/*
 * Lists five error cases for switching to the player.
 */
namespace Ralmetra.Viewer
{
    public enum SwitchToPlayerError
    {
        BookLicenseExpired,
        BookLicenseNotAvailableForDownload,
        CannotAccessInCurrentSubscription,
        UnlimitedAccessError,
        AudiobookInTrash
    }
}

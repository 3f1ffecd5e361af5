/*
 * Choices from the app-update-required dialog: none, the app store, or the website.
 */
namespace Ralmetra.Mobile.Common.Dialogs
{
    public enum AppUpdateRequiredDialogResult
    {
        None,
        OpenAppStore,
        OpenRalmetraWebsite
    }
}

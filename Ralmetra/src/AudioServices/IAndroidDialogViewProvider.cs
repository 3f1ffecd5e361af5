/*
 * Adds a factory for the permissions dialog view to the shared dialog view provider; its three
 * flags choose which permissions the view covers.
 */
using Ralmetra.Mobile.Common.Dialogs;
using Ralmetra.Mobile.Dialogs;

namespace Ralmetra.AudioServices
{
    public interface IAndroidDialogViewProvider : IDialogViewProvider
    {
        IDialogView PermissionsDialogView(
            bool includeStoragePermission,
            bool includePhoneStatePermission,
            bool includeLocationPermission);
    }
}

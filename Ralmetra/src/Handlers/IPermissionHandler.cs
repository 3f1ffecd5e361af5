/*
 * Checks storage permission asynchronously and can open the app's settings page.
 */
namespace Ralmetra.Handlers;

public interface IPermissionHandler
{
    Task<bool> CheckStoragePermission();

    void OpenAppSettings();
}

/*
 * Declares lookup of the device's theme, returned as an Option that can be empty.
 */
using Microsoft.Maui.ApplicationModel;
using Optional;

namespace Ralmetra.Theme
{
    public interface IDeviceThemeService
    {
        Option<AppTheme> DeviceTheme();
    }
}

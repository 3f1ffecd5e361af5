using Microsoft.Maui.Controls;
using MauiAppTheme = Microsoft.Maui.ApplicationModel.AppTheme;

namespace Ralmetra.Theme
{
    /// <summary>
    /// The theme the user chose in the app's settings, as AppTheme.ThemeFor gave it to the application
    /// (a system-default choice leaves it unset, and the device's theme decides).
    /// </summary>
    public static class UserTheme
    {
        public static bool WasSet => (Application.Current?.UserAppTheme ?? MauiAppTheme.Unspecified) != MauiAppTheme.Unspecified;

        public static bool IsLight => Application.Current?.UserAppTheme == MauiAppTheme.Light;
    }
}

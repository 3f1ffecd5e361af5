using MauiAppTheme = Microsoft.Maui.ApplicationModel.AppTheme;

namespace Ralmetra.Theme
{
    /// <summary>
    /// The theme of AppTheme.Current: light or dark.
    /// </summary>
    public sealed class AppThemeProvider : IAppThemeProvider
    {
        public MauiAppTheme CurrentTheme => AppTheme.Current.IsLight ? MauiAppTheme.Light : MauiAppTheme.Dark;
    }
}

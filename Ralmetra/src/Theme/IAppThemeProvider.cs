namespace Ralmetra.Theme
{
    /// <summary>
    /// The theme the app shows now, light or dark.
    /// </summary>
    public interface IAppThemeProvider
    {
        Microsoft.Maui.ApplicationModel.AppTheme CurrentTheme { get; }
    }
}

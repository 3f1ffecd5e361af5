namespace Ralmetra.Theme
{
    /// <summary>
    /// The status bar's colour: a dark bar (light icons) or a light bar (dark icons).
    /// </summary>
    public enum StatusBarStyle
    {
        Dark,
        Light
    }
}

namespace Ralmetra.Mobile.Common.Data
{
    /// <summary>
    /// App colour theme, stored as an int in the account settings.
    /// </summary>
    public enum UITheme
    {
        System,
        Light,
        Dark,
        SystemDefault = System,
    }
}

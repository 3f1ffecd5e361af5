namespace Ralmetra.Mobile.Common.Data
{
    public enum PreferredPlayerView
    {
        Full,
        Car,
    }
}

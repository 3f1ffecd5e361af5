namespace Ralmetra.Mobile.Common.Data
{
    /// <summary>
    /// Reader colour mode (Day, Night, Sepia, or Classic: follow the app theme) and the
    /// listening modes. The other names are the same modes as other screens spell them.
    /// </summary>
    public enum ViewerMode
    {
        Day,
        Night,
        Sepia,
        Classic,
        Tts,
        Player,
        DayMode = Day,
        White = Day,
        Light = Day,
        NightMode = Night,
        Black = Night,
        Dark = Night,
        SepiaMode = Sepia,
        Auto = Classic,
    }
}

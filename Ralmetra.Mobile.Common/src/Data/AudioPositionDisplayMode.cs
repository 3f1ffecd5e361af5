namespace Ralmetra.Mobile.Common.Data
{
    /// <summary>
    /// What the player's position line shows: time remaining, percent played, or the position in
    /// the chapter.
    /// </summary>
    public enum AudioPositionDisplayMode
    {
        Remaining,
        Percent,
        Chapter,
    }
}

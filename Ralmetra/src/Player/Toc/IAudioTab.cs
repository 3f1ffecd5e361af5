namespace Ralmetra.Player.Toc
{
    /// <summary>
    /// A tab of the player's table of contents (chapters, bookmarks, the lector update), shown
    /// through IPlayerTocViewModel.Tabs.
    /// </summary>
    public interface IAudioTab
    {
    }
}

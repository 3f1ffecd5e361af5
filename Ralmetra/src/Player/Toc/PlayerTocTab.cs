/*
 * Identifies the three Toc tabs: Toc, Bookmarks and Update.
 */
namespace Ralmetra.Player.Toc
{
    public enum PlayerTocTab
    {
        Toc,
        Bookmarks,
        Update
    }
}

/*
 * Numbers the three notes tabs, bookmarks, quotes and notes, starting from one.
 */
namespace Ralmetra.Reader.Utils.Db
{
    public enum NotesTab
    {
        BOOKMARKS = 1,
        QUOTES = 2,
        NOTES = 3
    }
}

/*
 * Builds confirmation texts for deleting bookmarks, notes and quotes, and saves such items before
 * passing them to automatic sync. remove only marks the item as removed, then saves and syncs it
 * the same way update does. The notes tab decides which sync call receives the item.
 */
using Ralmetra.Mobile.Localization;
using Ralmetra.Reader.ControlFlow;
using Ralmetra.Reader.Db.UserItems;
using Ralmetra.Reader.Sync.CustomSync.Auto;
using System;

namespace Ralmetra.Reader.Utils.Db
{
    /// <summary>
    /// Utility class to handlle IUserItem related commands
    /// </summary>
    public static class UserItem
    {
        public static string getDeleteItemAck(NotesTab tab, IUserItem item)
        {
            switch (tab)
            {
                case NotesTab.BOOKMARKS:
                    return string.Format(StringResources.notes_del_ack_bookmark, item.Name);
                case NotesTab.NOTES:
                    return string.Format(StringResources.notes_del_ack_note, item.Name);
                case NotesTab.QUOTES:
                    // Quotes longer than 30 characters are cut to their first 25 plus " ...", so a
                    // 40-character quote becomes 29 characters. Text of 30 characters or fewer, or
                    // null text, passes unchanged.
                    var shortText = item.Text != null && item.Text.Length > 30 ? item.Text.Substring(0, 25) + " ..." : item.Text;
                    return string.Format(StringResources.notes_del_ack_quote, shortText);
            }

            // Reached for any tab without a case above.
            throw new Exception("unknown tab: " + tab.ToString());
        }

        public static void remove(NotesTab tab, IUserItem item)
        {
            item.IsRemoved = true;
            item.save();
            syncUserItem(tab, item);
        }

        public static void update(NotesTab tab, IUserItem item)
        {
            item.save();
            syncUserItem(tab, item);
        }
        /// <summary>
        /// Tabs other than the three listed are saved but not synced; the cast yields null when the
        /// item does not match the tab's type.
        /// </summary>
        private static void syncUserItem(NotesTab tab, IUserItem item)
        {
            switch (tab)
            {
                case NotesTab.BOOKMARKS:
                    AutoSyncHandler.syncBookmark(item as IBookmark);
                    return;
                case NotesTab.QUOTES:
                    AutoSyncHandler.syncQuote(item as IQuote);
                    return;
                case NotesTab.NOTES:
                    AutoSyncHandler.syncNote(item as INote);
                    return;
                default:
                    return;
            }

        }
    }
}

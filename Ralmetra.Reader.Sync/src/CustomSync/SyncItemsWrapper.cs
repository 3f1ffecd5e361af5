/*
 * Converts local database objects (book versions, reading-time statistics, shelves, notes, quotes
 * and bookmarks) into the payload types that custom sync tasks send. The shelf, note, quote and
 * bookmark overloads copy the identifier, edit timestamp and removed flag. For a removed item they
 * return right after that, with no content.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Configuration;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.SearchExtension;
using Ralmetra.Reader.Db.UserItems;


namespace Ralmetra.Reader.Sync.CustomSync
{
    internal static class SyncItemsWrapper
    {
        internal static BookTimeStats wrap(VersionInfo ver, List<TimeStatsInfo> stats)
        {
            BookTimeStats result = new BookTimeStats(ver.DocumentId, ver.Version);
            // Only the whole-hour part of the current UTC offset is kept, read once and applied to
            // every stat.
            int tzoffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours;
            foreach (TimeStatsInfo stat in stats)
            {
                // Sessions longer than 12 hours (43200 seconds) are dropped; a session of exactly
                // 43200 seconds is kept.
                if (stat.ReadTimeSeconds <= 12 * 3600)
                {
                    SingleBookStat item = new SingleBookStat()
                    {
                        ReadTimeSeconds = stat.ReadTimeSeconds,
                        WordCount = stat.WordCount ?? -1,
                        TimeOffsetSeconds = (int)(DateTime.Now.Subtract(stat.LocalStartTime).Ticks / TimeSpan.TicksPerSecond),
                        TimeZoneUtcOffset = tzoffset
                    };
                    result.addStat(item);
                }
            }
            return result;
        }

        internal static BookSync wrap(VersionInfo ver, DateTime? lastSync)
        {
            BookSync item = new BookSync(ver.DocumentId, ver.Version)
            {
                AccessCount = ver.AccessCount,
                EndDate = ver.EndDate
            };
            if (lastSync != null)
            {
                // Milliseconds from the previous sync to the last access, so an access 2.5 seconds
                // after lastSync gives 2500; LastAccess must have a value whenever lastSync does.
                // Without a previous sync the timestamp is 1.
                item.ModificationTimestamp = (ver.LastAccess.Value - lastSync.Value).Ticks / TimeSpan.TicksPerMillisecond;
            }
            else item.ModificationTimestamp = 1;
            item.Progress = (short)ver.Progress;
            item.StartDate = ver.StartDate;
            item.SyncWithFacebook = Config.Instance.SyncSettings.SyncFacebook;
            item.TimeSpent = (int)ver.TimeSpent;
            return item;
        }

        internal static ShelfSyncItem wrap(IBookShelf shelf)
        {
            ShelfSyncItem result = new ShelfSyncItem(shelf.UniqueId)
            {
                Removed = shelf.IsRemoved,
                ModificationTimestamp = shelf.EditTime
            };
            if (shelf.IsRemoved) return result;
            // NewName stays null unless the shelf was renamed.
            result.NewName = shelf.IsRenamed ? shelf.Name : null;
            var options = new ShelfSearchArgument() { BookShelfId = shelf.Id };
            // Only the id and version are loaded and imported items are left out; platform
            // extensions and manual items are filtered out in the loop below.
            options.DetailsLevel = Retrieval.ID | Retrieval.VERSION;
            options.OmitImportedItems = true;

            var items = ItemSearch.FindAll(options);
            foreach (VersionInfo item in items)
            {
                if (!item.IsPlatformExtension && !item.IsManual)
                    result.addItem(item.DocumentId, item.Version);
            }
            return result;
        }

        internal static NoteSyncItem wrap(INote note)
        {
            NoteSyncItem item = new NoteSyncItem(note.Guid)
            {
                ModificationTimestamp = note.EditTime,
                Removed = note.IsRemoved
            };
            if (item.Removed) return item;
            item.Text = note.Text;
            item.Title = note.Name;
            return item;
        }

        internal static QuoteSyncItem wrap(IQuote qoute)
        {
            QuoteSyncItem result = new QuoteSyncItem(qoute.Guid)
            {
                ModificationTimestamp = qoute.EditTime,
                Removed = qoute.IsRemoved
            };
            if (result.Removed) return result;
            result.BookId = qoute.DocumentVersion.DocumentId;
            result.BookVersion = qoute.DocumentVersion.Version;
            result.PositionInText = qoute.TextStart;
            result.SyncWithFacebook = qoute.SyncWithFacebook;
            result.Text = qoute.Text;
            return result;
        }

        internal static BookmarkSyncItem wrap(IBookmark bookmark)
        {
            BookmarkSyncItem result = new BookmarkSyncItem(bookmark.Guid)
            {
                ModificationTimestamp = bookmark.EditTime,
                Removed = bookmark.IsRemoved
            };
            if (result.Removed) return result;
            result.BookId = bookmark.DocumentVersion.DocumentId;
            result.BookVersion = bookmark.DocumentVersion.Version;
            result.PositionInText = bookmark.TextStart;
            result.SyncWithFacebook = bookmark.SyncWithFacebook;
            result.BookmarkName = bookmark.Name;
            return result;
        }
    }
}

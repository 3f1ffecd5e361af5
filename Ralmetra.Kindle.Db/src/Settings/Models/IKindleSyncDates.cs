/*
 * Stored sync timestamps. The last trash sync date is an Option and is set through
 * UpdateTrashSyncDate.
 */
using System;
using Optional;

namespace Ralmetra.Kindle.Db.Settings.Models;

public interface IKindleSyncDates : IKindleConfigItem
{
    Option<DateTimeOffset> LastTrashSync { get; }

    void UpdateTrashSyncDate(DateTimeOffset now);
}

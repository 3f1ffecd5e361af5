using System;
using Ralmetra.Kindle.Db.DataAccess;
using Optional;
using Realms;

namespace Ralmetra.Kindle.Db.Settings.Models;

/// <summary>
/// The one stored record (key 1) of when the Kindle trash was last synchronized.
/// </summary>
[Preserve(AllMembers = true)]
public class KindleSyncDates : RealmObject, IKindleSyncDates
{
    [PrimaryKey]
    public int Id { get; set; } = 1;

    public DateTimeOffset? LastTrashSyncValue { get; set; }

    public Option<DateTimeOffset> LastTrashSync =>
        LastTrashSyncValue.HasValue ? Option.Some(LastTrashSyncValue.Value) : Option.None<DateTimeOffset>();

    public void UpdateTrashSyncDate(DateTimeOffset now) => this.WriteIfManaged(() => LastTrashSyncValue = now);

    public void RestoreDefault() => this.WriteIfManaged(() => LastTrashSyncValue = null);
}

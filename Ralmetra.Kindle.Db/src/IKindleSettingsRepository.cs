/*
 * A repository that exposes the stored Kindle configuration and the sync dates through one
 * Realm-bound object.
 */
using Ralmetra.Core.Comm.Data;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Settings.Models;

namespace Ralmetra.Kindle.Db
{
    public interface IKindleSettingsRepository : IKindleRealmRepository
    {
        IKindleConfig KindleConfig { get; }
        IKindleSyncDates SyncDates { get; }
    }
}

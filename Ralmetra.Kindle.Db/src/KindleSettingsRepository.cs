/*
 * Reads the two settings rows stored under key 1 in the Realm. A missing row throws instead of
 * falling back to a default. KindleConfigIniter.InitConfig creates both rows, so it must run
 * first.
 */
using System;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Settings.Models;
using Realms;

namespace Ralmetra.Kindle.Db
{
    internal class KindleSettingsRepository : KindleRealmRepository, IKindleSettingsRepository
    {
        public KindleSettingsRepository(Realm realm)
            : base(realm)
        {
            if (realm == null)
            {
                throw new ArgumentNullException("realm");
            }
        }

        public IKindleConfig KindleConfig => GetConfigItem<KindleConfig>(1);

        public IKindleSyncDates SyncDates => GetConfigItem<KindleSyncDates>(1);

        private T GetConfigItem<T>(int key)
            where T : RealmObject, IKindleConfigItem
        {
            // For example, if no KindleSyncDates row exists, this throws "Config item
            // KindleSyncDates is not initialized".
            return Realm.FindOrNone<T>(key).ValueOrThrow(() => new Exception($"Config item {typeof(T).Name} is not initialized"));
        }
    }
}

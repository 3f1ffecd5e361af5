/*
 * Seeds the Realm with default settings rows. Inside one transaction it adds a KindleConfig built
 * from the platform info, and a default KindleSyncDates, each under key 1. A row is added only
 * when no row with that key exists, so existing rows are left as they are and repeated calls add
 * nothing.
 */
using System;
using Ralmetra.Kindle.Common.Platform;
using Ralmetra.Kindle.Db.DataAccess;
using Realms;

namespace Ralmetra.Kindle.Db
{
    public static class KindleConfigIniter
    {
        public static void InitConfig(IKindleRealmFactory kindleRealmFactory, IKindlePlatformInfo kindlePlatformInfo)
        {
            if (kindleRealmFactory == null)
            {
                throw new ArgumentNullException("kindleRealmFactory");
            }

            if (kindlePlatformInfo == null)
            {
                throw new ArgumentNullException("kindlePlatformInfo");
            }

            kindleRealmFactory.WithRealm(realm =>
                realm.RunInTransaction(() =>
                {
                    // Key 1 is the key KindleSettingsRepository reads, and it throws when the row
                    // is absent, so this must run before settings are read.
                    realm.FindOrNone<Settings.Models.KindleConfig>(1)
                        .MatchNone(() => realm.Add(Settings.Models.KindleConfig.CreateDefault(kindlePlatformInfo), false));
                    CreateDefaultSettings<Settings.Models.KindleSyncDates>(realm, 1);

                }));
        }

        /// <summary>
        /// Inserts a default-constructed T only when FindOrNone finds no row for the key. Realm.Add
        /// needs an open write transaction, which InitConfig supplies.
        /// </summary>
        private static void CreateDefaultSettings<T>(Realm realm, int key) where T : RealmObject, new()
        {
            if (realm == null)
            {
                throw new ArgumentNullException("realm");
            }

            realm.FindOrNone<T>(key).MatchNone(() => realm.Add(new T(), false));
        }
    }
}

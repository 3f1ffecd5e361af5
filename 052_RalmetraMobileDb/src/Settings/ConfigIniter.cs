using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Db.Unlimited.Models;
using System;
using Realms;

namespace Ralmetra.Mobile.Db.Settings
{
    /// <summary>
    /// Creates each settings singleton with key 1 only when it is missing, so calling it again
    /// keeps stored values.
    /// </summary>
    public static class ConfigIniter
    {
        public static void InitConfig(IRealmFactory realmFactory, IPlatformInfo platformInfo)
        {
            if (realmFactory == null)
            {
                throw new ArgumentNullException(nameof(realmFactory));
            }

            if (platformInfo == null)
            {
                throw new ArgumentNullException(nameof(platformInfo));
            }

            // All defaults are added in one transaction, so a failure leaves none of them
            // half-created.
            realmFactory.WithRealm(realm => realm.RunInTransaction(() =>
                {
#pragma warning disable RealmDB
                    CreateDefaultSettings<AccountInfo>(realm, 1);
                    CreateDefaultSettings<AccountSettings>(realm, 1);

                    // Audio settings and AppConfig depend on the platform, so they are built
                    // through CreateDefault instead of a parameterless constructor.
                    var audio = realm.FindOrNone<AudioSettings>(1);
                    audio.MatchNone(() =>
                        {
                            var newItem = AudioSettings.CreateDefault(platformInfo);
                            realm.Add(newItem);
                        });

                    var auth = realm.FindOrNone<AppConfig>(1);
                    auth.MatchNone(() =>
                        {
                            var newItem = AppConfig.CreateDefault(platformInfo);
                            realm.Add(newItem);
                        });
                    CreateDefaultSettings<CommonSettings>(realm, 1);
                    CreateDefaultSettings<ReaderSettings>(realm, 1);
                    CreateDefaultSettings<SyncDates>(realm, 1);
                    CreateDefaultSettings<UnlimitedInfo>(realm, 1);
#pragma warning restore RealmDB
                }));
        }

        /// <summary>
        /// Assumes the parameterless constructor of T sets its primary key to the value passed as
        /// key; this method does not set it.
        /// </summary>
        private static void CreateDefaultSettings<T>(Realm realm, int key)
            where T : RealmObject, new()
        {
            if (!realm.FindOrNone<T>(key).HasValue)
            {
                realm.Add(new T());
            }
        }
    }
}

/*
 * Seeds the database with one default record per settings type, inside a single write transaction
 * on a realm from the factory. Each record is added only when none exists under its id, so
 * repeated calls leave existing settings untouched. Audio settings and the app config build their
 * defaults from platform info; the other types use their parameterless constructors.
 */
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Db.Unlimited.Models;
using System;
using Realms;

namespace Ralmetra.Mobile.Db.Settings
{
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

            realmFactory.WithRealm(realm => realm.RunInTransaction(() =>
                {
#pragma warning disable RealmDB
                    CreateDefaultSettings<AccountInfo>(realm, AccountInfo.AccountInfoId);
                    CreateDefaultSettings<AccountSettings>(realm, AccountSettings.AccountSettingsId);

                    // Audio and app config are built inline instead of through
                    // CreateDefaultSettings because their defaults depend on platformInfo.
                    var audio = realm.FindOrNone<AudioSettings>(AudioSettings.AudioSettingsId);
                    audio.MatchNone(() =>
                        {
                            var newItem = AudioSettings.CreateDefault(platformInfo);
                            realm.Add(newItem);
                        });

                    var auth = realm.FindOrNone<AppConfig>(AppConfig.AppConfigId);
                    auth.MatchNone(() =>
                        {
                            var newItem = AppConfig.CreateDefault(platformInfo);
                            realm.Add(newItem);
                        });
                    CreateDefaultSettings<CommonSettings>(realm, CommonSettings.CommonSettingsId);
                    CreateDefaultSettings<ReaderSettings>(realm, ReaderSettings.ReaderSettingsId);
                    CreateDefaultSettings<SyncDates>(realm, SyncDates.SyncDatesId);
                    CreateDefaultSettings<UnlimitedInfo>(realm, UnlimitedInfo.UnlimitedInfoId);
#pragma warning restore RealmDB
                }));
        }

        /// <summary>
        /// The key is used only for the lookup; the added object keeps whatever primary key its
        /// parameterless constructor gives it.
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

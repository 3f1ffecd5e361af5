/*
 * Gives settings repositories typed access to the single stored record of each configuration type,
 * always looked up under primary key 1. Derived repositories expose these records through their
 * own interfaces. A missing record throws instead of yielding a default, so the records must be
 * created before any getter is read.
 */
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings.Models;
using System;
using Optional;
using Optional.Unsafe;
using Realms;

namespace Ralmetra.Mobile.Db.Settings
{
    internal abstract class BaseSettingsRepository : RealmRepository
    {
        protected BaseSettingsRepository(Realm realm)
            : base(realm)
        { }

        /// <summary>
        /// Throws a plain Exception naming the type when no record has that key, so callers never
        /// receive a null settings object.
        /// </summary>
        private T GetConfigItem<T>(int key)
            where T : RealmObject, IConfigItem
        {
            var option = Realm.FindOrNone<T>(key);
            if (!option.HasValue)
            {
                throw new Exception($"config {typeof(T).Name} is not initialized");
            }
            return option.ValueOrFailure();
        }

        protected AccountInfo GetAccountInfo()
        {
            return GetConfigItem<AccountInfo>(1);
        }

        protected AppConfig GetAppConfig()
        {
            return GetConfigItem<AppConfig>(1);
        }

        protected AccountSettings GetAccount()
        {
            return GetConfigItem<AccountSettings>(1);
        }

        protected AudioSettings GetAudio()
        {
            return GetConfigItem<AudioSettings>(1);
        }

        protected CommonSettings GetCommon()
        {
            return GetConfigItem<CommonSettings>(1);
        }

        protected ReaderSettings GetReader()
        {
            return GetConfigItem<ReaderSettings>(1);
        }

        protected SyncDates GetSyncDates()
        {
            return GetConfigItem<SyncDates>(1);
        }
    }
}

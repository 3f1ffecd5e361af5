/*
 * Reads one value from a settings record with a short-lived realm: each GetSettings call opens a
 * realm through the factory, resolves the settings repository on it, applies the caller's selector
 * and returns the selected value. The overloads differ only in which record the selector receives.
 * Instance resolves its factory from the IoC container on first use, and Create builds a separate
 * reader around a given factory.
 */
using System;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Db.Settings.Models;

namespace Ralmetra.Mobile.Db.Settings
{
    public class SettingsReader : ISettingsReader
    {
#pragma warning disable RECS0108 // Warns about static fields in generic types
        /// <summary>
        /// Lazy defers the container lookup until Instance is first read, so IRealmFactory must be
        /// registered by then.
        /// </summary>
        private static readonly Lazy<ISettingsReader> Lazy
            = new Lazy<ISettingsReader>(() => new SettingsReader(IoCContainer.Instance.Resolve<IRealmFactory>()));
#pragma warning restore RECS0108 // Warns about static fields in generic types

        public static ISettingsReader Instance => Lazy.Value;

        private SettingsReader(IRealmFactory realmFactory)
        {
            _realmFactory = realmFactory;
        }

        public static ISettingsReader Create(IRealmFactory factory)
        {
            if(factory == null)
            {
                throw new ArgumentNullException(nameof(factory));
            }

            return new SettingsReader(factory);
        }

        public T GetSettings<T>(
            Func<IAppConfig, T> selector)
        {
            return ReadSettings(repo => selector(repo.AppConfig));
        }

        public T GetSettings<T>(Func<IAccountSettings, T> selector)
        {
            return ReadSettings(repo => selector(repo.Account));
        }

        public T GetSettings<T>(Func<IReaderSettings, T> selector)
        {
            return ReadSettings(repo => selector(repo.Reader));
        }

        public T GetSettings<T>(Func<IAudioSettings, T> selector)
        {
            return ReadSettings(repo => selector(repo.Audio));
        }

        public T GetSettings<T>(Func<ISyncDates, T> selector)
        {
            return ReadSettings(repo => selector(repo.SyncDates));
        }

        /// <summary>
        /// Every call gets its own realm and repository, so two reads can see different states if a
        /// write lands between them.
        /// </summary>
        private T ReadSettings<T>(Func<ISettingsRepository, T> settingsSelector)
        {
            if (settingsSelector == null)
            {
                throw new ArgumentNullException(nameof(settingsSelector));
            }

            return _realmFactory.WithRealm(realm =>
            {
                var repo = _realmFactory.GetRealmRepository<ISettingsRepository>(realm);
                return settingsSelector(repo);
            });
        }

        private readonly IRealmFactory _realmFactory;
    }
}

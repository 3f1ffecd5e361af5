/*
 * Lets callers change one section of stored settings: each WriteSettings overload wraps the
 * caller's action in a lambda that selects that section from a settings repository, and Write runs
 * it inside a realm from the factory.
 */
using System;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.Db.Settings
{
    public class SettingsWriter : ISettingsWriter
    {
        /// <summary>
        /// The first access builds the shared writer, resolving IRealmFactory from the IoC
        /// container, so the container must resolve it by then.
        /// </summary>
        public static ISettingsWriter Instance => Lazy.Value;

        private readonly IRealmFactory _realmFactory;
        private static readonly Lazy<ISettingsWriter> Lazy = new Lazy<ISettingsWriter>(() => new SettingsWriter(IoCContainer.Instance.Resolve<IRealmFactory>()));

        /// <summary>
        /// Private, so Instance is the only way to get a writer.
        /// </summary>
        private SettingsWriter(IRealmFactory realmFactory)
        {
            _realmFactory = realmFactory;
        }

        public void WriteSettings(Action<IAppConfig> action)
        {
            // An IAppConfig action receives repo.AppConfig; the other overloads differ only in the
            // section passed.
            Write(repo => action(repo.AppConfig));
        }

        public void WriteSettings(Action<IAccountSettings> action)
        {
            Write(repo => action(repo.Account));
        }

        public void WriteSettings(Action<IReaderSettings> action)
        {
            Write(repo => action(repo.Reader));
        }

        public void WriteSettings(Action<ISyncDates> action)
        {
            Write(repo => action(repo.SyncDates));
        }

        private void Write(Action<ISettingsRepository> settingsSelector)
        {
            if (settingsSelector == null)
            {
                throw new ArgumentNullException(nameof(settingsSelector));
            }

            _realmFactory.WithRealm(realm =>
            {
                // The repository is requested for the realm given to this callback, and the action
                // runs before the callback returns.
                var repo = _realmFactory.GetRealmRepository<ISettingsRepository>(realm);
                settingsSelector(repo);
            });
        }
    }
}

/*
 * Applies a caller's change to the stored Kindle configuration. WriteSettings wraps the action so
 * it receives the settings repository's KindleConfig, and Write runs it against a repository
 * obtained from the realm factory inside a WithRealm callback. Nothing is returned.
 */
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using System;

namespace Ralmetra.Kindle.Db.Settings
{
    public class KindleSettingsWriter : IKindleSettingsWriter
    {
        private readonly IKindleRealmFactory _kindleRealmFactory;

        /// <summary>
        /// A null container throws ArgumentNullException, and the realm factory is resolved only
        /// this once.
        /// </summary>
        public KindleSettingsWriter(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            _kindleRealmFactory = container.Resolve<IKindleRealmFactory>();
        }

        /// <summary>
        /// The action mutates the KindleConfig it is given; whether that change is stored is up to
        /// WithRealm and the repository.
        /// </summary>
        public void WriteSettings(Action<IKindleConfig> action)
        {
            Write(repo => action(repo.KindleConfig));
        }

        private void Write(Action<IKindleSettingsRepository> settingsSelector)
        {
            _kindleRealmFactory.WithRealm(realm =>
            {
                var settingsRepo = _kindleRealmFactory.GetRealmRepository<IKindleSettingsRepository>(realm);
                settingsSelector(settingsRepo);
            });
        }
    }
}

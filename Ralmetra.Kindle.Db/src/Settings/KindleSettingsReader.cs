/*
 * Reads one value out of the stored Kindle configuration. GetSettings wraps the caller's selector
 * so it runs against the settings repository's KindleConfig. ReadSettings takes that repository
 * from the realm factory inside a WithRealm callback and hands back whatever the selector
 * returned.
 */
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using System;

namespace Ralmetra.Kindle.Db.Settings
{
    public class KindleSettingsReader : IKindleSettingsReader
    {
        private readonly IKindleRealmFactory _kindleRealmFactory;

        /// <summary>
        /// A null container throws ArgumentNullException. The factory is resolved here only once,
        /// so every later read uses this same instance.
        /// </summary>
        public KindleSettingsReader(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            _kindleRealmFactory = container.Resolve<IKindleRealmFactory>();
        }

        public T GetSettings<T>(Func<IKindleConfig, T> selector)
        {
            return ReadSettings(repo => selector(repo.KindleConfig));
        }

        /// <summary>
        /// The repository is fetched inside the WithRealm lambda and passed straight to the
        /// selector. The lambda's result becomes WithRealm's result, so a selector should extract
        /// plain values while the repository is still in hand.
        /// </summary>
        private T ReadSettings<T>(Func<IKindleSettingsRepository, T> settingsSelector)
        {
            return _kindleRealmFactory.WithRealm(realm =>
            {
                var settingsRepo = _kindleRealmFactory.GetRealmRepository<IKindleSettingsRepository>(realm);
                return settingsSelector(settingsRepo);
            });
        }
    }
}

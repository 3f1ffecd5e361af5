using System;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Mobile.Db;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Store
{
    /// <summary>
    /// A guest, or a signed-in user who never had a subscription, may start a trial.
    /// </summary>
    public class TrialValidator : ITrialValidator
    {
        private readonly IContainer _container;
        private readonly ISettingsReader _settingsReader;
        private readonly IRealmFactory _realmFactory;

        public TrialValidator(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _settingsReader = container.Resolve<ISettingsReader>();
            _realmFactory = container.Resolve<IRealmFactory>();
        }

        public bool IsUserEligibleForTrial()
        {
            if (!_settingsReader.GetSettings((IAppConfig config) => config.IsActivated))
            {
                return true;
            }

            return _realmFactory.WithRealm(realm =>
                _container.ResolveWithRealm<IUnlimitedInfoRepository>(realm).GetCurrent().State == UnlimitedState.NEW_USER);
        }
    }
}

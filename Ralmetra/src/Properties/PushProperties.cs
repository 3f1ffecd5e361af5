using System;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC;
using Optional;

namespace Ralmetra.Properties
{
    /// <summary>
    /// The account's state in the database, read once Init has run (the app's start calls it after
    /// the database is open; a message or token arriving earlier finds none of it), and the token
    /// waiting to be registered, kept in the app's stored settings outside the database.
    /// </summary>
    public class PushProperties : IPushProperties
    {
        private const string PendingTokenKey = "push_pending_token";
        private const string PendingTokenTypeKey = "push_pending_token_type";

        private readonly IContainer _container;
        private readonly ISettings _settings;
        private Option<ISettingsReader> _reader;

        public PushProperties(IContainer container, ISettings settings)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        public Option<bool> IsActivated => _reader.Map(r => r.GetSettings((IAppConfig c) => c.IsActivated));

        public Option<string> PushRegistrationId => _reader.FlatMap(r => r.GetSettings((IAppConfig c) => c.PushRegistrationId));

        /// <summary>The type of the registered token; none while no token is registered.</summary>
        public Option<PushTokenType> PushRegistrationType => PushRegistrationId.FlatMap(_ => _reader.Map(r => r.GetSettings((IAppConfig c) => c.PushRegistrationType)));

        public Option<string> ServerAddress => _reader.FlatMap(r => r.GetSettings((IAppConfig c) => c.ServerAddress).SomeNotNull());

        public Option<string> UserName => _reader.FlatMap(r => r.GetSettings((IAppConfig c) => c.UserName));

        public Option<Country> Country => _reader.Map(r => r.GetSettings((IAccountSettings a) => a.Country));

        public Option<UnlimitedState> UnlimitedState => _reader.Map(_ =>
        {
            var realmFactory = _container.Resolve<IRealmFactory>();
            return realmFactory.WithRealm(realm => _container.ResolveWithRealm<IUnlimitedInfoRepository>(realm).GetCurrent().State);
        });

        public Option<string> PendingToken => _settings.GetValueOrDefault(PendingTokenKey, string.Empty).SomeWhen(token => token.Length > 0);

        public Option<PushTokenType> PendingTokenType => _settings.GetValueOrDefault(PendingTokenTypeKey, -1).SomeWhen(type => type >= 0).Map(type => (PushTokenType)type);

        public void Init() => _reader = _container.Resolve<ISettingsReader>().Some();

        public void SetPendingToken(string token, PushTokenType tokenType)
        {
            _settings.AddOrUpdateValue(PendingTokenKey, token);
            _settings.AddOrUpdateValue(PendingTokenTypeKey, (int)tokenType);
        }

        public void ClearPendingToken()
        {
            _settings.Remove(PendingTokenKey);
            _settings.Remove(PendingTokenTypeKey);
        }
    }
}

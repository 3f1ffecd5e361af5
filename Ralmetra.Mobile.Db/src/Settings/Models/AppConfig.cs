using System;
using System.Collections.Generic;
using System.Linq;
using Optional;
using PropertyChanged;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Events;
using Ralmetra.Mobile.Db.Models;
using Ralmetra.Mobile.LegacyDB.Models.Settings;
using Realms;
using LegacyExternalAccount = Ralmetra.Mobile.LegacyDB.Models.ExternalAccount;

namespace Ralmetra.Mobile.Db.Settings.Models
{
    /// <summary>
    /// Single record (key 1) with the account, the server addresses and the run/sync times.
    /// Optional and enum values are stored as nullable/int *Value properties.
    /// </summary>
    [Preserve(AllMembers = true)]
    internal class AppConfig : RealmObject, IAppConfig, IImportAppConfig
    {
        public const int AppConfigId = 1;

        private IList<ExternalAccount> _externalAccountList;

        [PrimaryKey]
        [DoNotNotify]
        public int Id { get; set; } = AppConfigId;

        public string DocumentFolder { get; set; }

        public string TempFolder { get; set; }

        public string VendorId { get; set; }

        public DateTimeOffset? LastSyncValue { get; set; }

        public DateTimeOffset? LastRunUtcValue { get; set; }

        public DateTimeOffset? LastPersonalizedListRefreshValue { get; set; }

        public DateTimeOffset? TimeOfLastErrorValue { get; set; }

        public string UserNameValue { get; set; }

        public string PasswordValue { get; set; }

        public long? DeviceIdValue { get; set; }

        public int UserDomainValue { get; set; }

        public string LanLocale { get; set; }

        public string RalmetraUserNameValue { get; set; }

        public string UserBrand { get; set; }

        public int NewWordsRead { get; set; }

        public string ServerAddress { get; set; }

        public string BaseAddress { get; set; }

        public string CatalogueAddress { get; set; }

        public bool IsActivated { get; set; }

        public string PushRegistrationId { get; set; }

        public int PushRegistrationTypeValue { get; set; }

        public bool IsRegisteredForPush { get; set; }

        [Realms.Preserve]
        [WovenProperty]
        public IList<ExternalAccount> ExternalAccountList
        {
            get
            {
                if (_externalAccountList == null)
                {
                    _externalAccountList = GetListValue<ExternalAccount>(nameof(ExternalAccountList));
                }
                return _externalAccountList;
            }
        }

        public IEnumerable<IExternalAccount> ExternalAccounts => ExternalAccountList;

        public Option<DateTimeOffset> LastSync => LastSyncValue.ToOption();

        public Option<DateTimeOffset> LastRunUtc => LastRunUtcValue.ToOption();

        public bool FirstRun => !LastRunUtcValue.HasValue;

        public Option<string> UserName => UserNameValue.SomeNotNull();

        public Option<string> Password => PasswordValue.SomeNotNull();

        public Option<long> DeviceId => DeviceIdValue.ToOption();

        public long DeviceIdOrDefault => DeviceIdValue ?? 0;

        public Domain UserDomain => (Domain) UserDomainValue;

        /// <summary>
        /// From the country of the device locale (UpdateLanLocale).
        /// </summary>
        public UserLocale UserLocale
        {
            get
            {
                switch ((LanLocale ?? string.Empty).ToUpperInvariant())
                {
                    case "PL": return UserLocale.Pl;
                    case "DE": case "AT": case "CH": return UserLocale.De;
                    case "GB": case "US": case "IE": return UserLocale.En;
                    default: return UserLocale.Other;
                }
            }
        }

        public Option<string> RalmetraUserName => RalmetraUserNameValue.SomeNotNull();

        public PushTokenType PushRegistrationType => (PushTokenType) PushRegistrationTypeValue;

        Option<string> IAppConfig.PushRegistrationId => PushRegistrationId.SomeNotNull();

        public bool IsUserLoggedIn => IsActivated && UserNameValue != null;

        public bool IsSignedInWithRalmetra => IsUserLoggedIn && UserDomain == Domain.PLAY;

        public bool IsSignedInWithTalvoZo => IsUserLoggedIn && UserDomain == Domain.TALVOZO;

        public bool IsSignedInWithPlay => IsUserLoggedIn && UserDomain == Domain.GOOGLE_PLAY;

        public bool IsSignedInWithPolkomtel => IsUserLoggedIn && UserDomain == Domain.PLUS;

        /// <summary>
        /// The document folder comes from the platform; the addresses stay empty until the
        /// resolver stores a server config.
        /// </summary>
        public static AppConfig CreateDefault(IPlatformInfo platformInfo)
        {
            return new AppConfig
            {
                DocumentFolder = platformInfo.DocumentsDir,
                TempFolder = platformInfo.TempDir,
                VendorId = platformInfo.VendorId.ValueOr((string) null)
            };
        }

        public void UpdateLastSync(Option<DateTimeOffset> lastSync)
        {
            this.Write(() => LastSyncValue = lastSync.Match(x => x, () => (DateTimeOffset?) null));
        }

        public void UpdateLastRun()
        {
            this.Write(() => LastRunUtcValue = DateTimeOffset.UtcNow);
        }

        public void UpdateLanLocale(string country)
        {
            this.Write(() => LanLocale = country);
        }

        public void UpdatePushRegistration(string token, PushTokenType tokenType)
        {
            this.Write(
                () =>
                {
                    PushRegistrationId = token;
                    PushRegistrationTypeValue = (int) tokenType;
                    IsRegisteredForPush = token != null;
                }
            );
        }

        public void SaveServerConfig(ServerConfig serverConfig)
        {
            this.Write(
                () =>
                {
                    ServerAddress = serverConfig.SyncAddress;
                    BaseAddress = serverConfig.BaseAddress;
                }
            );
            AppConfigEvents.ServerConfigStored.Publish(serverConfig);
        }

        public void SaveSignUpConfig(string login, string password, long deviceId, Domain domain, Option<string> vendorId)
        {
            this.Write(
                () =>
                {
                    UserNameValue = login;
                    PasswordValue = password;
                    DeviceIdValue = deviceId;
                    UserDomainValue = (int) domain;
                    vendorId.MatchSome(id => VendorId = id);
                    IsActivated = true;
                }
            );
        }

        /// <summary>
        /// A null name or brand from the server overwrites the stored one; only domains not yet
        /// linked come in, each as an account under the Ralmetra user name.
        /// </summary>
        public void SaveAccountsConfig(string ralmetraUserName, string brand, IEnumerable<Domain> newExternalDomains)
        {
            this.Write(
                () =>
                {
                    RalmetraUserNameValue = ralmetraUserName;
                    UserBrand = brand;
                    foreach (var domain in newExternalDomains)
                    {
                        ExternalAccountList.Add(new ExternalAccount { UserName = ralmetraUserName ?? string.Empty, DomainValue = (int) domain, AuthToken = string.Empty });
                    }
                }
            );
        }

        public void ClearSignUpConfig()
        {
            this.Write(
                () =>
                {
                    UserNameValue = null;
                    PasswordValue = null;
                    DeviceIdValue = null;
                    UserDomainValue = (int) Domain.DEFAULT;
                    RalmetraUserNameValue = null;
                    UserBrand = null;
                    IsActivated = false;
                    ExternalAccountList.Clear();
                }
            );
        }

        public void ResetWordsRead()
        {
            this.Write(() => NewWordsRead = 0);
        }

        /// <summary>
        /// A legacy device id of 0 means the old app was never activated.
        /// </summary>
        public void ImportLegacyConfigData(ConfigDto config, IEnumerable<LegacyExternalAccount> externalAccounts)
        {
            this.Write(
                () =>
                {
                    if (!string.IsNullOrEmpty(config.DocumentFolder))
                    {
                        DocumentFolder = config.DocumentFolder;
                    }
                    LastSyncValue = config.LastSync;
                    LastRunUtcValue = config.LastRunUtc;
                    UserNameValue = string.IsNullOrEmpty(config.UserName) ? null : config.UserName;
                    PasswordValue = config.Password;
                    DeviceIdValue = config.DeviceId == 0 ? (long?) null : config.DeviceId;
                    IsActivated = config.DeviceId != 0;
                    UserDomainValue = (int) config.UserDomain;
                    VendorId = config.VendorId ?? VendorId;
                    LanLocale = config.LanLocale;
                    RalmetraUserNameValue = config.RalmetraUserName;
                    NewWordsRead = config.NewWordsRead;
                    UserBrand = config.UserBrand;
                    foreach (var account in externalAccounts)
                    {
                        ExternalAccountList.Add(new ExternalAccount { UserName = account.Username ?? string.Empty, DomainValue = (int) account.Domain, AuthToken = account.AuthToken ?? string.Empty });
                    }
                }
            );
        }

        public void RestoreDefault(IPlatformInfo platformInfo)
        {
            ClearSignUpConfig();
            this.Write(
                () =>
                {
                    DocumentFolder = platformInfo.DocumentsDir;
                    LastSyncValue = null;
                    NewWordsRead = 0;
                }
            );
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            switch (propertyName)
            {
                case nameof(LastSyncValue):
                    RaisePropertyChanged(nameof(LastSync));
                    break;
                case nameof(UserNameValue):
                    RaisePropertyChanged(nameof(UserName));
                    break;
                case nameof(IsActivated):
                    RaisePropertyChanged(nameof(IsUserLoggedIn));
                    break;
            }
        }
    }
}

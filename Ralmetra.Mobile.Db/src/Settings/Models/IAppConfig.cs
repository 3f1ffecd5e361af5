using System;
using System.Collections.Generic;
using System.ComponentModel;
using Optional;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Models;

namespace Ralmetra.Mobile.Db.Settings.Models
{
    /// <summary>
    /// The stored AppConfig: the signed-in account, server addresses, sync and run times, push
    /// registration. Each change runs in a write transaction.
    /// </summary>
    public interface IAppConfig : IConfigItem, INotifyPropertyChanged
    {
        string DocumentFolder { get; }

        string TempFolder { get; }

        Option<DateTimeOffset> LastSync { get; }

        Option<DateTimeOffset> LastRunUtc { get; }

        bool FirstRun { get; }

        Option<string> UserName { get; }

        Option<string> Password { get; }

        Option<long> DeviceId { get; }

        long DeviceIdOrDefault { get; }

        Domain UserDomain { get; }

        UserLocale UserLocale { get; }

        Option<string> RalmetraUserName { get; }

        IEnumerable<IExternalAccount> ExternalAccounts { get; }

        string ServerAddress { get; }

        string BaseAddress { get; }

        string CatalogueAddress { get; }

        bool IsActivated { get; }

        bool IsUserLoggedIn { get; }

        bool IsSignedInWithRalmetra { get; }

        bool IsSignedInWithTalvoZo { get; }

        bool IsSignedInWithPlay { get; }

        bool IsSignedInWithPolkomtel { get; }

        Option<string> PushRegistrationId { get; }

        PushTokenType PushRegistrationType { get; }

        void UpdateLastSync(Option<DateTimeOffset> lastSync);

        void UpdateLastRun();

        void UpdateLanLocale(string country);

        void UpdatePushRegistration(string token, PushTokenType tokenType);

        void SaveServerConfig(ServerConfig serverConfig);

        void SaveSignUpConfig(string login, string password, long deviceId, Domain domain, Option<string> vendorId);

        void SaveAccountsConfig(string ralmetraUserName, string brand, IEnumerable<Domain> newExternalDomains);

        void ClearSignUpConfig();

        void ResetWordsRead();
    }
}

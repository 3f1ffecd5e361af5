/*
 * Decides whether the user still has to pick a country, applies a chosen country to the
 * application's cultures and resource cultures, and asks the resolver for a country's server
 * configuration. _lastChosenCountry is set by ChangeUiToCountry and read by ShouldChooseCountry
 * and IsCountryChosen, so the answers depend on earlier calls on the same instance.
 * ResolveServerAddress also writes the static SslCoreWrapper.CertificateServerName on every path,
 * including failure.
 */
using System;
using System.Globalization;
using Ralmetra.Api.Auth.Model;
using Ralmetra.Api.Auth.Model.Enums;
using Ralmetra.Api.Auth.Model.Models;
using Ralmetra.Core.Comm.Client.Http.Security;
using Ralmetra.Kindle.Common;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Common.Db;
using Ralmetra.Kindle.Common.Db.Events;
using Ralmetra.Kindle.Common.Events;
using static Ralmetra.Kindle.Common.Events.DomainEvents;
using Ralmetra.Kindle.Common.Extensions;
using Ralmetra.Kindle.Common.Handlers;
using Ralmetra.Kindle.Common.Helpers;
using Ralmetra.Kindle.Common.Sync;
using Ralmetra.Kindle.Common.Sync.Errors;
using Ralmetra.Kindle.Resources;
using Ralmetra.Kindle.Sync.Extensions;
using Ralmetra.Kindle.Utils.Client;
using Ralmetra.Kindle.Utils.Client.Extensions;
using Optional;
using Optional.Unsafe;
using Unit = System.Reactive.Unit;

namespace Ralmetra.Kindle.Sync
{
    public class CountryService : ICountryService
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IKindleDatabase _database;

        /// <summary>
        /// Stays None until ChangeUiToCountry runs, and is kept only in memory for this instance.
        /// </summary>
        private Option<Country> _lastChosenCountry = default;

        /// <summary>
        /// Virtual, so a subclass can supply the language code instead of the current UI culture's
        /// two-letter name.
        /// </summary>
        protected virtual string IsoLanguageCode => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

        public CountryService(IConnectionFactory connectionFactory, IKindleDatabase database)
        {
            _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            _database = database ?? throw new ArgumentNullException(nameof(database));
        }

        /// <summary>
        /// Wraps an exception as a None result carrying ResolveServerAddressError.GeneralError.
        /// </summary>
        private static Option<ServerConfig, ResolveServerAddressError> GeneralError(Exception e) =>
            default(ServerConfig).None<ServerConfig, ResolveServerAddressError>(ResolveServerAddressError.GeneralError(e));

        public bool ShouldChooseCountry()
        {
            // A remembered country wins. Otherwise the UI language code is converted to a country,
            // and a language with no matching country yields None.
            var fromIsoCodeOption = _lastChosenCountry.Else(() => CountryConvert.FromIsoCode(IsoLanguageCode));
            return fromIsoCodeOption.Match(
                some: country =>
                {
                    // A country is applied even when it was remembered already, and then no choice
                    // is needed. Only the None case returns true.
                    ChangeUiToCountry(country);
                    return false;
                },
                none: () => true);
        }

        public void ChangeUiToCountry(Country country)
        {
            _lastChosenCountry = country.Some();
            Application.DefaultCountry = country;

            var cultureInfo = country.ToCultureInfo();
            // Setting the default thread cultures as well as the current culture makes threads
            // started later use the new culture too.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture = cultureInfo;
            // The comparison has to run before the next line assigns CurrentUICulture, because
            // afterwards the two cultures would always be equal.
            var uiCultureChanged = CultureInfo.CurrentUICulture != cultureInfo;
            CultureInfo.CurrentUICulture = AppResources.Culture = Errors.Culture = TextResources.Culture = cultureInfo;

            // Event should be sent when culture change
            if (uiCultureChanged)
            {
                // Published only on a real UI culture change, so choosing the same country twice
                // raises the event once.
                UiCultureChanged.Publish();
            }
        }

        public Option<ServerConfig, ResolveServerAddressError> ResolveServerAddress(Country country)
        {
            var resolver = _connectionFactory.CreateResolver();
            try
            {
                // The async resolver call is blocked on synchronously, and a null response becomes
                // None.
                var responseOption = resolver
                    .ResolveCountry(country.ToIsoCode(), MobileOperatingSystem.Android)
                    .GetAwaiter().GetResult()
                    .SomeNotNull();

                // Both branches return Some. A null response yields the fallback config rather
                // than an error, and only an exception produces the error result.
                return Option.Some<ServerConfig, ResolveServerAddressError>(responseOption.Match(
                    some: resp =>
                    {
                        // The certificate name follows the base address the resolver returned.
                        SslCoreWrapper.CertificateServerName = resp.BaseAddress;
                        return resp.ToServerConfig();
                    },
                    none: () =>
                    {
                        SslCoreWrapper.CertificateServerName = AppConstants.ServerBaseAddress;
                        return ServerConfig.GetFallbackConfig();
                    }));
            }
            catch (Exception e)
            {
                // After a failure the certificate name falls back to the configured base address,
                // and the caller receives GeneralError.
                this.LogWarning("Unable to resolve server address. Value from config will be used.", e);
                SslCoreWrapper.CertificateServerName = AppConstants.ServerBaseAddress;
                return GeneralError(e);
            }
        }

        public bool IsCountryChosen()
        {
            // Returns true if a country was chosen on this instance. Otherwise it returns true
            // only when the database holds a user, and false when User is null.
            return _lastChosenCountry.Map(_ => true).ValueOr(() =>
            {
                var databaseUserOption = _database.User.SomeNotNull();
                return databaseUserOption.Map(_ => true).ValueOr(false);
            });
        }
    }
}

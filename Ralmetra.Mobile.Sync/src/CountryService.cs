/*
 * Decides on first start whether the user must pick a country, applies a country's culture to the
 * UI, and asks the resolver service for the server configuration of a country. A country that is
 * already known is applied without asking the user. It can come from an older installation through
 * GetExistingCountry or from the device language given by IsoLanguageCode, and subclasses supply
 * both. ResolveServerAddress also sets the static certificate server name used for SSL, either to
 * the resolved address or to the fallback.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using Ralmetra.Api.Auth.Interfaces;
using Ralmetra.Api.Auth.Model.Models;
using Ralmetra.Core.Comm.Client.Http.Security;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.Common.Helpers;
using Ralmetra.Mobile.Common.Platform;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.LegacyDB;
using Ralmetra.Mobile.Db.Migrator;
using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Mobile.Sync.Extensions;
using Optional;

namespace Ralmetra.Mobile.Sync;

public abstract class CountryService : ICountryService
{
    /// <summary>
    /// Built once and returned on every offline call to ResolveServerAddress.
    /// </summary>
    private readonly Option<ServerConfig, ResolveServerAddressError> _networkError = Option.None<ServerConfig, ResolveServerAddressError>(ResolveServerAddressError.NoNetworkError);

    protected abstract string IsoLanguageCode { get; }

    [SuppressMessage("ReSharper", "CoVariantArrayConversion")]
    private static Option<ServerConfig, ResolveServerAddressError> GeneralError(Exception e)
    {
        return Option.None<ServerConfig, ResolveServerAddressError>(ResolveServerAddressError.GeneralError(e));
    }

    public bool ShouldChooseCountry(IDatabasePathProvider pathProvider)
    {
        if (pathProvider == null)
        {
            throw new ArgumentNullException(nameof(pathProvider));
        }

        // When the database exists, no country choice is asked for, and neither the country nor
        // the culture is changed.
        if (pathProvider.DatabaseExists(false))
        {
            return false;
        }

        // A country the older app stored counts before the device language.
        return GetExistingCountry().Else(() => CountryConvert.FromIsoCode(IsoLanguageCode))
            .Match(
                country =>
                {
                    AccountSettings.DefaultCountry = country;
                    ChangeUiToCountry(country);
                    return false;
                },
                () =>
                {
                    // No country could be determined, so the culture falls back to en-US and true
                    // tells the caller that the user has to choose.
                    var cultureInfo = DefaultCultureInfo();
                    CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
                    CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
                    return true;
                });
    }

    public void ChangeUiToCountry(Country country)
    {
        AccountSettings.DefaultCountry = country;
        var cultureInfo = country.ToCultureInfo();
        CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
        CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
    }

    public Option<ServerConfig, ResolveServerAddressError> ResolveServerAddress(Country country)
    {
        // When offline, the resolver is not called and the certificate server name is left as it
        // was.
        if (!IoCContainer.Instance.Resolve<IConnectivity>().IsConnected)
        {
            return _networkError;
        }

        var connectionFactory = IoCContainer.Instance.Resolve<IConnectionFactory>();
        var platformInfo = IoCContainer.Instance.Resolve<IPlatformInfo>();
        IResolverApi resolver = connectionFactory.CreateResolver();

        try
        {
            // The asynchronous resolver call is waited on synchronously; a null response becomes
            // None and selects the fallback branch below.
            var optionalResolverResponse = resolver.ResolveCountry(country.ToIsoCode(), platformInfo.ToMobileOperatingSystem()).GetAwaiter().GetResult()
                .SomeNotNull();

            return Option.Some<ServerConfig, ResolveServerAddressError>(optionalResolverResponse.Match(
                resp =>
                {
                    SslCoreWrapper.CertificateServerName = resp.BaseAddress;
                    return resp.ToServerConfig();
                },
                () =>
                {
                    // A null response still counts as success, returning the country's fallback
                    // config and setting the fallback certificate name.
                    SslCoreWrapper.CertificateServerName = AppConstants.SyncFallbackAddress;

                    return ServerConfig.GetFallbackConfig(country);
                }));
        }
        catch (Exception e)
        {
            this.LogWarning("Unable to resolve server address will use value from config", e);
            // On an exception the certificate name also falls back, but the caller gets a
            // GeneralError rather than the fallback config.
            SslCoreWrapper.CertificateServerName = AppConstants.SyncFallbackAddress;
            return GeneralError(e);
        }
    }

    /// <summary>
    /// The country an earlier installation already chose, if the platform can find one.
    /// </summary>
    protected virtual Option<Country> GetExistingCountry() => Option.None<Country>();

    /// <summary>
    /// The country in the Config table of the older app's configuration database (conf.db3) in
    /// the folder; None when there is no such database, table or known country.
    /// </summary>
    protected static Option<Country> CountryFromLegacyDb(string folder)
    {
        var dbPath = Path.Combine(folder, ConfDatabaseMigrator.ConfDbName);
        if (!File.Exists(dbPath))
        {
            return Option.None<Country>();
        }

        var sqlite = SqliteService.Instance;
        var reader = new ConfigReader();
        using (var connection = sqlite.OpenDatabase(dbPath))
        {
            // A null config or a null Country value also gives None, through SomeNotNull in the
            // FlatMap chain.
            var country = sqlite.TableExists(connection, reader.TableName)
                ? reader.Read(connection).SomeNotNull().FlatMap(config => config.Country.SomeNotNull()).FlatMap(CountryConvert.FromIsoCode)
                : Option.None<Country>();
            // Closed explicitly before the using block disposes the connection.
            sqlite.CloseDatabase(connection);
            return country;
        }
    }

    private static CultureInfo DefaultCultureInfo()
    {
        return new CultureInfo("en-US");
    }
}

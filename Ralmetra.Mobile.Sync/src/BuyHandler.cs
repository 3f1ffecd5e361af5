/*
 * Starts a book purchase by building a BuyRequest for the catalogue service from the app's stored
 * settings and sending it over a catalogue connection, returning the response or the exception
 * that stopped it.
 */
using System;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Comm.Http.Catalogue;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Mobile.Db;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Domain.Extensions;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.Mobile.Sync.Extensions;
using Optional;
using Optional.Unsafe;
using Realms;

namespace Ralmetra.Mobile.Sync;

public class BuyHandler : IBuyHandler
{
    private const int BuyTimeout = 40000;
    private readonly IConnectionFactory _connectionFactory;
    private readonly IRealmFactory _realmFactory;

    public BuyHandler(IContainer container)
    {
        if (container == null)
        {
            throw new ArgumentNullException(nameof(container));
        }

        _connectionFactory = container.Resolve<IConnectionFactory>();
        _realmFactory = container.Resolve<IRealmFactory>();
    }

    public Option<BuyStatusNewResponse, Exception> StartTransaction(long bookId, bool onlyUnlimited)
    {
        // The request is built inside a realm scope, with the settings repository resolved against
        // that realm; exceptions raised here fall outside the try below and reach the caller.
        var request = _realmFactory.WithRealm(
            realm =>
            {
                var settingsRepo = IoCContainer.Instance.ResolveWithRealm<ISettingsRepository>(realm);
                var connectionSettings = IoCContainer.Instance.Resolve<IConnectionSettings>();
                var req = new BuyRequest(connectionSettings.CatalogueServiceUrl)
                {
                    Id = bookId
                };

                var appConfig = settingsRepo.AppConfig;
                // Device id and credentials are added only when the app is activated, and each one
                // only when its Option holds a value; otherwise those fields keep their defaults.
                if (appConfig.IsActivated)
                {
                    appConfig.DeviceId.MatchSome(deviceId => req.DeviceId = deviceId);
                    appConfig.UserName.MatchSome(userName => req.Login = userName);
                    appConfig.Password.MatchSome(pass => req.Password = pass);
                }

                req.OnlyUnlimited = onlyUnlimited;
                req.PointsToUse = -1;
                return req;
            });

        try
        {
            // Sent with CatalogueConnection.UseSsl and with BuyTimeout as the timeout argument;
            // any failure while sending is logged and returned as None carrying the exception.
            return Option.Some<BuyStatusNewResponse, Exception>(_connectionFactory.WithCatalogueConnection(connection => connection.SendNew<BuyStatusNewResponse>(
                request,
                CatalogueConnection.UseSsl,
                BuyTimeout)));
        }
        catch (Exception e)
        {
            this.LogError($"{nameof(StartTransaction)} unable to buy book {bookId}");
            return Option.None<BuyStatusNewResponse, Exception>(e);
        }
    }
}

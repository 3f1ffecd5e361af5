using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Optional;
using Optional.Unsafe;
using Ralmetra.Core.Api3.Personalization;
using Ralmetra.Core.Api3.Personalization.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.PersonalizedLists;
using Ralmetra.Mobile.Db.PersonalizedLists.Models;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Dashboard;

/// <summary>
/// The dashboard's book lists from the personalization service (Api3 /v1/recommendation for a
/// logged-in user, /v1/anonymouslists otherwise), kept in the database until they expire.
/// Refresh fetches them again and replaces the stored lists; refreshes asked for while one runs
/// join it.
/// </summary>
public class PersonalizedListsService : IPersonalizedListsService
{
    private readonly IContainer _container;
    private readonly object _sync = new();
    private IObservable<Unit> _runningRefresh;
    private readonly Lazy<HttpClient> _httpClient;

    public PersonalizedListsService(IContainer container)
    {
        _container = container ?? throw new ArgumentNullException(nameof(container));
        _httpClient = new Lazy<HttpClient>(() => new HttpClient(_container.Resolve<IHttpHandlerFactory>().ProvideHandler(HttpHandlerKind.General)));
    }

    public bool IsRefreshing
    {
        get
        {
            lock (_sync)
            {
                return _runningRefresh != null;
            }
        }
    }

    public IEnumerable<PersonalizedPublicationListDto> GetAllValidLocal(IPersonalizedListsRepository personalizedListsRepository)
    {
        if (personalizedListsRepository == null)
        {
            throw new ArgumentNullException(nameof(personalizedListsRepository));
        }

        return personalizedListsRepository.GetAllNotExpiredPersonalizedPublicationLists()
            .ToList()
            .Select(list => new PersonalizedPublicationListDto(list))
            .ToList();
    }

    /// <summary>
    /// Expired once the first stored list expires, and when none is stored.
    /// </summary>
    public bool IsExpired()
    {
        return _container.Resolve<IRealmFactory>().WithRealm(realm =>
        {
            var expirations = _container.Resolve<IRealmFactory>().GetRealmRepository<IPersonalizedListsRepository>(realm)
                .GetAllPersonalizedPublicationLists()
                .ToList()
                .Select(list => list.ExpirationUtc)
                .ToList();
            return expirations.Count == 0 || expirations.Min() <= DateTimeOffset.UtcNow;
        });
    }

    public IObservable<Unit> Refresh()
    {
        return Observable.Defer(() =>
        {
            lock (_sync)
            {
                if (_runningRefresh == null)
                {
                    _runningRefresh = Observable.FromAsync(Retrieve)
                        .Do(Store)
                        .Select(_ => Unit.Default)
                        .Finally(() =>
                        {
                            lock (_sync)
                            {
                                _runningRefresh = null;
                            }
                        })
                        .Replay(1)
                        .RefCount();
                }

                return _runningRefresh;
            }
        });
    }

    private async System.Threading.Tasks.Task<PersonalizedContent> Retrieve()
    {
        var settingsReader = _container.Resolve<ISettingsReader>();
        var (isLogged, userName, password, serverAddress) = settingsReader.GetSettings(config =>
            (config.IsUserLoggedIn, config.UserName, config.Password, config.ServerAddress));
        var platformInfo = _container.Resolve<IPlatformInfo>();
        IAsyncPersonalizedListRetriever client = new PersonalizationClient(_httpClient.Value, "https://" + serverAddress + "/svc/app3");

        this.LogDebug($"{nameof(Refresh)} logged in: {isLogged}");
        if (isLogged && userName.HasValue && password.HasValue)
        {
            var request = new PersonalizationRequest(userName.ValueOrFailure(), password.ValueOrFailure())
            {
                EinkImage = platformInfo.IsSupportedEink
            };
            return await client.GetPersonalizedContentAsync(request).ConfigureAwait(false);
        }

        return await client.GetAnonymousContentAsync(PersonalizationRequest.DefaultImageWidth).ConfigureAwait(false);
    }

    /// <summary>
    /// Only a successful answer replaces the stored lists.
    /// </summary>
    private void Store(PersonalizedContent content)
    {
        this.LogDebug($"{nameof(Refresh)} status: {content.Status}, lists: {content.Lists.Length}");
        if (content.Status != PersonalContentStatus.Ok)
        {
            return;
        }

        _container.Resolve<IRealmFactory>().WithRealm(realm =>
            _container.Resolve<IRealmFactory>().GetRealmRepository<IPersonalizedListsRepository>(realm).ImportPersonalizedLists(content.Lists));
    }
}

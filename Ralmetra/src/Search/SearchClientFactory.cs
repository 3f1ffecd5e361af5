using System;
using System.Net.Http;
using Ralmetra.Core.Api3.Search;
using Ralmetra.Core.Api3.Search.Client;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;

namespace Ralmetra.Search;

/// <summary>
/// Builds the multi-search client for the server named in the settings, read on every call so a
/// changed address applies to the next search.
/// </summary>
public class SearchClientFactory : ISearchClientFactory
{
    private static readonly Lazy<HttpClient> Client = new(HttpHandlerFactory.CreateClient);
    private readonly ISettingsReader _settingsReader;

    public SearchClientFactory(ISettingsReader settingsReader)
    {
        _settingsReader = settingsReader ?? throw new ArgumentNullException(nameof(settingsReader));
    }

    public IAsyncMultiSearchApi CreateSearchClient()
    {
        var serverAddress = _settingsReader.GetSettings((IAppConfig appConfig) => appConfig.ServerAddress);
        return new SearchClient(Client.Value, "https://" + serverAddress + "/svc/app3");
    }
}

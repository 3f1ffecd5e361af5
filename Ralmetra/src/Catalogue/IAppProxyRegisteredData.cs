/*
 * JSON of a proxy-registered message: the URL-change fields plus optional searchInfo.
 */
using Ralmetra.Catalogue;
using Newtonsoft.Json;

namespace Ralmetra.Catalogue;

internal interface IAppProxyRegisteredData : INotifyUrlChangedData
{
    [JsonProperty("searchInfo")]
    CatalogueSearchInfoDto? SearchInfo { get; }
}

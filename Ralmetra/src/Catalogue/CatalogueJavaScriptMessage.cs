using System;
using Newtonsoft.Json;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Exceptions;

namespace Ralmetra.Catalogue;

/// <summary>
/// A message between the app and a catalogue page's script, as JSON: {"type":"APPPROXY:...","data":{...}}.
/// </summary>
internal class CatalogueJavaScriptMessage
{
    [JsonProperty("type")]
    public string Type { get; set; }

    [JsonProperty("data")]
    public CatalogueJavaScriptMessageData Data { get; set; }

    /// <summary>
    /// Reads a page's message and hands it to handle, which says whether it knew the type; a
    /// message that cannot be read, fails or has an unknown type is reported for the receiver,
    /// never thrown.
    /// </summary>
    public static void Receive(object receiver, string message, Func<CatalogueJavaScriptMessage, bool> handle)
    {
        try
        {
            var javaScriptMessage = JsonConvert.DeserializeObject<CatalogueJavaScriptMessage>(message);
            if (!handle(javaScriptMessage))
            {
                receiver.LogReport(new BrowserActionUnknownMessageException("Unsupported action type " + javaScriptMessage.Type), message);
            }
        }
        catch (Exception exception)
        {
            receiver.LogReport(new JavaScriptMessageReceivedException(exception.Message, exception), message);
        }
    }
}

/// <summary>
/// The data of every message type in one object: each type reads (or, going to the page, fills)
/// the fields its interface names; fields a message leaves out stay null.
/// </summary>
internal class CatalogueJavaScriptMessageData : IAppProxyRegisteredData, IChooseBookFormatData, IGoToUrlData, IGsmSsoLoginData,
    IOpenBookData, IOpenBookStatusData, IOpenBrowserData, IOpenCatalogueStatusData, IOpenPaymentPathData,
    IOpenPaymentPathStatusData, IOpenRecommendedBookData, IOpenSampleData, IOpenSampleStatusData, IOpenShelfStatusData,
    IProxyLoginRequestData, IProxyLoginRequestStatusData, IProxyRegistrationRequestData, IProxyUpdatedHeaderData,
    IReceiveBookInfoData
{
    [JsonProperty("url", NullValueHandling = NullValueHandling.Ignore)]
    public string Url { get; set; }

    [JsonProperty("store", NullValueHandling = NullValueHandling.Ignore)]
    public bool? Store { get; set; }

    [JsonProperty("searchInfo", NullValueHandling = NullValueHandling.Ignore)]
    public CatalogueSearchInfoDto? SearchInfo { get; set; }

    [JsonProperty("ebookId", NullValueHandling = NullValueHandling.Ignore)]
    public long? EbookId { get; set; }

    [JsonProperty("audiobookId", NullValueHandling = NullValueHandling.Ignore)]
    public long? AudiobookId { get; set; }

    [JsonProperty("coverUrl", NullValueHandling = NullValueHandling.Ignore)]
    public string? CoverUrl { get; set; }

    [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
    public string Title { get; set; }

    [JsonProperty("author", NullValueHandling = NullValueHandling.Ignore)]
    public string Author { get; set; }

    [JsonProperty("trash", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public bool Trash { get; set; }

    [JsonProperty("domain", NullValueHandling = NullValueHandling.Ignore)]
    public string Domain { get; set; }

    [JsonProperty("login", NullValueHandling = NullValueHandling.Ignore)]
    public string Login { get; set; }

    [JsonProperty("token", NullValueHandling = NullValueHandling.Ignore)]
    public string Token { get; set; }

    [JsonProperty("backUrl", NullValueHandling = NullValueHandling.Ignore)]
    public string BackUrl { get; set; }

    [JsonProperty("bookId", NullValueHandling = NullValueHandling.Ignore)]
    public long? BookId { get; set; }

    [JsonProperty("isUnlimited", NullValueHandling = NullValueHandling.Ignore)]
    public bool? IsUnlimited { get; set; }

    [JsonProperty("ready", NullValueHandling = NullValueHandling.Ignore)]
    public bool? Ready { get; set; }

    [JsonProperty("external", NullValueHandling = NullValueHandling.Ignore)]
    public bool? External { get; set; }

    [JsonProperty("loginRequest", NullValueHandling = NullValueHandling.Ignore)]
    public bool? LoginRequest { get; set; }

    [JsonProperty("ebook", NullValueHandling = NullValueHandling.Ignore)]
    public bool? Ebook { get; set; }

    [JsonProperty("audiobook", NullValueHandling = NullValueHandling.Ignore)]
    public bool? Audiobook { get; set; }

    [JsonProperty("playbackCoverUrl", NullValueHandling = NullValueHandling.Ignore)]
    public string? PlaybackCoverUrl { get; set; }

    [JsonProperty("redirectUrl", NullValueHandling = NullValueHandling.Ignore)]
    public string RedirectUrl { get; set; }

    [JsonProperty("downloaded", NullValueHandling = NullValueHandling.Ignore)]
    public bool? Downloaded { get; set; }

    [JsonProperty("downloading", NullValueHandling = NullValueHandling.Ignore)]
    public bool? Downloading { get; set; }

    [JsonProperty("downloadingPercentage", NullValueHandling = NullValueHandling.Ignore)]
    public int? DownloadingPercentage { get; set; }

    [JsonProperty("downloadingError", NullValueHandling = NullValueHandling.Ignore)]
    public bool? DownloadingError { get; set; }

    [JsonProperty("playbackCoverWidth", NullValueHandling = NullValueHandling.Ignore)]
    public int? PlaybackCoverWidth { get; set; }

    [JsonProperty("recentlyOpened", NullValueHandling = NullValueHandling.Ignore)]
    public bool? RecentlyOpened { get; set; }

    [JsonProperty("theme", NullValueHandling = NullValueHandling.Ignore)]
    public string Theme { get; set; }
}

/*
 * Converts a CatalogueRedirect into the query string appended to a catalogue URL. The result is
 * either empty or starts with '?'. GetUrlParams dispatches on Action and maps each payload through
 * a builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Ralmetra.Catalogue;

public static class CatalogueRedirectExtensions
{
    private const string AudiobookIdUrlParamName = "audiobookId";
    private const string EbookIdUrlParamName = "ebookId";

    public static string GetUrlParams(this CatalogueRedirect catalogueRedirect)
    {
        if (catalogueRedirect == null)
        {
            throw new ArgumentNullException(nameof(catalogueRedirect));
        }

        // An Action outside the three known values throws ArgumentOutOfRangeException. A None
        // payload yields an empty string.
        return catalogueRedirect switch
        {
            { Action: CatalogueRedirectAction.BookPage } action => action.RemoteIds.Map(BuildBookPageUrlParams).ValueOr(string.Empty),
            { Action: CatalogueRedirectAction.MainPage } => string.Empty,
            { Action: CatalogueRedirectAction.UrlAddress } action => action.Url.Map(BuildUrlAddressUrlParams).ValueOr(string.Empty),
            _ => throw new ArgumentOutOfRangeException(nameof(CatalogueRedirect.Action))
        };
    }

    private static string BuildBookPageUrlParams((Optional.Option<long> EbookId, Optional.Option<long> AudiobookId) remoteIds)
    {
        var urlParams = new List<string>();
        // The audiobook parameter comes first. For example, ebook 5 and audiobook 7 give
        // "?audiobookId=7&ebookId=5", ebook 5 alone gives "?ebookId=5", and no ids give "".
        remoteIds.AudiobookId.MatchSome(id => urlParams.Add($"{AudiobookIdUrlParamName}={id}"));
        remoteIds.EbookId.MatchSome(id => urlParams.Add($"{EbookIdUrlParamName}={id}"));

        return urlParams.Any()
            ? '?' + string.Join('&', urlParams)
            : string.Empty;
    }

    private static string BuildUrlAddressUrlParams(string url) =>
        "?redirect="+ WebUtility.UrlEncode(url);
}

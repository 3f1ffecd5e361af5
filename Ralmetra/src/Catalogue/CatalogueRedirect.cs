/*
 * Describes where the catalogue should land: a book page for optional ebook and audiobook ids, the
 * main page, or an arbitrary URL. The constructors are private behind three factories, so each
 * instance carries only the payload of its own action and the other Option properties stay None.
 */
using System;
using Optional;

namespace Ralmetra.Catalogue;

public class CatalogueRedirect
{
    public static CatalogueRedirect BookPage((Optional.Option<long> EbookId, Optional.Option<long> AudiobookId) remoteIds) =>
        new(CatalogueRedirectAction.BookPage, remoteIds);

    public static CatalogueRedirect MainPage() =>
        new(CatalogueRedirectAction.MainPage);

    public static CatalogueRedirect UrlAddress(string url) =>
        new(CatalogueRedirectAction.UrlAddress, url);

    private CatalogueRedirect(
        CatalogueRedirectAction action)
    {
        Action = action;
    }
        
    private CatalogueRedirect(
        CatalogueRedirectAction action, 
        (Optional.Option<long> EbookId, Optional.Option<long> AudiobookId) remoteIds)
        : this(action)
    {
        // RemoteIds is Some even when both ids are None; GetUrlParams then yields an empty string.
        RemoteIds = remoteIds.Some();
    }

    private CatalogueRedirect(
        CatalogueRedirectAction action,
        string url)
        : this(action)
    {
        // This check keeps Url from ever becoming Some(null).
        if (url == null)
        {
            throw new ArgumentNullException(nameof(url));
        }
            
        Url = url.Some();
    }

    public CatalogueRedirectAction Action { get; }
    public Optional.Option<(Optional.Option<long> EbookId, Optional.Option<long> AudiobookId)> RemoteIds { get; }
    public Optional.Option<string> Url { get; }
}

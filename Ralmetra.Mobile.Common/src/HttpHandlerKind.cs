namespace Ralmetra.Mobile.Common
{
    /// <summary>
    /// What an HTTP client is made for; the platform's HttpHandlerFactory picks a handler for each.
    /// </summary>
    public enum HttpHandlerKind
    {
        Default,
        General,
        GeneralFast,
        Download,
        BookCover,
        ReadShortLivedCache,
        ResolverApi,
        ReviewSync,
        Comm,
        CommDev,
        Api,
        ApiDev,
        Android
    }
}

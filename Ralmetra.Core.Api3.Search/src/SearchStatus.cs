namespace Ralmetra.Core.Api3.Search
{
    /// <summary>
    /// Numbers are sent as-is, so existing values must not be renumbered; 555 and 666 sit apart
    /// from the request errors 1 to 3.
    /// </summary>
    public enum SearchStatus
    {
        Ok = 0,
        InvalidRequest = 1,
        InvalidPhrase = 2,
        InvalidLimit = 3,
        Maintenance = 555,
        /// <summary>
        /// May or may not be unrecoverable in nature
        /// </summary>
        InternalError = 666
    }
}

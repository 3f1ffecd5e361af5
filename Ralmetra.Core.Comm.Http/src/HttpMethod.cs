namespace Ralmetra.Core.Comm.Http
{
    /// <summary>
    /// Chosen per request; the requests shown here set POST together with SendParamsAsPostBody.
    /// </summary>
    public enum HttpMethod
    {
        /// <summary>
        /// HTTP GET method is in use
        /// </summary>
        GET,

        /// <summary>
        /// HTTP POST method is in use
        /// </summary>
        POST
    }
}

namespace Ralmetra.Reader.Sync.UnlimitedMgmt
{
    public interface IExternalTokenProvider
    {
        /// <summary>
        /// Gets the token from external muthorisation provider
        /// </summary>
        /// <param name="syncSrvToken">Valid only until GetToken method is called</param>
        string GetExternalAuthToken(string syncSrvToken);
        /// <summary>
        /// True when an external token can be obtained.
        /// </summary>
        bool HasToken { get; }
    }
}

namespace Ralmetra.Kindle.Common.Sync
{
    /// <summary>
    /// Addresses and resolver parameters the desktop program's connections are built from.
    /// </summary>
    public interface IConnectionSettings
    {
        string ResolverClientUrl { get; }
        string ResolverClientAParam { get; }
        string ResolverClientBParam { get; }
        string ServerAddress { get; }
        string CatalogueServiceUrl { get; }
    }
}

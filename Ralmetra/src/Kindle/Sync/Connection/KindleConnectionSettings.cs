using Ralmetra.Mobile.Sync.Connection;

namespace Ralmetra.Kindle.Sync.Connection
{
    /// <summary>
    /// The Kindle feature talks to the same server as the app: the app's connection settings.
    /// </summary>
    public class KindleConnectionSettings : IKindleConnectionSettings
    {
        private readonly IConnectionSettings _connectionSettings;

        public KindleConnectionSettings(IConnectionSettings connectionSettings)
        {
            _connectionSettings = connectionSettings ?? throw new ArgumentNullException(nameof(connectionSettings));
        }

        public string ServerAddress => _connectionSettings.ServerAddress;

        public int ServerPort => _connectionSettings.ServerPort;

        public string CatalogueServiceUrl => _connectionSettings.CatalogueServiceUrl;
    }
}

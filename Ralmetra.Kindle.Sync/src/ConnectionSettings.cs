/*
 * Supplies connection settings to the factory. The resolver URL and credentials come from
 * AppConstants. The server address is read from the database's app record on every access, so the
 * catalogue URL follows any change stored there.
 */
using System;
using Ralmetra.Kindle.Common.Db;
using Ralmetra.Kindle.Common.Helpers;
using Ralmetra.Kindle.Common.Sync;

namespace Ralmetra.Kindle.Sync
{
    public class ConnectionSettings : IConnectionSettings
    {
        private readonly IKindleDatabase _database;

        public ConnectionSettings(IKindleDatabase database)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
        }

        public string ResolverClientUrl => AppConstants.ResolverClientUrl;
        public string ResolverClientAParam => AppConstants.ResolverUser;
        public string ResolverClientBParam => AppConstants.ResolverPassword;
        public string ServerAddress => _database.App.ServerAddress;
        /// <summary>
        /// For example, a server address of "host:8443" gives "host:8443/svc/catalogue".
        /// </summary>
        public string CatalogueServiceUrl => $"{ServerAddress}/svc/catalogue";
    }
}

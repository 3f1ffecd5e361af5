using Ralmetra.Android.Sync;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Reader.Db;

namespace Ralmetra.Reader.Sync
{
    /// <summary>
    /// Every connection uses HTTPS port 443 on the configured server, always with the same endpoint
    /// path.
    /// </summary>
    public class ConnectionFactory
    {
        public static ICoreConnection CoreConnection()
        {
            return new ExtendedCoreConnection(Config.Instance.ServerAddress,
            443,
            "/svc/sync/core.aspx");
        }
    }
}

using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Reader.Db;

namespace Ralmetra.Reader.Sync
{
    /// <summary>
    /// Every connection goes to the configured server and core port (the secured calls to that port
    /// plus the SSL offset: HTTPS 443 for the default 80), always with the same endpoint path.
    /// </summary>
    public class ConnectionFactory
    {
        public static ICoreConnection CoreConnection()
        {
            return new ExtendedCoreConnection(Config.Instance.ServerAddress,
            Config.Instance.CoreServerPort,
            "/svc/sync/core.aspx");
        }
    }
}

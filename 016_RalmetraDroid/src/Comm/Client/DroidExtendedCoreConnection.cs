using Ralmetra.Mobile.Sync.Connection;

#nullable enable
namespace Ralmetra.Droid.Comm.Client
{
    public class DroidExtendedCoreConnection : ExtendedCoreConnection, Ralmetra.Kindle.Sync.Connection.IKindleCoreConnection
    {
        /// <summary>
        /// The port is fixed at 443. Only the host varies.
        /// </summary>
        public DroidExtendedCoreConnection(string? host) : base(host, 443)
        {
        }
    }
}

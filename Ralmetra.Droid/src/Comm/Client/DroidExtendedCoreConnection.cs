using Ralmetra.Mobile.Sync.Connection;

#nullable enable
namespace Ralmetra.Droid.Comm.Client
{
    public class DroidExtendedCoreConnection : ExtendedCoreConnection, Ralmetra.Kindle.Sync.Connection.IKindleCoreConnection
    {
        /// <summary>
        /// The port is 443 unless the address names its own ("host:port", as the server-address
        /// setting's local service answers).
        /// </summary>
        public DroidExtendedCoreConnection(string? host) : this(new System.Uri("http://" + host + (host?.Contains(':') == true ? "" : ":443")))
        {
        }

        private DroidExtendedCoreConnection(System.Uri address) : base(address.Host, address.Port)
        {
        }
    }
}

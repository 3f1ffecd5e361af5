/*
 * Gives the obsolete catalogue connection a concrete form. Each SendNew overload forwards to the
 * inherited blocking GetResponse and casts the packet to T.
 */
using Ralmetra.Core.Comm.Http;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;

namespace Ralmetra.Core.Comm.Client.Http
{
    public class CatalogueConnectionNew : CatalogueConnection
    {
        public CatalogueConnectionNew(string host, int port)
            : base(host, port, DEFAULT_CATALOGUE_TIMEOUT)
        {
        }

        public CatalogueConnectionNew(string host, int port, int timeout)
            : base(host, port, timeout)
        {
        }

        public override T SendNew<T>(AbstractHttpRestRequest req)
        {
            // This overload always uses plain HTTP and the constructor's timeout.
            return SendNew<T>(req, false, ConnectionTimeout);
        }

        public override T SendNew<T>(AbstractHttpRestRequest req, bool secure)
        {
            return SendNew<T>(req, secure, ConnectionTimeout);
        }

        public override T SendNew<T>(AbstractHttpRestRequest req, bool secure, int timeout)
        {
            return (T)GetResponse(req, secure, timeout);
        }
    }
}

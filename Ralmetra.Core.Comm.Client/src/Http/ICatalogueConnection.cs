/*
 * Contract for talking to the catalogue service over HTTP REST. It has two parallel request
 * families: SendNew/SendAsync return ACatalogueNewResponse subtypes, and send returns
 * AbstractCatalogueResponse subtypes. Each family has overloads that add a secure flag and a
 * timeout.
 */
using System.Threading.Tasks;
using Ralmetra.Core.Comm.Http;
using Ralmetra.Core.Comm.Http.Catalogue;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;

namespace Ralmetra.Core.Comm.Client.Http
{
    public interface ICatalogueConnection
    {
        int ConnectionTimeout { get; }

        void Disconnect();

        T SendNew<T>(AbstractHttpRestRequest req) where T : ACatalogueNewResponse;
        T SendNew<T>(AbstractHttpRestRequest req, bool secure) where T : ACatalogueNewResponse;
        T SendNew<T>(AbstractHttpRestRequest req, bool secure, int timeout) where T : ACatalogueNewResponse;

        /// <summary>
        /// The only asynchronous entry point. If the caller omits them, secure defaults to true and
        /// timeout to 60000.
        /// </summary>
        Task<T> SendAsync<T>(AbstractHttpRestRequest req, bool secure = true, int timeout = 60000) where T : ACatalogueNewResponse;

        T send<T>(AbstractCatalogueRequest req) where T : AbstractCatalogueResponse;

        T send<T>(AbstractCatalogueRequest req, bool secure) where T : AbstractCatalogueResponse;

        T send<T>(AbstractCatalogueRequest req, bool secure, int timeout) where T : AbstractCatalogueResponse;
    }
}

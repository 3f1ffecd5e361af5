using System.Net.Http;
using Ralmetra.Core.Api3.AvailableFormats.Client;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.Mobile.Sync.Extensions;
using Ralmetra.Mobile.Sync.Publications;
using Ralmetra.Mobile.Sync.Publications.Formats;
using Ralmetra.Mobile.Sync.Publications.Meta;
using Ralmetra.Mobile.Sync.Publications.Rating;
using Ralmetra.Mobile.Sync.Shelves;

namespace Ralmetra.Tests.Parts.Sync
{
    /// <summary>
    /// The services of the app's full sync, which no module of the app registers yet, with its
    /// connection to the book service stand-in on 127.0.0.1 over plain HTTP (the app's connection
    /// goes over TLS to the production port offset).
    /// </summary>
    internal static class SyncServices
    {
        /// <summary>
        /// The app's core connection reads a publication's content metadata over TLS; here it reads
        /// it from the stand-in over plain HTTP, signing in through the container's login handler
        /// for the calls made as the logged user.
        /// </summary>
        public static void ServeContentMeta(Mock<IConnectionFactory> factory, IContainer container, int serverPort)
        {
            factory.Setup(f => f.CreateCore()).Returns(() =>
            {
                var core = new Mock<CoreWrapper>("127.0.0.1", serverPort, "/svc/sync/core.aspx") { CallBase = true };
                core.As<IExtendedCoreConnection>().Setup(c => c.RetrieveDocumentContentMeta(It.IsAny<IPublication>())).Returns((IPublication p) =>
                {
                    var request = new DocPartsRequest { DocumentId = p.RemoteId, RequestedVersion = p.Version, CurrentVersion = -1 };
                    request.AddWholePart();
                    return core.Object.ReadDocumentMeta(request);
                });
                return core.As<IExtendedCoreConnection>().Object;
            });
            factory.Setup(f => f.AsLoggedUser(It.IsAny<Func<ICoreConnection, DocMetadata>>(), It.IsAny<ICoreConnection>(), It.IsAny<bool>()))
                .Returns((Func<ICoreConnection, DocMetadata> action, ICoreConnection connection, bool stats) =>
                {
                    new ConnectionLoginHandler(container).LoginWithoutStats(connection);
                    return action(connection);
                });
        }

        public static void Register(IContainer container, int serverPort)
        {
            var connection = new Mock<CoreWrapper>("127.0.0.1", serverPort, "/svc/sync/core.aspx") { CallBase = true };
            var connectionFactory = new Mock<IConnectionFactory>();
            connectionFactory.Setup(f => f.CreateCore()).Returns(() => connection.As<IExtendedCoreConnection>().Object);
            var formats = new Mock<IAvailableFormatsClientFactory>();
            formats.Setup(f => f.CreateClient()).Returns(() => new AvailableFormatsClient(new HttpClient(), new AvailableFormatsClientOptions($"http://127.0.0.1:{serverPort}")));
            container.RegisterConstant(connectionFactory.Object);
            container.RegisterConstant(formats.Object);
            container.RegisterType<IPublicationContentService>(() => new PublicationContentService(container));
            container.RegisterType<ISyncContentFilterService, SyncContentFilterService>();
            container.RegisterType<IConnectionLoginHandler, ConnectionLoginHandler>();
            container.RegisterType<IPublicationSyncService, PublicationSyncService>();
            container.RegisterType<IShelvesSyncService, ShelvesSyncService>();
            container.RegisterType<IPublicationMetaSyncService, PublicationMetaSyncService>();
            container.RegisterType<IPublicationRatingSyncService, PublicationRatingSyncService>();
            container.RegisterType<IAvailableFormatsSyncService, AvailableFormatsSyncService>();
            container.RegisterType<IRemovePublicationSyncService, RemovePublicationSyncService>();
        }
    }
}

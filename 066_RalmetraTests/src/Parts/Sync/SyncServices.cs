using System.Net.Http;
using Ralmetra.Core.Api3.AvailableFormats.Client;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Connection;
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
        public static void Register(IContainer container, int serverPort)
        {
            var connection = new Mock<CoreWrapper>("127.0.0.1", serverPort, "/svc/sync/core.aspx") { CallBase = true };
            var connectionFactory = new Mock<IConnectionFactory>();
            connectionFactory.Setup(f => f.CreateCore()).Returns(() => (IExtendedCoreConnection)connection.As<IExtendedCoreConnection>().Object);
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

using Ralmetra.Kindle.Utils.Client;

namespace Ralmetra.Kindle.Common.Db.Events
{
    public static class AppConfigEvents
    {
        /// <summary>New server addresses were saved in the database.</summary>
        public sealed class ServerConfigStored
        {
            private ServerConfigStored(ServerConfig serverConfig)
            {
                ServerConfig = serverConfig;
            }

            public ServerConfig ServerConfig { get; }

            public static void Publish(ServerConfig serverConfig) => EventsHub.Publish(new ServerConfigStored(serverConfig));
        }
    }
}

/*
 * Raises an event that carries a stored server configuration, handed to the client events hub
 * through the static Publish.
 */
using System;

namespace Ralmetra.Mobile.Db.Events
{
    public static partial class AppConfigEvents
    {
        public class ServerConfigStored
        {
            ServerConfigStored(Common.ServerConfig serverConfig)
            {
                // A null config throws ArgumentNullException before anything reaches the hub.
                ServerConfig = serverConfig ?? throw new ArgumentNullException(nameof(serverConfig));
            }

            public Common.ServerConfig ServerConfig { get; }

            public static void Publish(Common.ServerConfig serverConfig) 
                => Ralmetra.Core.Utils.Client.EventsHub.Publish(new ServerConfigStored(serverConfig));


        }
    }
}

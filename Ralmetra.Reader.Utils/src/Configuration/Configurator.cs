using Ralmetra.Core.Comm.Drm;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Native;
using Ralmetra.Reader.Sync;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Comm.Client.Http.Security;


namespace Ralmetra.Reader.Utils.Configuration
{
    /// <summary>
    /// Entrypoint to application server configuration.<para/>
    /// Implements singleton pattern, and is used to configure application's comunication layer.<para/>
    /// </summary>
    public static class Configurator
    {
        /// <summary>
        /// Never assigned here, so the parameterless Configure does nothing unless this field is
        /// set.
        /// </summary>
        private static IConfigurator conf = null;

        /// <summary>
        /// Configures all server addresses
        /// </summary>
        public static void Configure()
        {
            Configure(conf);
        }

        /// <summary>
        /// Configures all server addresses with given configurator
        /// </summary>
        /// <param name="c"><see cref="IConfigurator"/> implementation - instance of configurator object</param>
        public static void Configure(IConfigurator c)
        {
            // A null configurator is ignored.
            if (c != null)
                c.Configure();
        }

        /// <summary>
        /// Keeps the last applied settings; replaced on every call.
        /// </summary>
        public static ServerSettings CurrentServerSettings;

        /// <summary>
        /// To ensure compatibility
        /// </summary>
        /// <param name="s">Server settings to apply</param>
        public static void SetServerConfig(ServerSettings s)
        {
			CurrentServerSettings = s;
            // Zero ports and null strings mean not given and keep the current value.
            if (s.UpdaterPort != 0)
                Config.Instance.UpdaterServerPort = s.UpdaterPort;

            if (s.CorePort != 0)
                Config.Instance.CoreServerPort = s.CorePort;

            if (s.SyncHost != null)
                Config.Instance.ServerAddress = s.SyncHost;

            if (s.CatalogueHost != null)
                Config.Instance.CatalogueHost = s.CatalogueHost;

            // Catalogue and downloader ports must be positive to be applied.
            if (s.CataloguePort > 0)
                Config.Instance.CataloguePort = s.CataloguePort;

            if (s.CoreUrl != null)
                CoreWrapper.CoreUrl = s.CoreUrl;

            if (s.SslPortOffset != null)
                SslCoreWrapper.SSL_PORT_OFFSET = s.SslPortOffset.Value;

            // SSL is always applied from the settings, whatever the other fields hold.
            CatalogueConnection.UseSsl = s.UseSsl;

            Config.Instance.UseSSL = s.UseSsl; ;

            if (s.CertHostname != null)
                SslCoreWrapper.CertificateServerName = s.CertHostname;

            //downloader params
            if (s.DownloaderHost != null)
                DownloadRequest.ServiceHost = s.DownloaderHost;

            if (s.DownloaderPath != null)
                DownloadRequest.ServicePath = s.DownloaderPath;

            if (s.DownloaderPort > 0)
                DownloadRequest.ServicePort = s.DownloaderPort;
        }
    }
}

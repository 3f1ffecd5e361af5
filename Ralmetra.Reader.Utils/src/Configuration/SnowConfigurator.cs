/*
 * Configures the Snow store. Sync, catalogue and sample downloader share one host on port 80 with
 * separate service paths, and use SSL with port offset 363, the Polish locale and auto-update off.
 * After the base settings, Configure also disables the browser verifier and turns off lazy
 * download for audio, EPUB, MOBI and PDF content. It then disables time tracing and pins the
 * latest protocol version to V7.
 */
using Ralmetra.Reader.ControlFlow;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Native;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Core.Comm.Enums;

namespace Ralmetra.Reader.Utils.Configuration
{
    /// <summary>
    ///  Configurator class for the Snow store
    /// </summary>
    public class SnowConfigurator : AbstractConfigurator
    {
        private const string CORE_HOST = "ebooks.store-two.example";
        private const int CORE_PORT = 80;
        private const string CORE_URL = "/svc/sync/core.aspx";

        private const int CATALOGUE_PORT = 80;
        private const string CATALOGUE_HOST = "ebooks.store-two.example";
        private const string CATALOGUE_ROOT_URL = "/svc/catalogue/CatalogueService.svc/";

        private const int DOWNLOADER_PORT = 80;
        private const string DOWNLOADER_URL = "/svc/downloader/epub/ContentDownloader.svc";
        private const string DOWNLOADER_HOST = "ebooks.store-two.example";

        private const bool SSL = true;
        private const int SSL_CORE_PORT = 363;

        protected override int? SslPortOffset { get { return SSL_CORE_PORT; } }
        
        protected override string CatalogueServerHost { get { return CATALOGUE_HOST; } }
        protected override int CatalogueServerPort { get { return CATALOGUE_PORT; } }
        protected override string CatalogueRootUrl { get { return CATALOGUE_ROOT_URL; } }
        protected override string SampleServerHost { get { return DOWNLOADER_HOST; } }
        protected override int SampleServerPort { get { return DOWNLOADER_PORT; } }
        protected override string SampleServerUrl { get { return DOWNLOADER_URL; } }
        protected override string SyncServerHost { get { return CORE_HOST; } }
        protected override string SyncServerUrl { get { return CORE_URL; } }
        protected override int SyncServerPort { get { return CORE_PORT; } }
        protected override string SyncServerCertificateName { get { return CORE_HOST; } }
        protected override bool UseSsl { get { return SSL; } }
        /// <summary>
        /// Returning false makes the base write AutoUpdate = false instead of the default true.
        /// </summary>
        protected override bool AutoUpdate { get { return false; } }
        /// <summary>
        /// Non-empty, so the base copies it into Config.LanLocale.
        /// </summary>
        protected override string AppLanguage { get { return "pl"; } }

        public override void Configure()
        {
            // Runs the shared configuration, including WarmUp, before the settings below change
            // SyncSettings.
            base.Configure();           

            Platform.Instance.BrowserVerifier.Enabled = false;
            Config.Instance.SyncSettings.LazyAudioDownload = false;
            Config.Instance.SyncSettings.LazyEpubDownload = false;
            Config.Instance.SyncSettings.LazyMobiDownload = false;
            Config.Instance.SyncSettings.LazyPdfDownload = false;

            TimeTrace.Disable = true;

            // Sets the static LatestVersion, so it applies process-wide from this point on.
            ProtocolVersions.LatestVersion = Versions.V7; 
        }
    }
}

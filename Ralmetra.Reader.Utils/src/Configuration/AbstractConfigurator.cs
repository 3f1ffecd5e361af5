/*
 * Pushes server addresses, ports, SSL use and locale into the shared Config instance and into
 * static request and connection settings. Subclasses override the protected properties, and
 * Configure copies each one only when it differs from its default sentinel: a null or empty
 * string, -1, or a null offset. Unset values therefore keep whatever was configured before.
 * UseSsl, whose override is required, and AutoUpdate are always written. After all settings are
 * applied, WarmUp runs unless DoWarmup is overridden to false.
 */
using Ralmetra.Core.Comm.Http.Catalogue;
using Ralmetra.Core.Comm.Drm;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Sync;
using System;
using Ralmetra.Core.Comm.Client.Http.Security;

namespace Ralmetra.Reader.Utils.Configuration
{
    /// <summary>
    /// Base class for server configurators. Abstract class as server configuration scheme, as well
    /// as platform specific details are application level settings.
    /// </summary>
    public abstract class AbstractConfigurator : IConfigurator
    {
        #region overrideables
        /// <summary>
        /// The only abstract setting; it drives Config.UseSSL and both the catalogue and downloader
        /// connections.
        /// </summary>
        protected abstract bool UseSsl { get; }

        protected virtual string SyncServerHost { get { return null; } }
        protected virtual string SyncServerUrl { get { return null; } }
        protected virtual int SyncServerPort { get { return -1; } }
        protected virtual string SyncServerCertificateName { get { return null; } }

        protected virtual string CatalogueServerHost { get { return null; } }
        protected virtual int CatalogueServerPort { get { return -1; } }
        protected virtual string CatalogueRootUrl { get { return null; } }

        /// <summary>
        /// Null leaves the current SSL port offset untouched; any value, including zero, replaces
        /// it.
        /// </summary>
        protected virtual int? SslPortOffset { get { return null; } }

        protected virtual string SampleServerHost { get { return null; } }
        protected virtual string SampleServerUrl { get { return null; } }
        protected virtual int SampleServerPort { get { return -1; } }

        protected virtual bool DoWarmup { get { return true; } }

        protected virtual string AppLanguage { get { return null; } }
        protected virtual bool AutoUpdate { get { return true; } }
        #endregion

        #region IConfigurator impl.
        /// <summary>
        /// DalnolixConfigurator and SnowConfigurator call this first and set their extra options
        /// afterwards, so they can overwrite values written here.
        /// </summary>
        public virtual void Configure()
        {
            if (!string.IsNullOrEmpty(SyncServerHost))
                Config.Instance.ServerAddress = SyncServerHost;
            // For example, a subclass that overrides only SyncServerHost and UseSsl changes the
            // address and the SSL flags. The default port -1 and the null URLs leave the existing
            // port and core URL as they are.
            if (SyncServerPort != -1)
                Config.Instance.CoreServerPort = SyncServerPort;
            
            if (!string.IsNullOrEmpty(CatalogueServerHost))
                Config.Instance.CatalogueHost = CatalogueServerHost;
            if (CatalogueServerPort != -1)
                Config.Instance.CataloguePort = CatalogueServerPort;
            
            // The same root URL is also written to the older OldCatalogueRootUrl setting, with the
            // obsolete-member warning suppressed around that assignment.
            if (!string.IsNullOrEmpty(CatalogueRootUrl))
            {
                AbstractCatalogueRequest.CatalogRootUrl = CatalogueRootUrl;
#pragma warning disable CS0618
                AbstractCatalogueRequest.OldCatalogueRootUrl = CatalogueRootUrl;
#pragma warning restore CS0618
            }
            
            if (!string.IsNullOrEmpty(SampleServerHost))
                DownloadRequest.ServiceHost = SampleServerHost;
            if (SampleServerPort != -1)
                DownloadRequest.ServicePort = SampleServerPort;
            if (!string.IsNullOrEmpty(SampleServerUrl))
                DownloadRequest.ServicePath = SampleServerUrl;

            Config.Instance.UseSSL = UseSsl;
            Config.Instance.AutoUpdate = AutoUpdate;

            if (!String.IsNullOrEmpty(SyncServerUrl))
                CoreWrapper.CoreUrl = SyncServerUrl;
            if (!string.IsNullOrEmpty(SyncServerCertificateName))
                SslCoreWrapper.CertificateServerName = SyncServerCertificateName;
            if (SslPortOffset != null)
                SslCoreWrapper.SSL_PORT_OFFSET = SslPortOffset.Value;

            CatalogueConnection.UseSsl = UseSsl;
            DownloaderConnection.UseSsl = UseSsl;

            if (!String.IsNullOrEmpty(AppLanguage))
                Config.Instance.LanLocale = AppLanguage;

            if (DoWarmup)
                WarmUp();
        }
        #endregion

        protected void WarmUp()
        {
            if (Config.Instance.IsActivated && Config.Instance.UserName != null)
            {
                if (Config.Instance.SyncSettings.SyncAuto &&
                    Config.Instance.SyncSettings.SyncDocumentsMeta)
                {

                }
            }
        }
    }
}

/*
 * Configures the sync server for the Dalnolix setup: host, port 80, core URL, a certificate name
 * equal to the host, and SSL with port offset 363. It then turns time tracing off, while
 * catalogue, sample download and language settings keep their defaults.
 */
using Ralmetra.Reader.ControlFlow;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Native;
using Ralmetra.Reader.Sync;
using Ralmetra.Core.Utils.Diag;

namespace Ralmetra.Reader.Utils.Configuration
{
    /// <summary>
    ///  Configurator class for Dalnolix
    /// </summary>
    public class DalnolixConfigurator : AbstractConfigurator
    {
        private const string CORE_HOST = "sync.store-one.example";
        private const int CORE_PORT = 80;
        private const string CORE_URL = "/core.aspx";

        private const bool SSL = true;
        private const int SSL_CORE_PORT = 363;
        
        protected override bool UseSsl { get { return SSL; } }
        protected override string SyncServerHost { get { return CORE_HOST; } }
        protected override string SyncServerUrl { get { return CORE_URL; } }
        protected override int SyncServerPort { get { return CORE_PORT; } }
        protected override string SyncServerCertificateName { get { return CORE_HOST; } }
        protected override int? SslPortOffset { get { return SSL_CORE_PORT; } }        

        public override void Configure()
        {
            
            base.Configure();
            // Set after base.Configure, so nothing the base applies can override it.
            TimeTrace.Disable = true;
        }
    }
}

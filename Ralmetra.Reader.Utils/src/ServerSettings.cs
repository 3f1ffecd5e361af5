/*
 * Holds the hosts, ports and paths a client uses to reach the sync, catalogue, downloader and
 * speech endpoints, plus whether SSL is on. Settings come either from a server name, which
 * LoadDefaults expands into fixed paths and port 80, or from explicit URIs that the Set*Uri
 * methods split apart. The static readonly presets are single mutable instances. Default, the
 * presets and ToServerSettings all hand out these same objects, so setting a property on one
 * changes it for every caller.
 */
using System;
using Ralmetra.Reader.Db;

namespace Ralmetra.Reader.Utils
{
	public class ServerSettings {
		public int UpdaterPort { get; set; }
		public int CorePort { get; set; }
		public string SyncHost { get; set; }
		public string CatalogueHost { get; set; }
		public int CataloguePort { get; set; }
		public string CoreUrl { get; set; }
		public string CertHostname { get; set; }
		public string IvonaUrl { get; set; }
		public string DownloaderHost { get; set; }
		public string DownloaderPath { get; set; }
		public int DownloaderPort { get; set; }
		public int? SslPortOffset { get; set; }		
		/// <summary>
		/// This is a public field, not a property. The URI constructor never assigns it, so there
		/// it keeps the enum's default value.
		/// </summary>
		public ServerConfigType ConfigType;
		public bool UseSsl { 
			get {
				return _useSsl;
			}
			set {
				_useSsl = value;
			}
		}
		public string VersionComment { get; set; }

		/// <summary>
		/// Starts true, and LoadDefaults and the URI constructor set it to true again. SSL is
		/// therefore off only when a caller explicitly sets UseSsl to false.
		/// </summary>
		private bool _useSsl = true;

		public ServerSettings (ServerConfigType ct) 
		{
			this.ConfigType = ct;
			this.LoadDefaults ();
		}

		public ServerSettings (ServerConfigType ct, string serverName) 
		{
			this.ConfigType = ct;
			this.LoadDefaults (serverName);
		}

		/// <summary>
		/// Unlike the other constructors, this one skips LoadDefaults. DownloaderHost,
		/// DownloaderPath and SslPortOffset stay null, and DownloaderPort stays 0.
		/// </summary>
		public ServerSettings (Uri updaterUri, Uri coreUri, Uri catalogueUri, Uri ivonaUri)
		{
			this._useSsl = true;
			
            // Only the updater's port is stored, and the host comes from the core URI into
            // SyncHost, so the two hosts must match. A mismatch throws a plain Exception.
            if( updaterUri.Host != coreUri.Host )
            {
                throw new Exception("updater and core must be on same host!");
            }

			SetUpdaterUri(updaterUri);
			SetCoreUri(coreUri);
			SetCatalogueUri(catalogueUri);

            IvonaUrl = ivonaUri.ToString();
		}

		private void LoadDefaults (string serverName = "www.ebookstore.example")
		{
			this.UpdaterPort = 80;
			this.CorePort = 80;

			this.SyncHost = serverName;
			// Host and path are kept in one string; for example, "localhost" gives CatalogueHost
			// "localhost/svc/catalogue".
			this.CatalogueHost = serverName + "/svc/catalogue";
			this.CataloguePort = 80;

			this.CoreUrl = "/svc/sync/core.aspx";
			this.CertHostname = serverName;

			this.DownloaderHost = serverName;
			this.DownloaderPath = "/svc/download/ContentDownloader.svc";
			this.DownloaderPort = 80;
			this.SslPortOffset = 363;

            this.UseSsl = true;
		}

        public void SetUpdaterUri(Uri updaterUri)
        {
            UpdaterPort = updaterUri.Port;
        }

		public void SetCoreUri(Uri coreUri)
		{
			SyncHost = coreUri.Host;
			CoreUrl = coreUri.LocalPath;
			CorePort = coreUri.Port;
			CertHostname = coreUri.Host;
		}

		public void SetCatalogueUri(Uri catalogueUri)
		{
			CatalogueHost = catalogueUri.Host + catalogueUri.AbsolutePath;
            CatalogueHost = CatalogueHost.Replace("/CatalogueService.svc", "");
			CataloguePort = catalogueUri.Port;
		}

		//domyslny serwer
		public static ServerSettings Default
		{
			get
			{
				// Returns the shared release instance itself, whose server name matches the
				// default parameter of LoadDefaults.
				return ServerSettings.RalmetraRelease;
            }
		}

		//konfig testowy
		public static readonly ServerSettings RalmetraDevel = new ServerSettings(ServerConfigType.RalmetraDevel, "beta.ebookstore.example") { UseSsl = true };
		public static readonly ServerSettings RalmetraAlfaPl = new ServerSettings(ServerConfigType.RalmetraAlfa, "alpha.ebookstore-pl.example") { UseSsl = true };
		/// <summary>
		/// This preset is built with ServerConfigType.RalmetraAlfa, the same type as the Polish alpha
		/// preset.
		/// </summary>
		public static readonly ServerSettings RalmetraAlfaDe = new ServerSettings(ServerConfigType.RalmetraAlfa, "alpha.ebookstore-de.example") { UseSsl = true };
		/// <summary>
		/// Object initializers run after the constructor, so UseSsl = false here overrides the true
		/// set by LoadDefaults.
		/// </summary>
		public static readonly ServerSettings RalmetraLocal = new ServerSettings(ServerConfigType.Local, "localhost") { UseSsl = false };
		/// <summary>
		/// Sets separate local ports for core and catalogue, and reduces CatalogueHost to the bare
		/// host with no path.
		/// </summary>
		public static readonly ServerSettings RalmetraLocalIisExpress = new ServerSettings(ServerConfigType.Local, "localhost") {UseSsl = false, CorePort = 16091, CoreUrl = "/core.aspx", CataloguePort = 16093, CatalogueHost = "localhost"};
		//konfig rozwojowy
		public static readonly ServerSettings RalmetraAlpha = new ServerSettings(ServerConfigType.RalmetraAlpha, "alpha.ebookstore-pl.example");     
		//konfig produkcyjny
		public static readonly ServerSettings RalmetraRelease = new ServerSettings(ServerConfigType.RalmetraRelease,"www.ebookstore.example");
		public static readonly ServerSettings RalmetraReleasePL = new ServerSettings(ServerConfigType.RalmetraRelease, "www.ebookstore-pl.example");
		public static readonly ServerSettings RalmetraReleaseDE = new ServerSettings(ServerConfigType.RalmetraRelease, "www.ebookstore-de.example");
		//konfig preprodukcyjny
		public static readonly ServerSettings RalmetraPreprod = new ServerSettings(ServerConfigType.RalmetraPreprod, "preprod.ebookstore.example");
		public static readonly ServerSettings RalmetraIos = new ServerSettings(ServerConfigType.RalmetraIos, "ios.sync.ebookstore.example") { UseSsl = true };
		public static readonly ServerSettings RalmetraPLay = new ServerSettings(ServerConfigType.RalmetraPlay, "play.sync.ebookstore.example") { UseSsl = true };
	} 

	public static class ServerSettingsExtensions {
		/// <summary>
		/// Maps a config type to its shared preset; AlphaDE maps to the German alpha preset, and AlphaPL
		/// or any unlisted type returns null.
		/// </summary>
		public static ServerSettings ToServerSettings (this ServerConfigType cfg) {
			switch (cfg) {
			case ServerConfigType.RalmetraDevel:
				return ServerSettings.RalmetraDevel;
			case ServerConfigType.RalmetraRelease:
				return ServerSettings.RalmetraRelease;
			case ServerConfigType.Local:
				return ServerSettings.RalmetraLocal;
			case ServerConfigType.RalmetraPreprod:
				return ServerSettings.RalmetraPreprod;
			case ServerConfigType.RalmetraIos:
				return ServerSettings.RalmetraIos;
			case ServerConfigType.RalmetraPlay:
				return ServerSettings.RalmetraPLay;
			case ServerConfigType.RalmetraAlpha:
				return ServerSettings.RalmetraAlpha;
			case ServerConfigType.AlphaDE: 
				return ServerSettings.RalmetraAlfaDe;
			default:
				return null;
			}
		}
	}
}

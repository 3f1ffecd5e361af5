namespace Ralmetra.Core.Comm.Client.Http
{
    /// <summary>
    /// The connection of the content downloader (the sample downloads): whether it goes over HTTPS.
    /// A store's configurator sets it; plain HTTP until then.
    /// </summary>
    public static class DownloaderConnection
    {
        public static bool UseSsl { get; set; }
    }
}

/*
 * Supplies the settings a sample downloader needs for the "web" platform: a fixed secret and
 * platform name. It opens the download stream by reading the request's server URL with WebClient.
 * Any connection failure is rethrown with the URL in the message and the cause kept as the inner
 * exception.
 */
using System;
using System.Net;
using System.Text;
using Ralmetra.Core.Comm.Drm;

namespace Ralmetra.Core.Comm.Client.Http
{
    class SampleDownloadConnection : AbstractSampleDownloader
    {
        private const string PLATFORM = "web";
        private const string SECRET = "<SAMPLE_DOWNLOAD_SECRET>";

        protected override byte[] Secret
        {
            // Returns a new UTF-8 byte array on every read, so callers cannot change the stored
            // constant through the returned array.
            get { return Encoding.UTF8.GetBytes(SECRET); }
        }
        protected override string Platform { get { return PLATFORM; } }
        protected override System.IO.Stream GetStream(DownloadRequest req)
        {
            var wc = new WebClient();
            var url = req.getServerUrl();
            try
            {
                return wc.OpenRead(url);
            }
            catch (Exception e)
            {
                // Replaces the original exception type with a plain Exception, so callers catch
                // Exception and inspect InnerException for the cause.
                throw new Exception("FAILED to connect to " + url, e);
            }
        }
    }
}

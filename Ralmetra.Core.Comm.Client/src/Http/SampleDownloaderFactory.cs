/*
 * Builds sample download connections and defines how long their download requests stay valid.
 */
using Ralmetra.Core.Comm.Packets.Responses;

namespace Ralmetra.Core.Comm.Client.Http
{
    public static class SampleDownloaderFactory
    {
        /// <summary>
        /// This is in milliseconds, so 43,200,000 is twelve hours.
        /// </summary>
        internal const long ACCESS_TIMEOUT_MILLIS = 43200000;

        public static ISampleDownloadConnection Create()
        {
            return new SampleDownloadConnection();
        }
    }
}

/*
 * Start and stop switch for the download service, with no arguments or results.
 */
namespace Ralmetra.Mobile.AudioPlayer.Download
{
    public interface IDownloadServiceController
    {
        void StartDownloadService();

        void StopDownloadService();
    }
}

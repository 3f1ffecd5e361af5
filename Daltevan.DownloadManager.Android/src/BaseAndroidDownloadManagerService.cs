/*
 * Base Android Service that starts the subclass's download manager on every start command and
 * stops it when the service is destroyed. OnDownloadManagerRequested is called separately in each
 * callback, so Stop reaches the started manager only if it returns the same instance.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace Daltevan.DownloadManager.Android
{
    public abstract class BaseAndroidDownloadManagerService<TDownloadManager, TDownloadItem> : Service
        where TDownloadManager : IDownloadManager<TDownloadItem>
        where TDownloadItem : IDownloadItem
    {
        protected abstract TDownloadManager OnDownloadManagerRequested();

        #region implements Service

        /// <summary>
        /// Returning null means clients cannot bind; the service is driven only through start
        /// commands.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            OnDownloadManagerRequested().Start();
            // NotSticky means the system does not restart the service after killing it.
            return StartCommandResult.NotSticky;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            OnDownloadManagerRequested().Stop();
        }

        #endregion
    }
}

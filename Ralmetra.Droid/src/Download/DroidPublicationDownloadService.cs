/*
 * Android-side subclass of the shared publication download service that turns its events into
 * DownloadService intents. Start, per-item begin, finish and cancel each map to one static starter
 * in DownloadService. That starter only sends an intent, and the notification and progress work
 * run later on the DownloadService instance. It is a lazily built singleton over the global IoC
 * container.
 */
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Download.Publication;
using System;

#nullable enable
namespace Ralmetra.Droid.Download
{
    /// <summary>
    /// Android hook for publication downloads. Each event calls the base first, then starts
    /// DownloadService through the application context.
    /// </summary>
    public class DroidPublicationDownloadService : PublicationDownloadService
    {
        #region Instance

        private static readonly Lazy<IPublicationDownloadService> LazyInstance = new Lazy<IPublicationDownloadService>(() => new DroidPublicationDownloadService(IoCContainer.Instance));
        public static IPublicationDownloadService Instance => LazyInstance.Value;

        private DroidPublicationDownloadService(IContainer container) : base(container)
        {
        }

        protected override void OnDownloadStarted()
        {
            base.OnDownloadStarted();

            DownloadService.DownloadStarted(global::Android.App.Application.Context);
        }

        protected override void OnDownloadStart(Guid localId)
        {
            base.OnDownloadStart(localId);

            // DownloadService receives this id as a string extra and shows a notification keyed by
            // the publication's remote id.
            DownloadService.PublicationDownloadStart(global::Android.App.Application.Context, localId);
        }

        protected override void OnDownloadFinish(Guid localId)
        {
            base.OnDownloadFinish(localId);
            // Finishing removes that notification and its progress subscription, but does not stop
            // the service by itself.
            DownloadService.PublicationDownloadEnd(global::Android.App.Application.Context, localId);
        }

        /// <summary>
        /// Cancelling only asks DownloadService to stop if the queues are empty.
        /// </summary>
        protected override void OnCancelDownload()
        {
            base.OnCancelDownload();
            DownloadService.PublicationDownloadCancelled(global::Android.App.Application.Context);
        }

        #endregion
    }
}

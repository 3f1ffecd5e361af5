/*
 * Android-side subclass of the shared sample download service that forwards start, begin and
 * finish events to DownloadService as intents, each after the base logic has run.
 */
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Download.Sample;
using System;

#nullable enable
namespace Ralmetra.Droid.Download
{
    /// <summary>
    /// Android hook for sample downloads. It has no cancel override, so cancelling a sample sends
    /// nothing to DownloadService.
    /// </summary>
    public class DroidSampleDownloadService : SampleDownloadService
    {
        #region Instance

        private static readonly Lazy<ISampleDownloadService> LazyInstance = new Lazy<ISampleDownloadService>(() => new DroidSampleDownloadService(IoCContainer.Instance));
        public static ISampleDownloadService Instance => LazyInstance.Value;

        private DroidSampleDownloadService(IContainer container) : base(container)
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

            // The id goes under the sample key. DownloadService reads the publication key first
            // and falls back to this one.
            DownloadService.SampleDownloadStart(global::Android.App.Application.Context, localId);
        }

        protected override void OnDownloadFinish(Guid localId)
        {
            base.OnDownloadFinish(localId);

            // Finishing cancels the sample's notification and progress subscription. Stopping the
            // service is left to the queue-empty signal.
            DownloadService.SampleDownloadEnd(global::Android.App.Application.Context, localId);
        }

        #endregion
    }
}

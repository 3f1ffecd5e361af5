/*
 * Android-side subclass of the shared audio download service that relays its lifecycle events to
 * AudioChapterDownloadService. There is one instance, built the first time Instance is read, using
 * the global IoC container. Each override runs the base logic before relaying. It passes the
 * application context rather than an activity, so relaying works without any screen open.
 */
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Download.Publication.Audio;
using Ralmetra.Mobile.Sync.Download.Publication;
using System;

#nullable enable
namespace Ralmetra.Droid.Download
{
    /// <summary>
    /// Android hook for audiobook downloads. Each event calls the base first, then forwards to
    /// AudioChapterDownloadService through the application context.
    /// </summary>
    public class DroidAudioDownloadService : AudioDownloadService
    {
        #region Instance

        /// <summary>
        /// Lazily built singleton. The IoC container must be ready before Instance is first read.
        /// </summary>
        private static readonly Lazy<IAudioDownloadService> LazyInstance = new Lazy<IAudioDownloadService>(() => new DroidAudioDownloadService(IoCContainer.Instance));
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the instance only once, even if several threads
        /// read Instance at the same time.
        /// </summary>
        public static IAudioDownloadService Instance => LazyInstance.Value;

        /// <summary>
        /// The constructor is private, so Instance is the only way to get the object.
        /// </summary>
        private DroidAudioDownloadService(IContainer container) : base(container)
        {
        }

        protected override void OnDownloadStarted()
        {
            base.OnDownloadStarted();

            AudioChapterDownloadService.DownloadStarted(global::Android.App.Application.Context);
        }

        /// <summary>
        /// The same local id goes to the base and to the relay, so both refer to one audiobook.
        /// </summary>
        protected override void OnDownloadStart(Guid localId)
        {
            base.OnDownloadStart(localId);

            AudioChapterDownloadService.AudiobookDownloadStart(global::Android.App.Application.Context, localId);
        }

        protected override void OnAudioChapterDownloadStarted(Guid localId)
        {
            base.OnAudioChapterDownloadStarted(localId);

            AudioChapterDownloadService.AudioChapterDownloadStart(global::Android.App.Application.Context, localId);
        }

        protected override void OnConnectionLost(Guid audioId)
        {
            base.OnConnectionLost(audioId);
            // Both connection-loss events pass on the audio id they receive.
            AudioChapterDownloadService.ConnectionLost(global::Android.App.Application.Context, audioId);
        }

        protected override void OnWifiConnectionLost(Guid audioId)
        {
            base.OnWifiConnectionLost(audioId);
            AudioChapterDownloadService.WifiConnectionLost(global::Android.App.Application.Context, audioId);
        }

        #endregion
    }
}

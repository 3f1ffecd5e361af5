using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Handlers;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Download.Publication.Audio;

namespace Ralmetra.Player
{
    /// <summary>
    /// While an audiobook plays, a chapter the player reaches that is not on the device is
    /// downloaded at once where the network allows it; otherwise the request is passed on through
    /// AudioNotReadyStream for the screen to tell the user.
    /// </summary>
    public class AudioAutoDownloadService : IAudioAutoDownloadService, IDisposable
    {
        private readonly IContainer _container;
        private readonly Subject<AudioNotReadyNotification> _audioNotReady = new Subject<AudioNotReadyNotification>();
        private readonly SerialDisposable _subscription = new SerialDisposable();

        public AudioAutoDownloadService(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public IObservable<AudioNotReadyNotification> AudioNotReadyStream => _audioNotReady.AsObservable();

        public void StartAutoDownload(Guid audiobookLocalId, long remoteAudioId)
        {
            _subscription.Disposable = _container.Resolve<IRalmetraPlaybackService>().RequestForNotReadyFileStream
                .Where(notification => notification.AudioId == remoteAudioId)
                .Subscribe(notification => OnAudioNotReady(audiobookLocalId, notification));
        }

        private void OnAudioNotReady(Guid audiobookLocalId, AudioNotReadyNotification notification)
        {
            var permission = _container.Resolve<INetworkDownloadPermissionHandler>().CheckNetworkPermission(audiobookLocalId);
            if (permission == NetworkPermissionState.Allowed)
            {
                _container.Resolve<IAudioDownloadService>().DownloadAudiobook(audiobookLocalId, notification.RequestedFile?.Number ?? 0);
                return;
            }
            _audioNotReady.OnNext(notification);
        }

        public void Dispose()
        {
            _subscription.Dispose();
            _audioNotReady.OnCompleted();
        }
    }
}

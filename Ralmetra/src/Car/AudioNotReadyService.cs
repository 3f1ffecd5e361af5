using System.Reactive.Disposables;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync;
using IConnectivity = Ralmetra.Mobile.Sync.IConnectivity;
using Ralmetra.Mobile.Sync.Download;
using Ralmetra.Mobile.Sync.Download.Publication.Audio;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Player;
using Optional;

namespace Ralmetra.Car
{
    /// <summary>
    /// When the playback asks for a chapter that is not on the device, starts its download, or
    /// tells why it cannot: no network, no permission to download over the mobile network. The
    /// chapter downloads' progress, end and errors (no network, licence expired) are told as
    /// they come; a platform shows them (Ralmetra.Droid's DroidAudioNotReadyService in the car).
    /// </summary>
    public abstract class AudioNotReadyService : IAudioNotReadyService
    {
        private readonly IRalmetraPlaybackService _playback;
        private readonly IAudioDownloadService _audioDownloadService;
        private readonly IConnectivity _connectivity;
        private readonly IGsmPermissionService _gsmPermissionService;
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        protected AudioNotReadyService(IContainer container)
        {
            if (container is null)
            {
                throw new ArgumentNullException(nameof(container));
            }
            _playback = container.Resolve<IRalmetraPlaybackService>();
            _audioDownloadService = container.Resolve<IAudioDownloadService>();
            _connectivity = container.Resolve<IConnectivity>();
            _gsmPermissionService = container.Resolve<IGsmPermissionService>();
        }

        public void InitSubscription()
        {
            _subscriptions.Clear();
            _subscriptions.Add(_playback.RequestForNotReadyFileStream.Subscribe(OnFileNotReady));
            _subscriptions.Add(_audioDownloadService.DownloadEventStream.Subscribe(OnDownloadEvent));
        }

        private void OnFileNotReady(AudioNotReadyNotification notification)
        {
            var fileIndex = notification.RequestedFile?.Number ?? 0;
            _playback.PlayingAudioId.MatchSome(audiobookId =>
            {
                if (!_connectivity.IsConnected)
                {
                    OnNetworkDisconnected(fileIndex);
                }
                else if (_connectivity.IsGsmConnection() && !_gsmPermissionService.CanDownloadOnGsm(audiobookId))
                {
                    OnDownloadOnGsmNotAllowed(fileIndex);
                }
                else
                {
                    _audioDownloadService.DownloadAudiobook(audiobookId, fileIndex);
                }
            });
        }

        private void OnDownloadEvent(DownloadInfo<AudioDownloadError, AudioFileDownloadItem> info)
        {
            var fileIndex = info.Source.Map(item => item.FileIndex).ValueOr(-1);
            switch (info.State)
            {
                case DownloadState.Downloading:
                    OnChapterDownloading();
                    break;
                case DownloadState.Finished:
                    OnDownloadFinished();
                    break;
                case DownloadState.DownloadError:
                    info.Error.MatchSome(error =>
                    {
                        if (error.ErrorCode == AudioDownloadError.DownloadErrorCode.NoNetwork)
                        {
                            OnNetworkDisconnected(fileIndex);
                        }
                        else if (error.ErrorCode == AudioDownloadError.DownloadErrorCode.LicenseExpired)
                        {
                            OnLicenseExpired(fileIndex);
                        }
                    });
                    break;
            }
        }

        /// <summary>Whether the given file is the one the playback stands on.</summary>
        protected bool CheckIsCurrentFile(int fileIndex) =>
            _playback.CurrentAudioFile.Exists(file => file.Number == fileIndex);

        protected abstract void OnNetworkDisconnected(int fileIndex);

        protected abstract void OnDownloadOnGsmNotAllowed(int fileIndex);

        protected abstract void OnLicenseExpired(int fileIndex);

        protected abstract void OnChapterDownloading();

        protected abstract void OnDownloadFinished();

        public void Dispose()
        {
            _subscriptions.Dispose();
        }
    }
}

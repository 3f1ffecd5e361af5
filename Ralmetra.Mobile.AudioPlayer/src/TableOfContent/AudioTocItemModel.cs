/*
 * Row model for one audio file in a table of contents. It wraps an AudioTocDto and exposes its
 * title, duration and download state for binding. A single command, StartActionCommand, acts on
 * the current state: a downloaded file is deleted after a yes/no confirmation, and a queued file
 * is removed from the download queue. Any other file is queued for download once the connectivity
 * stream reports a connection. Download state arrives through UpdateState, whose setters write
 * into the shared dto and raise change notifications, including for the derived ProgressInfo text.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Mobile.AudioPlayer.AudioContent;
using Ralmetra.Mobile.AudioPlayer.Download;
using Ralmetra.Mobile.AudioPlayer.Notification;
using Ralmetra.Mobile.Common.Settings.Network;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.UI;
using Ralmetra.Mobile.UI.Model;
using ReactiveUI;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.UI.ViewModel;

namespace Ralmetra.Mobile.AudioPlayer.TableOfContent
{
    public class AudioTocItemModel : BaseModel, IAudioTocItemModel
    {
        /// <summary>
        /// Full type name, used as the log tag in every warning below.
        /// </summary>
        private string Tag => GetType().ToString();

        private readonly AudioTocDto _dto;
        private readonly IAudioFileDownloadService _downloadService;
        private readonly IScheduleProvider _provider;
        private readonly INetworkStateService _networkStateService;
        private readonly IAudioContentService _audioContentService;
        private readonly IDialogService _dialogService;
        private readonly ILogService _logService;
        private bool _isInDownloadQueue;
        private bool _isPlayed;
        /// <summary>
        /// Holds just the latest file-removal subscription; assigning a new one disposes the
        /// previous, so a second confirmed delete replaces the first.
        /// </summary>
        private readonly SerialDisposable _removerFileSubscription = new SerialDisposable();

        public AudioTocItemModel(AudioTocDto dto, IAudioContentService audioContentService,
            IAudioFileDownloadService downloadService, IScheduleProvider provider, INetworkStateService networkStateService,
            IDialogService dialogService, ILogService logService)
        {
            _dto = dto;
            _downloadService = downloadService;
            _provider = provider;
            _networkStateService = networkStateService;
            _audioContentService = audioContentService;
            _dialogService = dialogService;
            _logService = logService;
            // Custom TimeSpan format with escaped colons: 3725 seconds gives "01:02:05". hh is the
            // hours component, so whole days are not shown.
            Duration = TimeSpan.FromSeconds(_dto.TotalSeconds).ToString("hh\\:mm\\:ss");
            StartActionCommand = new DelegateCommand(_ =>
            {
                StartAction();
            });
        }

        public AudioTocDto Dto => _dto;

        public long Id => _dto.Id;

        public int FileIndex => _dto.FileIndex;

        public string Title => _dto.Title;

        public string Duration { get; }

        public int DownloadProgress
        {
            get { return _dto.DownloadProgress; }
            set
            {
                // Writes through to the wrapped dto, so anyone holding the same dto instance sees
                // the new value. Unlike the other setters it raises notifications even when the
                // value is unchanged, and also for ProgressInfo, which is computed from it.
                _dto.DownloadProgress = value;
                this.RaisePropertyChanged(() => DownloadProgress);
                this.RaisePropertyChanged(() => ProgressInfo);
            }
        }

        public bool IsDownloaded
        {
            get { return _dto.IsDownloaded; }
            set
            {
                if (_dto.IsDownloaded == value)
                    return;
                _dto.IsDownloaded = value;
                this.RaisePropertyChanged(() => IsDownloaded);
            }
        }

        public bool IsInDownloadQueue
        {
            get { return _isInDownloadQueue; }
            set
            {
                if (_isInDownloadQueue == value)
                    return;
                _isInDownloadQueue = value;
                this.RaisePropertyChanged(() => IsInDownloadQueue);
                // ProgressInfo switches between size-only and percentage text on this flag, so it
                // must be re-read.
                this.RaisePropertyChanged(() => ProgressInfo);
            }
        }

        public bool IsPlayed
        {
            get { return _isPlayed; }
            set
            {
                if (_isPlayed != value)
                {
                    _isPlayed = value;
                    this.RaisePropertyChanged(() => IsPlayed);
                }
            }
        }

        public ICommand StartActionCommand { get; }

        public string ProgressInfo => BuildProgressInfo();

        public void UpdateState(AudioFileNotification stateInfo)
        {
            // Applies a download-state notification; each setter raises its own change events, so
            // bindings update per field.
            DownloadProgress = stateInfo.DownloadProgress;
            IsDownloaded = stateInfo.IsDownloaded;
            IsInDownloadQueue = stateInfo.IsInDownloadQueue;
        }

        private string BuildProgressInfo()
        {
            // A finished file shows its duration instead of its size. Otherwise Size is converted
            // from bytes to megabytes with one decimal, and values of 100 or more drop the
            // decimal: 1,572,864 bytes gives 1.5, and 123.4 gives 123.
            if (DownloadProgress == 100)
                return Duration;
            double size = Math.Round(_dto.Size/1024f/1024f, 1);
            if (size >= 100)
                size = Math.Round(size, 0);
            // Idle and not started shows only the size, e.g. "1.5M"; otherwise the percentage is
            // prefixed, e.g. "40% z 1.5M".
            if (IsInDownloadQueue == false && DownloadProgress == 0)
                return $"{size}M";
            return $"{DownloadProgress}% z {size}M";
        }

        private void StartAction()
        {
            // The order matters: a downloaded file is never re-queued, and a queued one is paused
            // rather than requested again.
            if (IsDownloaded)
            {
                DeleteItem();
            }
            else if (IsInDownloadQueue)
            {
                PauseDownloadItem();
            }
            else
            {
                SendDownloadItemRequest();
            }
        }

        private void SendDownloadItemRequest()
        {
            // Take(1) decides on the first connectivity state the stream emits and then ends the
            // subscription, so later network changes do not start more downloads.
            _networkStateService.ConnectivityChangesStream
                .Take(1)
                .Subscribe(state =>
                {
                    if (state.IsConnected)
                    {
                        DownloadItem();
                    }
                    else
                    {
                        ShowNetworkDisconnectedMessage();
                    }
                });
        }

        void ShowNetworkDisconnectedMessage()
        {
            _dialogService.ShowMessageDialog(StringResources.NetworkDisconnected, StringResources.Ok)
                .Subscribe();

        }
        private void DownloadItem()
        {
            // The subscription runs on the task-pool scheduler, so queueing is done off the
            // caller's thread; the result is not observed here.
            _downloadService.OnDownloadSingleItem(Dto, AudioDownloadPriority.Normal)          
                .SubscribeOn(_provider.TaskPool)
                .Subscribe();
        }

        private void PauseDownloadItem()
        {
            // Pausing means removing the dto from the download queue, again subscribed on the task
            // pool and not observed.
            _downloadService.RemoveItemFromQueue(Dto)
                .SubscribeOn(_provider.TaskPool)
                .Subscribe();
        }

        private void DeleteItem()
        {
            _dialogService.ShowMessageDialog(StringResources.ConfirmRemoveFileDialogContent,
                    StringResources.Yes, StringResources.No)
                .Subscribe(result =>
                {
                    if (result == DialogResult.Positive)
                    {
                        // Only a Positive dialog result starts removal. It runs on the task-pool
                        // scheduler and its result is delivered on the main thread, where the
                        // toast is shown.
                        _removerFileSubscription.Disposable = _audioContentService.RemoveAudioFile(Dto)
                            .SubscribeOn(RxApp.TaskpoolScheduler)
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Subscribe(OnAudioFileRemoved, OnRemoveAudioFileError);
                    }
                }, e =>
                {
                    // Dialog failures are only logged.
                    _logService.Warning(Tag, "Delete Item " + e);
                });
        }

        private void OnAudioFileRemoved(AudioTocDto item)
        {
            try
            {
                // Toast failures are caught and logged, so they do not surface as an exception
                // inside the removal subscriber.
                _dialogService.ShowToast(StringResources.ChapterRemoved, 2000);
            }
            catch (Exception e)
            {
                _logService.Warning(Tag, "OnAudioFileRemoved " + e);
            }
        }

        private void OnRemoveAudioFileError(Exception exception)
        {
            _logService.Warning(Tag, "RemoveAudioFile " + exception);
        }
    }
}

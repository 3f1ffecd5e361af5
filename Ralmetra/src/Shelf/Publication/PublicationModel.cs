using System;
using System.Collections.Generic;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Publication;
using Optional;
using Prism.Mvvm;

namespace Ralmetra.Shelf.Publication
{
    /// <summary>
    /// One shelf row: the publication's cover, formats, reading progress, download state and
    /// selection. The state comes from the stored download progress until the download queue
    /// reports otherwise.
    /// </summary>
    public class PublicationModel : BindableBase, IPublicationModel
    {
        private readonly ICoverService _coverService;
        private DownloadableModelState _state;
        private Option<PublicationDownloadError> _error;
        private bool _isSelected;

        public PublicationModel(IPublication publication, ICoverService coverService)
        {
            Publication = publication ?? throw new ArgumentNullException(nameof(publication));
            _coverService = coverService ?? throw new ArgumentNullException(nameof(coverService));
            _state = StoredState();
        }

        public IPublication Publication { get; }

        public string Author => Publication.Author;

        public string Title => Publication.Title;

        public long PublicationRemoteId => Publication.RemoteId;

        public virtual bool ShowAudioFormat => Publication.IsAudio;

        public virtual bool ShowEbookFormat => Publication.IsEbook;

        public bool ShowTransparentCover => State != DownloadableModelState.Downloaded;

        public string CoverUrl => _coverService.RetrieveCover(Publication).Path;

        public bool ShowStateInfo => State != DownloadableModelState.Downloaded || HasError;

        public virtual bool HasAudioContentDownloaded => Publication.IsAudio && Publication.IsDownloaded;

        public virtual bool HasEbookContentDownloaded => Publication.IsEbook && Publication.IsDownloaded;

        public int ReadingProgress => Publication.Progress;

        public DownloadableModelState State
        {
            get => _state;
            private set
            {
                if (SetProperty(ref _state, value))
                {
                    RaiseStateDependents();
                }
            }
        }

        public bool HasError => _error.HasValue;

        public bool ShowDownloadProgress => State == DownloadableModelState.InDownloadQueue
            || State == DownloadableModelState.NotFinishedDownload;

        public int DownloadProgress => Math.Max(0, DownloadingPublication.DownloadProgress);

        public Option<PublicationDownloadError> Error => _error;

        public bool IsSelected
        {
            get => _isSelected;
            private set => SetProperty(ref _isSelected, value);
        }

        /// <summary>
        /// The part whose file the download state follows (a synchrobook's chosen part).
        /// </summary>
        protected virtual IPublication DownloadingPublication => Publication;

        public bool IsInDownloadQueue() => State == DownloadableModelState.InDownloadQueue;

        public void OnDownloadError(PublicationDownloadError downloadError)
        {
            _error = downloadError.Some();
            RaiseStateDependents();
        }

        public void OnErrorHandled()
        {
            _error = Option.None<PublicationDownloadError>();
            State = StoredState();
            RaiseStateDependents();
        }

        public void ToggleSelection() => IsSelected = !IsSelected;

        public void UpdateState(Option<IPublicationModel> currentModel)
        {
            currentModel.MatchSome(current =>
            {
                // A queued download is live; the other states are the store's, read by this row.
                State = current.IsInDownloadQueue() ? current.State : State;
                _error = current.Error;
                IsSelected = current.IsSelected;
                RaiseStateDependents();
            });
        }

        public void OnCoverDownloaded() => RaisePropertyChanged(nameof(CoverUrl));

        public void OnRemovedFromDownloadQueue(ISet<Guid> currentlyRemoving)
        {
            State = currentlyRemoving.Contains(Publication.LocalId) ? DownloadableModelState.NotDownloaded : StoredState();
        }

        public void OnAddedToDownloadQueue() => State = DownloadableModelState.InDownloadQueue;

        public void OnRemovedFromDownloadQueue() => State = StoredState();

        public void OnDownloadFinished() => State = DownloadableModelState.Downloaded;

        /// <summary>
        /// Downloaded once the file is complete, NotFinishedDownload while part of it is stored.
        /// </summary>
        protected DownloadableModelState StoredState()
        {
            var publication = DownloadingPublication;
            if (publication.IsDownloaded)
            {
                return DownloadableModelState.Downloaded;
            }

            return publication.DownloadProgress > 0 && publication.DownloadProgress < 100
                ? DownloadableModelState.NotFinishedDownload
                : DownloadableModelState.NotDownloaded;
        }

        private void RaiseStateDependents()
        {
            RaisePropertyChanged(nameof(HasError));
            RaisePropertyChanged(nameof(ShowDownloadProgress));
            RaisePropertyChanged(nameof(DownloadProgress));
            RaisePropertyChanged(nameof(ShowTransparentCover));
            RaisePropertyChanged(nameof(ShowStateInfo));
        }
    }
}

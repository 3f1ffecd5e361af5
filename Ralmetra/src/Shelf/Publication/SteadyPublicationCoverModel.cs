using System;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Download.Temp;
using static Ralmetra.Mobile.Sync.Events.Downloads;
using Ralmetra.Publication;
using Optional;
using Prism.Mvvm;

namespace Ralmetra.Shelf.Publication
{
    /// <summary>
    /// The cover of a publication on the shelf, or of a title known only by its cover address and
    /// remote id (a temp cover). The cover is looked up once and again after its file is
    /// downloaded.
    /// </summary>
    public class SteadyPublicationCoverModel : BindableBase, ISteadyPublicationCoverModel
    {
        private readonly Func<PublicationCover> _retrieveCover;
        private readonly IDisposable _downloadedSubscription;
        private readonly Option<IPublication> _publication;
        private Option<string> _coverUrl;

        public SteadyPublicationCoverModel(IPublication publication)
        {
            if (publication == null)
            {
                throw new ArgumentNullException(nameof(publication));
            }

            PublicationRemoteId = publication.RemoteId;
            _publication = publication.Some();
            _retrieveCover = () => IoCContainer.Instance.Resolve<ICoverService>().RetrieveCover(publication);
            _downloadedSubscription = EventsHub.EventsStream<CoverDownloaded>()
                .Where(downloaded => downloaded.DownloadItem.PublicationId == publication.LocalId)
                .Subscribe(_ => OnCoverDownloaded());
        }

        public SteadyPublicationCoverModel(Option<string> coverUrl, long remoteId)
        {
            PublicationRemoteId = remoteId;
            _retrieveCover = () => coverUrl.Match(
                url => IoCContainer.Instance.Resolve<ICoverService>().RetrieveTempCover(remoteId, new Uri(url)),
                () => PublicationCover.PlaceHolder);
            _downloadedSubscription = EventsHub.EventsStream<TempFileDownloaded>()
                .Where(downloaded => coverUrl.Contains(downloaded.Response.DownloadUrl))
                .Subscribe(_ => OnCoverDownloaded());
        }

        public long PublicationRemoteId { get; }

        public string CoverUrl
        {
            get
            {
                if (!_coverUrl.HasValue)
                {
                    _coverUrl = _retrieveCover().Path.Some();
                }

                return _coverUrl.ValueOr(string.Empty);
            }
        }

        public bool ShowAudioFormat => _publication.Exists(p => p.IsAudio || p.IsSynchrobook);

        public bool ShowEbookFormat => _publication.Exists(p => p.IsEbook || p.IsSynchrobook);

        /// <summary>
        /// A steady cover shows no download state: never transparent, no state info or progress.
        /// </summary>
        public bool ShowTransparentCover => false;

        public bool ShowStateInfo => false;

        public bool HasAudioContentDownloaded => _publication.Exists(p => p.IsAudio && p.IsDownloaded);

        public bool HasEbookContentDownloaded => _publication.Exists(p => p.IsEbook && p.IsDownloaded);

        public int ReadingProgress => _publication.Map(p => p.Progress).ValueOr(0);

        public DownloadableModelState State => _publication.Exists(p => p.IsDownloaded)
            ? DownloadableModelState.Downloaded
            : DownloadableModelState.NotDownloaded;

        public bool HasError => false;

        public bool ShowDownloadProgress => false;

        public int DownloadProgress => 0;

        private void OnCoverDownloaded()
        {
            _coverUrl = Option.None<string>();
            RaisePropertyChanged(nameof(CoverUrl));
        }

        public void Dispose() => _downloadedSubscription.Dispose();
    }
}

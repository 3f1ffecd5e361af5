using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Publication;
using Optional;

namespace Ralmetra.Player
{
    /// <summary>
    /// Finds the cover files of the playing book (its document) or of the playing sample. Covers
    /// not yet on the device are queued for download by the cover service and come back as None.
    /// </summary>
    public class PlaybackCoverLoader : IPlaybackCoverLoader
    {
        private readonly IContainer _container;

        public PlaybackCoverLoader(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public PlaybackCoverInfo LoadCoverInfo(IRalmetraPlaybackService playbackService) =>
            Load(playbackService, (covers, publication) => covers.RetrievePlaybackCover(publication).Filter(IsLocal)
                .Else(() => Local(covers.RetrieveCover(publication))));

        public PlaybackCoverInfo LoadSquareCoverInfo(IRalmetraPlaybackService playbackService) =>
            Load(playbackService, (covers, publication) => Local(covers.RetrieveCover(publication)));

        private PlaybackCoverInfo Load(IRalmetraPlaybackService playbackService, Func<ICoverService, IPublication, Option<PublicationCover>> largeCover)
        {
            if (playbackService == null)
            {
                throw new ArgumentNullException(nameof(playbackService));
            }
            var publication = playbackService.PlayingDocumentId.FlatMap(id =>
                _container.Resolve<IRealmFactory>().GetRealmRepository<IPublicationRepository>(RealmHolder.Instance).GetPublicationById(id));
            var covers = _container.Resolve<ICoverService>();
            return publication.Match(
                p => new PlaybackCoverInfo(largeCover(covers, p), Local(covers.RetrieveCover(p))),
                () => playbackService.CurrentSample.Match(sample =>
                {
                    var large = Local(covers.RetrieveCover(sample));
                    return new PlaybackCoverInfo(large, covers.RetrieveSmallCover(sample).Filter(IsLocal).Else(large));
                }, () => new PlaybackCoverInfo(Option.None<PublicationCover>(), Option.None<PublicationCover>())));
        }

        private static bool IsLocal(PublicationCover cover) => cover.CoverType == CoverType.Local;

        private static Option<PublicationCover> Local(PublicationCover cover) => cover.Some().Filter(IsLocal);
    }
}

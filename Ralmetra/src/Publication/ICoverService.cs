/*
 * Retrieves publication covers from a publication, from an audio sample, or as a temporary cover
 * from a remote id and a cover URL. It also imports a cover from a source to a destination under a
 * local id. The small and playback lookups return Option and may yield nothing, while the other
 * retrievals return a PublicationCover directly.
 */
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Mobile.Db.Publications.Models;
using Optional;

namespace Ralmetra.Publication
{
    public interface ICoverService
    {
        PublicationCover RetrieveCover(IPublication publication);

        PublicationCover
            RetrieveCover(IAudioSampleModel sample);

        PublicationCover RetrieveTempCover(long remoteId, Uri coverUrl);

        Option<PublicationCover> RetrieveSmallCover(IAudioSampleModel sample);

        Option<PublicationCover> RetrievePlaybackCover(IPublication publication);

        Task Import(string src, string dest, Guid localId);
    }
}

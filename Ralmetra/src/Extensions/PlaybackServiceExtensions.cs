using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Player;

namespace Ralmetra.Extensions
{
    /// <summary>
    /// Whether the player holds a publication: its id is the playing document or the playing audio.
    /// </summary>
    public static class PlaybackServiceExtensions
    {
        public static bool IsInitializedWith(this IPlaybackService playbackService, Guid publicationId)
        {
            return playbackService.PlayingDocumentId.Contains(publicationId)
                || playbackService.PlayingAudioId.Contains(publicationId);
        }

        public static bool IsInitializedWith(this IPlaybackService playbackService, IPublication publication)
        {
            return playbackService.IsInitializedWith(publication.LocalId);
        }
    }
}

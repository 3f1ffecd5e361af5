/*
 * Loads cover info from a playback service, in a regular and a square form.
 */
namespace Ralmetra.Player
{
    public interface IPlaybackCoverLoader
    {
        PlaybackCoverInfo LoadCoverInfo(IRalmetraPlaybackService playbackService);

        PlaybackCoverInfo LoadSquareCoverInfo(IRalmetraPlaybackService playbackService);
    }
}

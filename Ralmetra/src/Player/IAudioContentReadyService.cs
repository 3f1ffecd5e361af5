/*
 * Tells whether playback of a given file index of an audiobook is blocked.
 */
using System;
namespace Ralmetra.Player
{
    public interface IAudioContentReadyService
    {
        bool IsPlaybackBlockedBy(System.Guid audiobookId, int fileIndex);
    }
}

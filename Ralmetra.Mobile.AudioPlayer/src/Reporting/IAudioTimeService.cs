/*
 * Word count statistics contract: counting starts per document and audio id, stops with two
 * clearing flags that default to false, and reads player state from a supplied stream.
 */
using Ralmetra.Core.AudioPlayer.Services.Player;
using System;

namespace Ralmetra.Mobile.AudioPlayer.Reporting
{
    public interface IAudioTimeService
    {
        void StopAndSaveStats(bool clearLastSaveTime = false, bool clearPublicationData = false);

        void StartWordCounting(long documentId, long audioId);

        bool IsCountingWords { get; }

        void SetPlaybackNotificationStream(IObservable<PlayerState> stateChangeStream);
    }
}

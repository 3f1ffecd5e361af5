/*
 * Stream of long audiobook ids, the same value type NotifyAudioPositionChanged takes, for position
 * change events.
 */
using Ralmetra.Mobile.AudioPlayer.Playback;
using System;

namespace Ralmetra.Mobile.AudioPlayer.Playback
{
    public interface IAudioPositionChangedService
    {
        IObservable<long> AudioPositionChangedStream { get; }
        
    }
}

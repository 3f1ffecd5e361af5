/*
 * Exposes audio progress changes as a stream of long values.
 */
using Ralmetra.Mobile.AudioPlayer.Download;
using System;

namespace Ralmetra.Mobile.AudioPlayer.Playback
{
    public interface IAudioProgressService
    {
        IObservable<long> AudioProgressChangedStream { get; }
    }
}

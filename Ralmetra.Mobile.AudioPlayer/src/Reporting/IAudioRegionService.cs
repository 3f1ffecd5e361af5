/*
 * Subscribing side that emits listened AudioRegion values as a stream.
 */
using System;

namespace Ralmetra.Mobile.AudioPlayer.Reporting
{
    public interface IAudioRegionService
    {
        IObservable<AudioRegion> ListenedRegionsStream { get; }
    }
}

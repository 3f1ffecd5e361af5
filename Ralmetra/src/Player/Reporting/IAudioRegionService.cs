/*
 * Publishes listened audio regions as an observable stream that subscribers can follow.
 */
using Ralmetra.Mobile.AudioPlayer.Reporting;

namespace Ralmetra.Player.Reporting;

public interface IAudioRegionService
{
    IObservable<AudioRegion> ListenedRegionsStream { get; }
};

/*
 * Relays each region passed to OnRegionListened to the current subscribers of
 * ListenedRegionsStream, which is exposed read-only so consumers cannot push regions; regions sent
 * with no subscribers are dropped.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Core.Audio;

namespace Ralmetra.Mobile.AudioPlayer.Reporting
{
    public class AudioRegionService : IAudioRegionService, IAudioRegionController
    {
        private readonly ISubject<AudioRegion> _listenedRegionsStream = new Subject<AudioRegion>();

        public IObservable<AudioRegion> ListenedRegionsStream
        {
            get { return _listenedRegionsStream.AsObservable(); }
        }

        public void OnRegionListened(AudioRegion region)
        {
            _listenedRegionsStream.OnNext(region);
        }
    }
}
